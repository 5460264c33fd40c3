/*
 * An Entity Framework Core context built on the ASP.NET Core Identity context for UserIdentity
 * users. It adds one DbSet for each blog entity: labels, posts, pages, comments, subscribers,
 * mails, post stats and page stats.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace PelvoNia.BloggerDotCore.Data
{
    public class Database : IdentityDbContext<UserIdentity>
    {
        /// <summary>
        /// The caller supplies provider and connection settings, which are passed unchanged to the
        /// Identity base context.
        /// </summary>
        public Database(DbContextOptions dbContextOptions):base(dbContextOptions)
        {

        }

        public DbSet<Label> Label { get; set; }
        public DbSet<Post> Post { get; set; }
        public DbSet<Page> Page { get; set; }
        public DbSet<Comment> Comment { get; set; }
        public DbSet<Subscriber> Subscriber { get; set; }
        /// <summary>
        /// This set is named Mails, while the other sets use the singular entity name.
        /// </summary>
        public DbSet<Mail> Mails { get; set; }
        public DbSet<PostStats> PostStats { get; set; }
        public DbSet<PageStats> PageStats { get; set; }
    }
}
