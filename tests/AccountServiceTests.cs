/*
 * Exercises AccountService against ASP.NET Core Identity, whose stores sit on the library's
 * Database over an in-memory SQLite connection. AccountHost builds the service collection, opens
 * one scope, creates the schema and puts a DefaultHttpContext behind IHttpContextAccessor, so that
 * SignInManager writes its cookies into a response the tests can read. Each test builds its own
 * host, so no users, lockouts or settings carry over between tests. AccountService also gets a
 * Blog Configuration, which has a separate in-memory database and holds the EnableIpVerification
 * setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PelvoNia.BloggerDotCore;
using PelvoNia.BloggerDotCore.Data;
using PelvoNia.BloggerDotCore.Service;
using Xunit;

namespace PelvoNia.Tests
{
    /// <summary>
    /// The host's part: Identity over the library's Database on SQLite, and an HttpContext for SignInManager.
    /// </summary>
    public sealed class AccountHost : IDisposable
    {
        /// <summary>
        /// An in-memory SQLite database lives only while a connection to it is open, so this one
        /// connection is opened in the constructor and kept until Dispose; closing it would drop
        /// every Identity table.
        /// </summary>
        private readonly SqliteConnection Connection = new SqliteConnection("Data Source=:memory:");
        private readonly ServiceProvider Provider;
        private readonly IServiceScope Scope;
        public Blog Blog { get; } = new Blog();
        public AccountService Accounts { get; }
        public HttpContext HttpContext { get; }

        /// <summary>
        /// The flag is written into Blog.Configuration before AccountService is built, and the IP
        /// test builds one host with each value.
        /// </summary>
        public AccountHost(bool enableIpVerification = true)
        {
            Connection.Open();
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddHttpContextAccessor();
            // The open connection object is passed rather than a connection string, so every
            // Database context the scope creates reuses the same in-memory database; a connection
            // string would give each new connection an empty database.
            services.AddDbContext<Database>(options => options.UseSqlite(Connection));
            services.AddIdentity<UserIdentity, IdentityRole>().AddEntityFrameworkStores<Database>().AddDefaultTokenProviders();
            Provider = services.BuildServiceProvider();
            // Database and the Identity managers are scoped services, so they are resolved from
            // this scope, which lives as long as the host.
            Scope = Provider.CreateScope();
            var provider = Scope.ServiceProvider;
            provider.GetRequiredService<Database>().Database.EnsureCreated();
            // SignInManager finds this context through the accessor, and the authentication
            // service it signs in with is resolved from RequestServices; the Set-Cookie header
            // then lands in this context's response.
            HttpContext = new DefaultHttpContext { RequestServices = provider };
            provider.GetRequiredService<IHttpContextAccessor>().HttpContext = HttpContext;
            Blog.Configuration.Add("EnableIpVerification", enableIpVerification).Wait();
            Accounts = new AccountService(provider.GetRequiredService<UserManager<UserIdentity>>(), provider.GetRequiredService<RoleManager<IdentityRole>>(),
                provider.GetRequiredService<SignInManager<UserIdentity>>(), Blog.Configuration);
        }

        public IList<string> Register(string name, string role = "Admin", string ip = "10.0.0.1")
        {
            Accounts.Register(name, "First", "Last", "Secret#1", name + "@blog.test", role, ip, out var errors).Wait();
            return errors;
        }

        public void Dispose()
        {
            // Disposed in reverse order of creation: the scope's contexts go before the provider,
            // and the connection closes only after nothing can use it.
            Scope.Dispose();
            Provider.Dispose();
            Connection.Dispose();
            Blog.Dispose();
        }
    }

    public class AccountServiceTests
    {
        [Fact]
        public void RegisterStoresUserRoleHashedIpAndAvatar()
        {
            using var host = new AccountHost();
            var registered = new List<string>();
            // Both Register overloads raise OnRegister, as the ann-then-bob list below checks.
            host.Accounts.OnRegister += (s, e) => registered.Add(e.Value.UserName);
            Assert.Null(host.Register("ann"));
            var image = new byte[] { 1, 2, 3 };
            host.Accounts.Register(new UserIdentity { UserName = "bob", Email = "bob@blog.test", Password = "Secret#2", Role = "Writer", IPAddress = "10.0.0.2", UserImage = image }, out var errors).Wait();
            Assert.Null(errors);

            var ann = host.Accounts.GetUserByName("ann").Result;
            Assert.Equal("Admin", ann.Role);
            Assert.True(ann.EmailConfirmed);
            // The address is not stored as given.
            Assert.NotEqual("10.0.0.1", ann.IPAddress);
            // A user registered without an image gets a PNG; these four bytes are the start of the
            // PNG file signature.
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, ann.UserImage.Take(4));
            Assert.Equal(image, host.Accounts.GetUserByEmail("bob@blog.test").Result.UserImage);
            Assert.Equal("Writer", host.Accounts.GetUser(host.Accounts.GetUserByName("bob").Result.Id).Result.Role);
            Assert.Equal(new[] { "ann", "bob" }, registered);

            var taken = host.Register("ann");
            // Registering the same name again fails on its email, and the message is matched
            // exactly, double spaces included.
            Assert.Equal("Email  'ann@blog.test'  is already taken.", Assert.Single(taken));
        }

        [Fact]
        public void LoginSucceedsFailsAndLocksOut()
        {
            using var host = new AccountHost();
            host.Register("ann");
            var logins = new List<string>();
            host.Accounts.OnLogin += (s, e) => logins.Add(e.Value.UserName);

            // The last argument decides whether a failed attempt counts toward lockout: the
            // failure with false does not count, and the five counted failures after it reach
            // Identity's default limit of five.
            host.Accounts.Login("ann", "Secret#1", out var option, true).Wait();
            Assert.Equal(SiginOption.Success, option);
            Assert.Equal(new[] { "ann" }, logins);
            // The sign-in wrote Identity's application cookie into the host's response.
            Assert.Contains(".AspNetCore.Identity.Application", host.HttpContext.Response.Headers.SetCookie.ToString());
            host.Accounts.Login("ann", "wrong", out option, false).Wait();
            Assert.Equal(SiginOption.Failed, option);
            for (int i = 0; i < 5; i++) host.Accounts.Login("ann", "wrong", out option, true).Wait();
            Assert.Equal(SiginOption.LockedOut, option);

            host.Accounts.LoginWithOutPassword(host.Accounts.GetUserByName("ann").Result).Wait();
            host.Accounts.LogOut().Wait();
            // Signing out writes the same cookie back with an empty value.
            Assert.Contains(".AspNetCore.Identity.Application=;", host.HttpContext.Response.Headers.SetCookie.ToString());
        }

        [Fact]
        public void ProfilesAreEditedListedSearchedAndDeleted()
        {
            using var host = new AccountHost();
            host.Register("ann");
            host.Register("bob", "Writer");
            host.Register("cid", "Writer");

            host.Accounts.EditProfile("ann", new byte[] { 7 }, "ann@new.test", out var errors).Wait();
            Assert.Null(errors);
            Assert.Equal(new byte[] { 7 }, host.Accounts.GetUserByEmail("ann@new.test").Result.UserImage);
            var bob = host.Accounts.GetUserByName("bob").Result;
            bob.FirstName = "Robert";
            host.Accounts.EditProfile(bob, out errors).Wait();
            // Names joins first and last name with a space, so the edit shows as Robert Last.
            Assert.Equal("Robert Last", host.Accounts.GetUser(bob.Id).Result.Names);

            var users = host.Accounts.GetUsers().Result.ToList();
            Assert.Equal(new[] { "Admin", "Writer", "Writer" }, users.OrderBy(x => x.UserName).Select(x => x.Role));
            // Search matches part of the user name regardless of case, and an empty query returns
            // no users rather than all of them.
            Assert.Equal("bob", host.Accounts.SearchUser("BO").Result.Single().UserName);
            Assert.Empty(host.Accounts.SearchUser("").Result);

            host.Accounts.DeletProfile(bob.Id, out errors).Wait();
            host.Accounts.DeleteProfileByName("cid", out errors).Wait();
            Assert.Equal("ann", host.Accounts.GetUsers().Result.Single().UserName);
        }

        [Fact]
        public void VerificationCodesAndPasswordChange()
        {
            using var host = new AccountHost();
            // The trailing true leaves the email unconfirmed, unlike the default registration in
            // the first test.
            host.Accounts.Register("ann", "First", "Last", "Secret#1", "ann@blog.test", "Admin", "10.0.0.1", out _, true).Wait();
            Assert.False(host.Accounts.GetUserByName("ann").Result.EmailConfirmed);
            // The code is bound to the text it was made for: other text or a wrong code gives
            // Invalid Token.
            var code = host.Accounts.GetVerificationCode("content").Result;
            Assert.Equal("Successfully", host.Accounts.VerifyCode("content", code).Result);
            Assert.Equal("Invalid Token", host.Accounts.VerifyCode("other", code).Result);
            Assert.Equal("Invalid Token", host.Accounts.VerifyCode("content", "00").Result);
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // A code is made and checked again under a Danish culture, whose number and date
            // formats differ, to show it still verifies; the culture is put back afterwards for
            // the rest of the test.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("da-DK");
            Assert.Equal("Successfully", host.Accounts.VerifyCode("content", host.Accounts.GetVerificationCode("content").Result).Result);
            System.Globalization.CultureInfo.CurrentCulture = culture;

            // A code made for the user's email confirms that account.
            var emailCode = host.Accounts.GetVerificationCode("ann@blog.test").Result;
            Assert.Equal("your account has been confirmed please login", host.Accounts.VerifyEmailCode("ann@blog.test", emailCode).Result);
            Assert.True(host.Accounts.GetUserByName("ann").Result.EmailConfirmed);

            var ann = host.Accounts.GetUserByName("ann").Result;
            var token = host.Accounts.GetPasswordToken("ann@blog.test").Result;
            host.Accounts.ChangePassword(ann.Id, token, "Changed#9", out var errors).Wait();
            Assert.Null(errors);
            host.Accounts.Login("ann", "Changed#9", out var option, false).Wait();
            Assert.Equal(SiginOption.Success, option);
            // A verification code is not accepted as a password token, and the change reports one
            // error.
            host.Accounts.ChangePassword(ann.Id, code, "Other#99", out errors).Wait();
            Assert.Equal("Invalid Token", Assert.Single(errors));
        }

        [Fact]
        public void IpAddressIsVerifiedAndMovedWithAToken()
        {
            // With verification on, only the registered address passes; a token moves the stored
            // address, after which the new one passes and the old one fails.
            using (var host = new AccountHost(enableIpVerification: true))
            {
                host.Register("ann", "Writer", "10.0.0.1");
                Assert.True(host.Accounts.VerifyIpAddress("ann", "10.0.0.1").Result);
                Assert.False(host.Accounts.VerifyIpAddress("ann", "10.0.0.9").Result);

                var token = host.Accounts.GetIpAddressToken("ann").Result;
                Assert.Equal("Your IpAddress has been Verify. Please login!", host.Accounts.VerifyIpAddressCode("ann", token, "10.0.0.9").Result);
                Assert.True(host.Accounts.VerifyIpAddress("ann", "10.0.0.9").Result);
                Assert.False(host.Accounts.VerifyIpAddress("ann", "10.0.0.1").Result);
            }
            // With verification off, a Writer passes from any address, while an Admin still passes
            // only from the registered one.
            using (var host = new AccountHost(enableIpVerification: false))
            {
                host.Register("admin", "Admin", "10.0.0.1");
                host.Register("writer", "Writer", "10.0.0.1");
                Assert.False(host.Accounts.VerifyIpAddress("admin", "10.0.0.9").Result);
                Assert.True(host.Accounts.VerifyIpAddress("admin", "10.0.0.1").Result);
                Assert.True(host.Accounts.VerifyIpAddress("writer", "10.0.0.9").Result);
            }
        }
    }
}
