/*
 * Extends the ASP.NET Core Identity user with name, IP address, registration date and image
 * columns.
 */
using Microsoft.AspNetCore.Identity;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;

namespace PelvoNia.BloggerDotCore{
    public class UserIdentity: IdentityUser {
        public string FirstName { get; set; }
        public string IPAddress { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Entity Framework leaves properties marked NotMapped out of its model, so these five hold
        /// in-memory values only and are never persisted.
        /// </summary>
        [NotMapped]
        public string Password { get; set; }
        [NotMapped]
        public string Role { get; set; }
        [NotMapped]
        public string Names { get; set; }
        [NotMapped]
        public string FirstLetter { get; set; }
        [NotMapped]
        public string FormatedDate { get; set; }
        public DateTime RegisteredDate { get; set; }
        public byte[] UserImage { get; set; }
    }
}
