/*
 * Wraps the ASP.NET Core Identity user, role and sign-in managers to register, sign in, look up,
 * edit and delete users, and issues and checks short-lived signed verification codes. Each method
 * blocks on the async Identity calls with Result or Wait and returns an already completed task.
 * Outcomes come back through out parameters or returned strings. GetIpAddressToken and
 * GetPasswordToken sign a stored value with GetVerificationCode, and VerifyIpAddressCode,
 * ChangePassword and VerifyEmailCode check it again through VerifyCode. Register, Login, the
 * deletes and the edits raise their events only after Identity reports success.
 */
using PelvoNia.BloggerDotCore;
using PelvoNia.BloggerDotCore.Interface;
using PelvoNia.Extension;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace PelvoNia.BloggerDotCore.Service
{
        public class AccountService :  IAccountService, IDisposable
        {
                #region Properties
                /// <summary>
                /// Identity managers come from the constructor, and Dispose disposes the user and
                /// role managers.
                /// </summary>
                private readonly UserManager<UserIdentity> UserManager;
                private readonly RoleManager<IdentityRole> RoleManager;
                private readonly SignInManager<UserIdentity> SignInManager;
                /// <summary>
                /// Only read by VerifyIpAddress, for the EnableIpVerification switch.
                /// </summary>
                private IConfiguration Configuration;
                /// <summary>
                /// A 32-byte HMAC key filled with random bytes once, when the type is initialized,
                /// and shared by every instance. A new process gets a new key, so codes issued
                /// before a restart no longer verify.
                /// </summary>
                private static readonly byte[] TokenKey = CreateTokenKey();
                /// <summary>
                /// Each event is raised only after the matching Identity operation succeeds, with
                /// the affected user as the argument.
                /// </summary>
                public event BlogEventHandler<UserIdentity> OnRegister;
                public event BlogEventHandler<UserIdentity> OnLogin;
                public event BlogEventHandler<UserIdentity> OnDelete;
                public event BlogEventHandler<UserIdentity> OnEdit;
                #endregion
                #region Methods

                public AccountService(UserManager<UserIdentity> userManager, RoleManager<IdentityRole> roleManager, SignInManager<UserIdentity> signInManager,
                         IConfiguration configuration)
                {
                        UserManager = userManager;
                        RoleManager = roleManager;
                        SignInManager = signInManager;
                        Configuration = configuration;
                }

           
                /// <summary>
                /// Errors holds one of three results. It stays an empty list when the name is empty
                /// or no user matches. It becomes null after the user is deleted and OnDelete is
                /// raised. It holds Identity's error descriptions when deletion fails.
                /// </summary>
                public Task DeleteProfileByName(string username, out IList<string> Errors)
                {
                        Errors = new List<string>();
                        if (!String.IsNullOrEmpty(username))
                        {
                                var user = this.UserManager.FindByNameAsync(username).Result;
                                if (user is not null)
                                {
                                        var result = this.UserManager.DeleteAsync(user).Result;
                                        if (result.Succeeded)
                                        {
                                                // A null list is the success signal, as distinct
                                                // from the empty list meaning nothing was found.
                                                Errors = null!;
                                                OnDeleteUser(user);
                                        }
                                        else
                                        {
                                                Errors = ToStringError(result.Errors);
                                        }
                                }
                        }
                        return Task.CompletedTask;
                }

                /// <summary>
                /// Same flow and Errors rules as DeleteProfileByName, but the user is located by
                /// id.
                /// </summary>
                public Task DeletProfile(string userId, out IList<string> Errors)
                {
                        Errors = new List<string>();
                        if (!String.IsNullOrEmpty(userId))
                        {
                                var user = this.UserManager.FindByIdAsync(userId).Result;
                                if (user is not null)
                                {
                                        var result = this.UserManager.DeleteAsync(user).Result;
                                        if (result.Succeeded)
                                        {
                                                Errors = null!;
                                                OnDeleteUser(user);
                                        }
                                        else
                                        {
                                                Errors = ToStringError(result.Errors);
                                        }
                                }
                        }
                        return Task.CompletedTask;
                }

                /// <summary>
                /// Any missing argument throws ArgumentNullException. An unknown username leaves
                /// Errors empty and raises no event.
                /// </summary>
                public Task EditProfile(string username, byte[] userImage, string email, out IList<string> Errors)
                {
                        Errors = new List<string>();
                        if (String.IsNullOrEmpty(username) || String.IsNullOrEmpty(email) || userImage == null)
                        {
                                throw new ArgumentNullException("values cannot be null or empty");
                        }

                        var User = this.UserManager.FindByNameAsync(username).Result;
                        if (User is not null)
                        {
                                // The name used for the lookup is written back, so this overload
                                // changes only the email and image, not the user name.
                                User.UserName = username;
                                User.Email = email;
                                User.UserImage = userImage;

                                var result = this.UserManager.UpdateAsync(User).Result;
                                if (result.Succeeded)
                                {
                                        Errors = null!;
                                        OnEditUser(User!);
                                }
                                else
                                {
                                        Errors = ToStringError(result.Errors);
                                }
                        }
                        return Task.CompletedTask;
                }

                /// <summary>
                /// Besides loading the user, fills display-only properties. Role is the first role
                /// Identity returns, or null if there is none. Names joins first and last name, so
                /// "Ann" and "Lee" give "Ann Lee". FirstLetter is null when UserName is null.
                /// FormatedDate is the registration date in the current culture's long date
                /// pattern.
                /// </summary>
                public Task<UserIdentity?> GetUser(string userId)
                {
                        var user = this.UserManager.FindByIdAsync(userId).Result;
                        if (user is not null)
                        {
                                user.Role = this.UserManager.GetRolesAsync(user).Result?.FirstOrDefault();
                                user.Names = user.FirstName + " " + user.LastName;
                                user.FirstLetter = user.UserName?.FirstOrDefault().ToString();
                                user.FormatedDate = user.RegisteredDate.ToLongDateString();
                        }
                        return Task.FromResult(user)!;
                }

                /// <summary>
                /// Same enrichment as GetUser, with the user found by name.
                /// </summary>
                public Task<UserIdentity?> GetUserByName(string username)
                {
                        var user = this.UserManager.FindByNameAsync(username).Result;
                        if (user is not null)
                        {
                                user.Role = this.UserManager.GetRolesAsync(user).Result?.FirstOrDefault();
                                user.Names = user.FirstName + " " + user.LastName;
                                user.FirstLetter = user.UserName?.FirstOrDefault().ToString();
                                user.FormatedDate = user.RegisteredDate.ToLongDateString();
                        }
                        return Task.FromResult(user)!;
                }

                /// <summary>
                /// Same enrichment as GetUser, with the user found by email.
                /// </summary>
                public Task<UserIdentity?> GetUserByEmail(string email)
                {
                        var user = this.UserManager.FindByEmailAsync(email).Result;
                        if (user is not null)
                        {
                                user.Role = this.UserManager.GetRolesAsync(user).Result?.FirstOrDefault();
                                user.Names = user.FirstName + " " + user.LastName;
                                user.FirstLetter = user.UserName?.FirstOrDefault().ToString();
                                user.FormatedDate = user.RegisteredDate.ToLongDateString();
                        }
                        return Task.FromResult(user)!;
                }

                /// <summary>
                /// Builds a deferred projection, so nothing is queried here. The query runs each
                /// time the result is enumerated, and each row makes a blocking GetRolesAsync call.
                /// Role falls back to an empty string. The Password property receives the stored
                /// hash, not a clear-text password.
                /// </summary>
                public Task<IEnumerable<UserIdentity>> GetUsers()
                {
                        IEnumerable<UserIdentity> users = UserManager.Users.Select(x => new UserIdentity
                        {
                                FirstLetter = x.UserName.FirstOrDefault().ToString() ?? string.Empty,
                                UserImage = x.UserImage,
                                UserName = x.UserName,
                                Password = x.PasswordHash,
                                FirstName = x.FirstName,
                                LastName = x.LastName,
                                Id = x.Id,
                                Names = x.FirstName + " " + x.LastName,
                                RegisteredDate = x.RegisteredDate,
                                Role = (this.UserManager.GetRolesAsync(x).Result.FirstOrDefault() ?? string.Empty),
                                FormatedDate = x.RegisteredDate.ToLongDateString(),
                                EmailConfirmed = x.EmailConfirmed,
                                Email = x.Email,
                                PhoneNumber = x.PhoneNumber
                        });
                        return Task.FromResult(users);
                }




                /// <summary>
                /// Empty content yields an empty string. Otherwise the code is the hex form of
                /// "signature;salt;timestamp". The salt is a random integer in 0 to int.MaxValue -
                /// 1. The timestamp is local time, and the signature is the HMAC over salt,
                /// timestamp and content.
                /// </summary>
                public Task<string> GetVerificationCode(string content)
                {
                        if (string.IsNullOrEmpty(content))
                        {
                                return Task.FromResult(string.Empty);
                        }
                        //generate salt
                        string salt = RandomNumberGenerator.GetInt32(int.MaxValue).ToString();
                        //convert current date to string 
                        var dateExpired = DateTime.Now;
                        // The "F" pattern is the current culture's full date/time format. It
                        // contains the culture's time separator, which VerifyCode checks for.
                        // VerifyCode also parses it back with the current culture, so issuing and
                        // checking need the same culture.
                        var stringDateExpire = dateExpired.ToString("F");
                        //sign content, salt and date
                        string hashContent = ComputeTokenSignature(content, salt, stringDateExpire);

                        // Semicolons split the three parts. Neither Base64 nor the salt's digits
                        // contain one, so VerifyCode gets exactly three parts as long as the
                        // formatted date has no semicolon.
                        string token = hashContent + ";" + salt + ";" + stringDateExpire;

                        SecurityUtilities securityUtilities = new SecurityUtilities();
                        // VerifyCode reverses this encoding with ConvertFromHex before splitting.
                        var hexToken = securityUtilities.ConvertToHex(token);

                        return Task.FromResult(hexToken);

                }

                /// <summary>
                /// Signs the user in with a persistent cookie without checking any password. A null
                /// user throws.
                /// </summary>
                public Task LoginWithOutPassword(UserIdentity userIdentity)
                {
                        if (userIdentity == null)
                        {
                                throw new ArgumentNullException(nameof(UserIdentity));
                        }

                        SignInManager.SignInAsync(userIdentity, true).Wait();
                        return Task.CompletedTask;
                }
                /// <summary>
                /// 32 bytes gives a 256-bit key for HMAC-SHA256.
                /// </summary>
                private static byte[] CreateTokenKey()
                {
                        var key = new byte[32];
                        RandomNumberGenerator.Fill(key);
                        return key;
                }

                /// <summary>
                /// Signs "salt;date;content" as UTF-8. The 32-byte HMAC becomes a 44-character
                /// Base64 string. GetVerificationCode and VerifyCode must pass the same three
                /// strings for the signatures to match.
                /// </summary>
                private static string ComputeTokenSignature(string content, string salt, string date)
                {
                        using (var hmac = new HMACSHA256(TokenKey))
                        {
                                var signed = hmac.ComputeHash(Encoding.UTF8.GetBytes(salt + ";" + date + ";" + content));
                                return Convert.ToBase64String(signed);
                        }
                }

                //hash IP Address
                private string HashIpAddress(string ipAddress)
                {
                        // An unsalted SHA-256 of the ASCII bytes, as Base64. Equal addresses
                        // always give equal hashes, so stored and fresh hashes are compared by
                        // plain string equality. Non-ASCII characters turn into '?' before
                        // hashing.
                        using (var sha256 = SHA256.Create())
                        {
                                var hashedBytes = sha256.ComputeHash(Encoding.ASCII.GetBytes(ipAddress));
                                //// Get the hashed string.
                                return Convert.ToBase64String(hashedBytes);
                        }
                }

                /// <summary>
                /// An unknown user returns false. The EnableIpVerification value must parse as
                /// "true" or "false", in any letter case, or bool.Parse throws.
                /// </summary>
                public Task<bool> VerifyIpAddress(string username, string ipAddress)
                {
                        bool enableIpValidation = bool.Parse(Configuration["EnableIpVerification"].ToString());
                        //Verify Ip
                        var user = UserManager.FindByNameAsync(username).Result;
                        if (user is not null)
                        {
                                // With validation on, every user needs a matching address hash.
                                // With it off, only users whose first role is "Admin", in any
                                // case, need one. Users in other roles pass, and users with no
                                // role fail.
                                if (enableIpValidation)
                                {
                                        if (user.IPAddress.Equals(HashIpAddress(ipAddress)))
                                        {
                                                return Task.FromResult(true);
                                        }
                                }
                                else
                                {

                                        var role = UserManager.GetRolesAsync(user).Result?.FirstOrDefault();
                                        if (!string.IsNullOrEmpty(role))
                                        {
                                                if (role.Equals("Admin", StringComparison.OrdinalIgnoreCase))
                                                {
                                                        if (user.IPAddress.Equals(HashIpAddress(ipAddress)))
                                                        {
                                                                return Task.FromResult(true);
                                                        }
                                                }
                                                else
                                                {
                                                        return Task.FromResult(true);
                                                }
                                        }
                                }

                        }
                        return Task.FromResult(false);
                }




                /// <summary>
                /// Empty name or password throws. The sign-in is persistent, and failed attempts
                /// count toward lockout only when enableLockOut is true.
                /// </summary>
                public Task Login(string username, string password, out SiginOption siginOption, bool enableLockOut)
                {

                        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                        {
                                throw new ArgumentNullException("values cannot be null or empty");
                        }

                        Task task = Task.CompletedTask;

                        var result = SignInManager.PasswordSignInAsync(userName: username, password: password, true, lockoutOnFailure: enableLockOut).Result;

                        // The result flags are checked in this order, and the first one that holds
                        // picks siginOption. On success, the user is reloaded by name to raise
                        // OnLogin.
                        if (result.Succeeded)
                        {
                                //fire event for login user
                                siginOption = SiginOption.Success;
                                OnLoginUser(UserManager.FindByNameAsync(username).Result);
                        }
                        else if (result.IsLockedOut)
                        {
                                siginOption = SiginOption.LockedOut;
                        }
                        else if (result.IsNotAllowed)
                        {
                                siginOption = SiginOption.NotAllowed;
                        }
                        else if (result.RequiresTwoFactor)
                        {
                                siginOption = SiginOption.TwoFactorRequired;
                        }
                        else
                        {
                                siginOption = SiginOption.Failed;
                        }

                        return task;
                }

                /// <summary>
                /// Stamps the registration time, replaces IPAddress with its hash and fills a
                /// default image before creating the user. IPAddress must not be null, or the ASCII
                /// encoder throws while hashing.
                /// </summary>
                public Task Register(UserIdentity userIdentity, out IList<string> Errors)
                {
                        if (userIdentity == null)
                        {
                                throw new ArgumentNullException("User Identity");
                        }

                        userIdentity.RegisteredDate = DateTime.Now;
                        //hash ipAddress
                        userIdentity.IPAddress = HashIpAddress(userIdentity.IPAddress!);

                        // Without a supplied image, the first character of the user name is drawn
                        // as a 700x700 picture by CreateImageText, and its bytes are stored.
                        userIdentity.UserImage = userIdentity?.UserImage ?? userIdentity!.UserName!.FirstOrDefault().ToString()!
                                .CreateImageText(700, 700, FontFamily.GenericMonospace, Color.Green, FontStyle.Italic, new PointF(0, 0), 700).ToArray();

                        // The role to assign is named after userIdentity.Role.
                        IdentityRole role = new()
                        {
                                Name = userIdentity?.Role
                        };
                        Errors = new List<string>();
                        // An email already in use adds one message and creates nothing, neither
                        // role nor user.
                        var result = UserManager.FindByEmailAsync(userIdentity?.Email!).Result;
                        if (result is not null)
                        {
                                Errors = new List<string>() { "Email  '" + userIdentity?.Email! + "'  is already taken." };
                        }
                        else
                        {
                                // The role is created before the user so that AddToRoleAsync below
                                // can find it. The result is not inspected, so when the role
                                // already exists the existing one is used.
                                var createRole = RoleManager.CreateAsync(role).Result;

                                // The clear-text Password is handed to UserManager, which hashes
                                // it while creating the user.
                                var resultUser = UserManager.CreateAsync(userIdentity!, userIdentity!.Password!).Result;

                                if (resultUser.Succeeded)
                                {

                                        // The role is added only after creation succeeds, because
                                        // the user must exist first.
                                        UserManager.AddToRoleAsync(userIdentity!, role.Name!).Wait();

                                        Errors = null!;
                                        OnRegisterUser(userIdentity!);
                                }
                                else
                                {
                                        Errors = ToStringError(resultUser.Errors);
                                }
                        }
                        return Task.CompletedTask;
                }

                /// <summary>
                /// Copies each Identity error's description in order. No errors gives an empty
                /// list.
                /// </summary>
                private IList<string> ToStringError(IEnumerable<IdentityError> errors)
                {
                        List<string> Errors = new();
                        foreach (var error in errors)
                        {
                                Errors.Add(error.Description);
                        }
                        return Errors;
                }

                /// <summary>
                /// Only username, password, email and role are required. Names and ipAddress pass
                /// through unchecked, though the other overload needs a non-null ipAddress.
                /// EmailConfirmed starts as the opposite of isConfirmRequired.
                /// </summary>
                public Task Register(string username, string firstname, string lastname, string password, string email, string role,
                            string ipAddress, out IList<string> Errors, bool isConfirmRequired = false)
                {
                        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password) || string.IsNullOrEmpty(email) || string.IsNullOrEmpty(role))
                        {
                                throw new ArgumentNullException("values cannot be null or empty");
                        }

                        UserIdentity userIdentity = new()
                        {
                                UserName = username,
                                Password = password,
                                Email = email,
                                Role = role,
                                FirstName = firstname,
                                LastName = lastname,
                                EmailConfirmed = !isConfirmRequired,
                                IPAddress = ipAddress
                        };

                        this.Register(userIdentity, out Errors).Wait();

                        return Task.CompletedTask;
                }

                /// <summary>
                /// The code's signed content is the stored address hash, which GetIpAddressToken
                /// also uses, so it verifies only while that hash is unchanged. On success the hash
                /// of the new address is stored. Codes issued for the old hash then stop matching,
                /// unless the address is the same.
                /// </summary>
                public Task<string> VerifyIpAddressCode(string username, string token, string ipAddress)
                {

                        if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(token))
                        {
                                throw new ArgumentNullException(username);
                        }
                        var user = UserManager.FindByNameAsync(username).Result;
                        if (user is not null)
                        {
                                string hashedIpaddress = user.IPAddress!;

                                var result = VerifyCode(hashedIpaddress, token).Result;

                                if (result.Equals("Successfully"))
                                {
                                        user.IPAddress = HashIpAddress(ipAddress);

                                        UserManager.UpdateAsync(user).Wait();

                                        return Task.FromResult("Your IpAddress has been Verify. Please login!");
                                }
                                else
                                {
                                        // Passes VerifyCode's message through, such as "Invalid
                                        // Token" or the expiry text.
                                        return Task.FromResult(result);
                                }
                        }

                        return Task.FromResult("User Not Found");
                }

                /// <summary>
                /// Returns one of three literal strings: "Invalid Token", the expiry message, or
                /// "Successfully". Callers compare against "Successfully" exactly.
                /// </summary>
                public Task<string> VerifyCode(string content, string token)
                {
                        if (string.IsNullOrEmpty(content) || string.IsNullOrEmpty(token))
                        {
                                return Task.FromResult("Invalid Token");
                        }

                        SecurityUtilities securityUtilities = new SecurityUtilities();
                        var plainToken = securityUtilities.ConvertFromHex(token);
                        // Rejects a decoded string that lacks the current culture's time separator
                        // before any splitting or parsing.
                        if (!plainToken.Contains(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator))
                        {
                                return Task.FromResult("Invalid Token");
                        }
                        // Empty pieces are dropped, so the part count must come out at exactly
                        // three.
                        var spiltedToken = plainToken.Split(";", StringSplitOptions.RemoveEmptyEntries);
                        if (spiltedToken.Length != 3)
                        {
                                return Task.FromResult("Invalid Token");
                        }
                        string targeHashedValue = spiltedToken[0];
                        string salt = spiltedToken[1];
                        // Trimmed only for parsing. The untrimmed part is what was signed, so the
                        // untrimmed part is used again below.
                        string dateExpired = spiltedToken[2].Trim();
                        if (!DateTime.TryParse(dateExpired, out DateTime dateExpire))
                        {
                                return Task.FromResult("Invalid Token");
                        }

                        // More than 15 minutes old counts as expired. A code issued at 10:00:00
                        // passes at 10:15:00 and fails at 10:16:00. A timestamp in the future
                        // gives a negative age and is not treated as expired.
                        if (DateTime.Now.Subtract(dateExpire).TotalMinutes > 15)
                        {
                                return Task.FromResult("Token Expired. Token Expire after 15minutes");
                        }
                        // sign content, salt and date
                        string hashContent = ComputeTokenSignature(content, salt, spiltedToken[2]);
                        // check if content matches a token
                        if (CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(targeHashedValue), Encoding.ASCII.GetBytes(hashContent)))
                        {
                                return Task.FromResult("Successfully");
                        }
                        return Task.FromResult("Invalid Token");
                }

                /// <summary>
                /// An empty username throws. An unknown user yields an empty string. Otherwise the
                /// code signs the user's stored address hash.
                /// </summary>
                public Task<string> GetIpAddressToken(string username)
                {

                        if (string.IsNullOrEmpty(username))
                        {
                                throw new ArgumentNullException(username);
                        }
                        var user = UserManager.FindByNameAsync(username).Result;
                        if (user is not null)
                        {
                                string userIpAddress = user.IPAddress!;
                                string token = this.GetVerificationCode(userIpAddress).Result;
                                return Task.FromResult(token);
                        }
                        return Task.FromResult(string.Empty);
                }

                /// <summary>
                /// Finds the user by email but signs the user name, which ChangePassword then
                /// checks.
                /// </summary>
                public Task<string> GetPasswordToken(string email)
                {

                        if (string.IsNullOrEmpty(email))
                        {
                                throw new ArgumentNullException(email);
                        }
                        var user = UserManager.FindByEmailAsync(email).Result;
                        if (user is not null)
                        {

                                string username = user.UserName!;
                                string token = this.GetVerificationCode(username).Result;
                                return Task.FromResult(token);
                        }
                        return Task.FromResult(string.Empty);
                }

                /// <summary>
                /// Errors is null when the password is saved. Otherwise it holds Identity's errors,
                /// VerifyCode's message, or "user identity not found!".
                /// </summary>
                public Task ChangePassword(string userId, string token, string newPassword, out IList<string> Errors)
                {

                        if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(token) || string.IsNullOrEmpty(newPassword))
                        {
                                throw new ArgumentNullException("values cannot be null or empty");
                        }
                        var user = UserManager.FindByIdAsync(userId).Result;
                        Errors = new List<string>();
                        if (user is not null)
                        {
                                var result = VerifyCode(user.UserName!, token).Result;
                                if (result.Equals("Successfully"))
                                {
                                        // The new password is hashed directly into PasswordHash
                                        // and saved with UpdateAsync. The current password is not
                                        // needed.
                                        var passwordHasher = new PasswordHasher<UserIdentity>();
                                        user.PasswordHash = passwordHasher.HashPassword(user, newPassword);
                                        var successResult = UserManager.UpdateAsync(user).Result;
                                        if (successResult.Succeeded)
                                        {
                                                Errors = null!;
                                        }
                                        else
                                        {
                                                Errors = ToStringError(successResult.Errors);
                                        }
                                }
                                else
                                {
                                        Errors.Add(result);
                                }
                        }
                        else
                        {
                                Errors.Add("user identity not found!");
                        }
                        return Task.CompletedTask;
                }

                /// <summary>
                /// Blocks until the sign-in cookie is cleared.
                /// </summary>
                public Task LogOut()
                {
                        SignInManager.SignOutAsync().Wait();
                        return Task.CompletedTask;
                }

                /// <summary>
                /// An empty query returns an empty list, not all users. Otherwise it is a
                /// case-insensitive substring match over GetUsers, so "ann" matches "Joanna". The
                /// result stays deferred, like GetUsers.
                /// </summary>
                public Task<IEnumerable<UserIdentity>> SearchUser(string username)
                {
                        IEnumerable<UserIdentity> searchResult = new List<UserIdentity>();

                        if (!string.IsNullOrEmpty(username))
                        {

                                // search all users
                                searchResult = GetUsers().Result.Where(x => x.UserName.ToLower().Contains(username.ToLower()));
                        }
                        return Task.FromResult(searchResult);
                }

                /// <summary>
                /// These helpers use null-conditional Invoke, so raising an event with no
                /// subscribers does nothing.
                /// </summary>
                private void OnRegisterUser(UserIdentity userIdentity)
                {
                        OnRegister?.Invoke(this, new BlogEventArgs<UserIdentity>(userIdentity));
                }
                private void OnLoginUser(UserIdentity userIdentity)
                {
                        OnLogin?.Invoke(this, new BlogEventArgs<UserIdentity>(userIdentity));
                }
                private void OnDeleteUser(UserIdentity userIdentity)
                {
                        OnDelete?.Invoke(this, new BlogEventArgs<UserIdentity>(userIdentity));
                }
                private void OnEditUser(UserIdentity userIdentity)
                {
                        OnEdit?.Invoke(this, new BlogEventArgs<UserIdentity>(userIdentity));
                }
                /// <summary>
                /// Saves the entity exactly as passed, with no lookup. The caller must supply an
                /// instance Identity can update.
                /// </summary>
                public Task EditProfile(UserIdentity userIdentity, out IList<string> Errors)
                {
                        Errors = new List<string>();
                        if(userIdentity  is null)
                        {
                                throw new ArgumentNullException("values cannot be null or empty");
                        }
                        var result = this.UserManager.UpdateAsync(userIdentity).Result;
                        if (result.Succeeded)
                        {
                                Errors = null!;
                                OnEditUser(userIdentity!);
                        }
                        else
                        {
                                Errors = ToStringError(result.Errors);
                        }
                        return Task.CompletedTask;
                }

                /// <summary>
                /// Expects a code whose signed content is the email address. Empty inputs return an
                /// empty string. A verified code with no matching user returns "Successfully"
                /// without confirming anything.
                /// </summary>
                public Task<string> VerifyEmailCode(string email, string token)
                {
                        string result = string.Empty;
                        if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(token))
                        {
                                result = VerifyCode(email, token).Result;
                                if (result == "Successfully")
                                {
                                        var user = this.UserManager.FindByEmailAsync(email).Result;
                                        if (user is not null)
                                        {
                                                user.EmailConfirmed = true;
                                                this.UserManager.UpdateAsync(user).Wait();
                                                return Task.FromResult("your account has been confirmed please login");
                                        }
                                }
                        }
                        return Task.FromResult(result);
                }

                #endregion
                #region IDisposable pattern
                // Flag: Has Dispose already been called?
                bool isDisposed = false;
                // Dispose() calls Dispose(true)
                public void Dispose()
                {
                        // Explicit disposal takes the path that also disposes the managers.
                        Dispose(true);
                }

                // Protected implementation of Dispose pattern.
                protected virtual void Dispose(bool isDisposing)
                {
                        // The flag makes repeated Dispose calls do nothing after the first.
                        if (!isDisposed)
                        {
                                if (isDisposing)
                                {
                                        if (UserManager is not null || RoleManager is not null)
                                        {
                                                UserManager.Dispose();
                                                RoleManager.Dispose();
                                        }
                                }
                        }
                        // Set on both paths, so the finalizer and a later Dispose skip the work.
                        isDisposed = true;
                }
                // Finalizer
                ~AccountService()
                {
                        // Do not change this code. Put clean-up code in Dispose(bool isDisposing) above.
                        Dispose(false);
                }
                #endregion
        }
}
