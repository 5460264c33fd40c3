/*
 * A user account contract over UserIdentity that covers registration, login and logout, profile
 * edits and deletion, and user lookup and search. It also covers password change and token or code
 * checks for email and IP addresses. Events fire on register, login, delete and edit.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading.Tasks;

namespace PelvoNia.BloggerDotCore.Interface
{
    public interface IAccountService : IDisposable
    {
        event BlogEventHandler<UserIdentity> OnRegister;
        event BlogEventHandler<UserIdentity> OnLogin;
        event BlogEventHandler<UserIdentity> OnDelete;
        event BlogEventHandler<UserIdentity> OnEdit;
        /// <summary>
        /// C# async methods cannot have out parameters, so an implementation must set Errors before
        /// it returns the Task.
        /// </summary>
        Task Register(UserIdentity userIdentity, out IList<string> Errors);
        Task Register(string username, string firstname, string lastname, string password, string email, string role, string ipAddress, out IList<string> Errors, bool isConfirmRequired = false);

        Task LoginWithOutPassword(UserIdentity userIdentity);
        /// <summary>
        /// The outcome comes back as a SiginOption through an out parameter. As with Errors, it
        /// must be set before the Task is returned.
        /// </summary>
        Task Login(string username, string password, out SiginOption siginOption, bool enableLockout);
        Task EditProfile(string username, byte[] userImage, string email, out IList<string> Errors);
        Task EditProfile(UserIdentity userIdentity, out IList<string> Errors);
        Task DeletProfile(string userId, out IList<string> Errors);
        Task DeleteProfileByName(string username,  out IList<string> Errors);
        Task<IEnumerable<UserIdentity>> GetUsers();
        Task<bool> VerifyIpAddress(string username, string ipAddress);
        /// <summary>
        /// GetIpAddressToken and VerifyIpAddressCode both take the username; the second also takes
        /// a token and an IP address.
        /// </summary>
        Task<string> GetIpAddressToken(string username);
        Task<string> VerifyIpAddressCode(string username, string token, string ipAddress);
        Task<IEnumerable<UserIdentity>> SearchUser(string usernameOrRole);
        Task<UserIdentity> GetUser(string userId);
        Task<UserIdentity> GetUserByName(string username);
        Task<UserIdentity> GetUserByEmail(string email);

        Task<string> GetPasswordToken(string email);
        Task ChangePassword(string userId, string token, string newPassword, out IList<string> Errors);
        Task<string> GetVerificationCode(string email);
        Task<string> VerifyCode(string content, string token);
        Task<string> VerifyEmailCode(string email, string token);

        Task LogOut();
    }
}
