/*
 * Sends and reads real mail through local SMTP and IMAP servers whose ports come from environment
 * variables. Each mailbox is a fresh EmailService over its own Configuration, in which SMTP always
 * logs in as the blog account and IMAP logs in as the chosen account. Delivery is asynchronous, so
 * WaitFor polls the folder until a subject appears. Subjects get a random suffix so that messages
 * left from earlier runs never match. The second fact drives MailService over a Blog's
 * configuration and checks the exact order of its events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MailKit.Net.Imap;
using MimeKit;
using PelvoNia.BloggerDotCore;
using PelvoNia.BloggerDotCore.Service;
using Xunit;

namespace PelvoNia.Tests
{
    /// <summary>
    /// Runs against the Dovecot (IMAP, LMTP) and OpenSMTPD (SMTP) servers that tests/run.sh starts on
    /// 127.0.0.1 with the accounts in tests/mail/users.
    /// </summary>
    public class MailTests
    {
        /// <summary>
        /// A missing variable throws with the variable's name in the message, and a non-numeric
        /// value makes int.Parse throw.
        /// </summary>
        private static int Port(string name) => int.Parse(Environment.GetEnvironmentVariable(name) ?? throw new InvalidOperationException(name + " is not set: run tests/run.sh"));
        /// <summary>
        /// These must match the server's accounts. An account not listed here makes Configure throw
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, string> Passwords = new() { ["blog@blog.test"] = "blog-secret", ["ann@blog.test"] = "ann-secret", ["bob@blog.test"] = "bob-secret" };

        private static Configuration Configure(Configuration configuration, string account = "blog@blog.test")
        {
            // Add is waited on so the settings are stored before any service built on this
            // configuration reads them.
            configuration.Add(new Settings
            {
                Title = "The Blog",
                SmtpSetup = new MailServer { Host = "127.0.0.1", Port = Port("PELVONIA_SMTP_PORT"), UserName = "blog@blog.test", Password = "blog-secret" },
                ImapSetup = new MailServer { Host = "127.0.0.1", Port = Port("PELVONIA_IMAP_PORT"), UserName = account, Password = Passwords[account] },
            }).Wait();
            return configuration;
        }

        /// <summary>
        /// Each call builds a new Configuration and service, so no connection state carries over
        /// between mailboxes.
        /// </summary>
        private static EmailService Mailbox(string account) => new EmailService(Configure(new Configuration(null), account));

        /// <summary>Waits for OpenSMTPD to hand the message on to Dovecot.</summary>
        private static Email WaitFor(string account, string subject, MailStatus folder = MailStatus.Inbox)
        {
            // Up to 100 attempts 200 ms apart give about 20 seconds. Each attempt opens a new
            // mailbox and fetches the whole folder again.
            for (int i = 0; i < 100; i++)
            {
                var email = Mailbox(account).RecieveAsync(folder).Result.FirstOrDefault(x => x.Subject == subject);
                if (email != null) return email;
                Thread.Sleep(200);
            }
            // Failing with XunitException reports the timeout as a test failure naming the subject
            // and the account.
            throw new Xunit.Sdk.XunitException($"'{subject}' did not reach {account}");
        }

        /// <summary>
        /// The first eight hex characters of the GUID in "N" format are appended after a space.
        /// </summary>
        private static string Unique(string text) => text + " " + Guid.NewGuid().ToString("N")[..8];

        [Fact]
        public void EmailServiceSendsAndReadsFolders()
        {
            var sender = Mailbox("ann@blog.test");
            var sent = new List<string>();
            // OnSend is expected to fire once per SendAsync, carrying the sent email.
            sender.OnSend += (s, e) => sent.Add(e.Value.Subject);
            var subject = Unique("Hello Ann");
            sender.SendAsync(new Email { From = "blog@blog.test", FromName = "The Blog", To = "ann@blog.test", ToName = "Ann", Subject = subject, Body = "<p>Hi</p>", IsBodyHtml = true }).Wait();
            Assert.Equal(new[] { subject }, sent);

            var email = WaitFor("ann@blog.test", subject);
            // The body is trimmed before comparison, so whitespace added in transit does not fail
            // the check.
            Assert.Equal(("blog@blog.test", "The Blog", "ann@blog.test", "<p>Hi</p>", true), (email.From, email.FromName, email.To, email.Body.Trim(), email.IsBodyHtml));

            var reader = Mailbox("ann@blog.test");
            var received = new List<string>();
            reader.OnRecieve += (s, e) => received.Add(e.Value.Subject);
            var inbox = reader.RecieveAsync(MailStatus.Inbox).Result.ToList();
            // OnRecieve fires once per fetched message, in the same order as the returned list.
            Assert.Equal(inbox.Select(x => x.Subject), received);
            var index = inbox.FindIndex(x => x.Subject == subject);
            // ReadMailAsync takes the folder and the message's position in the order RecieveAsync
            // returned.
            Assert.Equal(subject, reader.ReadMailAsync(MailStatus.Inbox, index).Result.Subject);

            var archived = Unique("Archived note");
            // The message is appended straight into the Archive folder over plain IMAP, bypassing
            // SMTP, so it exists only there. The last check confirms that MailStatus.Archive reads
            // that folder and the inbox does not show it.
            using (var imap = new ImapClient())
            {
                imap.Connect("127.0.0.1", Port("PELVONIA_IMAP_PORT"), MailKit.Security.SecureSocketOptions.None);
                imap.Authenticate("ann@blog.test", "ann-secret");
                var message = new MimeMessage { Subject = archived, Body = new TextPart("plain") { Text = "kept" } };
                message.From.Add(new MailboxAddress("Ann", "ann@blog.test"));
                imap.GetFolder("Archive").Append(new MailKit.AppendRequest(message));
                imap.Disconnect(true);
            }
            var archive = reader.RecieveAsync(MailStatus.Archive).Result.ToList();
            Assert.Equal("kept", archive.Single(x => x.Subject == archived).Body.Trim());
            Assert.Equal(archived, reader.ReadMailAsync(MailStatus.Archive, archive.FindIndex(x => x.Subject == archived)).Result.Subject);
            Assert.DoesNotContain(reader.RecieveAsync(MailStatus.Inbox).Result, x => x.Subject == archived);
        }

        [Fact]
        public void MailServiceSendsSavesSubscribesAndReads()
        {
            using var blog = new Blog();
            var mail = new MailService(Configure(blog.Configuration));
            var fired = new List<string>();
            mail.OnSend += (s, e) => fired.Add("send " + e.Value.To);
            mail.OnSave += (s, e) => fired.Add("save " + e.Value.Subject);
            mail.OnSendSubscriber += (s, e) => fired.Add("subscriber " + e.Value.Email);
            mail.OnRead += (s, e) => fired.Add("read " + e.Value.Subject);

            var toBlog = Unique("To the blog");
            mail.Send("blog@blog.test", toBlog, "<p>one</p>").Wait();
            var toBoth = Unique("To both");
            // A comma-separated To list reaches both accounts. From and FromName come from the
            // settings: the SMTP user and the Title.
            mail.Send(new Mail { To = "ann@blog.test, bob@blog.test", Subject = toBoth, Body = "<p>two</p>" }).Wait();
            Assert.Equal("blog@blog.test", WaitFor("ann@blog.test", toBoth).From);
            Assert.Equal("The Blog", WaitFor("bob@blog.test", toBoth).FromName);
            WaitFor("blog@blog.test", toBlog);

            mail.Save("ann@blog.test", "Draft", "later").Wait();
            // Single holds because each Blog starts empty, so the saved draft is the only entry.
            // It comes back with IsDraft set.
            var draft = mail.Get(MailStatus.Saved).Result.Single();
            Assert.Equal(("ann@blog.test", "Draft", "later", true), (draft.To, draft.Subject, draft.Body, draft.IsDraft));

            mail.Subscribe("ann@blog.test").Wait();
            mail.Subscribe("bob@blog.test").Wait();
            var news = Unique("Newsletter");
            mail.SendSubscriber(news, "<p>news</p>").Wait();
            WaitFor("ann@blog.test", news);
            WaitFor("bob@blog.test", news);

            var inbox = mail.Get(MailStatus.Inbox).Result.ToList();
            var index = inbox.FindIndex(x => x.Subject == toBlog);
            // MailService.Read takes the index first and the folder second, the reverse of
            // EmailService.ReadMailAsync.
            Assert.Equal("<p>one</p>", mail.Read(index, MailStatus.Inbox).Result.Body.Trim());
            // Date search matches messages from the same day, and a date two days earlier excludes
            // them. Text search ignores case and matches part of the sender address. In the Saved
            // folder, it matches part of the recipient.
            Assert.Contains(mail.Search(DateTime.Now, MailStatus.Inbox).Result, x => x.Subject == toBlog);
            Assert.DoesNotContain(mail.Search(DateTime.Now.AddDays(-2), MailStatus.Inbox).Result, x => x.Subject == toBlog);
            Assert.Contains(mail.Search("BLOG@blog", MailStatus.Inbox).Result, x => x.Subject == toBlog);
            Assert.Equal("Draft", mail.Search("ann@", MailStatus.Saved).Result.Single().Subject);

            // The two sends fire one entry each, with the raw To text. The four subscriber entries
            // name the two accounts in subscription order, twice over. The single Read fires last.
            Assert.Equal(new[] { "send blog@blog.test", "send ann@blog.test, bob@blog.test", "save Draft", "subscriber ann@blog.test", "subscriber bob@blog.test",
                "subscriber ann@blog.test", "subscriber bob@blog.test", "read " + toBlog }, fired);
        }
    }
}
