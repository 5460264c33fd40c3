/*
 * Converts between Email values and MailKit mail. SendAsync builds a single-part MIME message and
 * delivers it over SMTP. RecieveAsync and ReadMailAsync each open a fresh, logged-in IMAP
 * connection, open the folder for the given MailStatus read-only, and turn messages back into
 * Email values through ToEmail. All server details come from the Settings captured by the
 * constructor.
 */
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using MimeKit.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PelvoNia.BloggerDotCore.Service
{
    /// <summary>
    /// Sends Email values over SMTP (Settings.SmtpSetup) and reads the MailStatus folders over IMAP
    /// (Settings.ImapSetup).
    /// </summary>
    public class EmailService : IEmailService
    {
        /// <summary>
        /// Taken once at construction, so Settings given to the configuration later never reach
        /// this instance; if Settings was null then, every call fails with a
        /// NullReferenceException.
        /// </summary>
        private readonly Settings Settings;

        public event BlogEventHandler<Email> OnSend;

        public event BlogEventHandler<Email> OnRecieve;

        public EmailService(IConfiguration configuration)
        {
            Settings = configuration.Settings;
        }

        public async Task SendAsync(Email email)
        {
            var message = new MimeMessage();
            message.From.Add(new MailboxAddress(email.FromName, email.From));
            message.To.Add(new MailboxAddress(email.ToName, email.To));
            message.Subject = email.Subject;
            // One text part whose subtype follows IsBodyHtml; no plain-text alternative goes with
            // an HTML body.
            message.Body = new TextPart(email.IsBodyHtml ? TextFormat.Html : TextFormat.Plain) { Text = email.Body };
            using (var client = new SmtpClient())
            {
                await client.ConnectAsync(Settings.SmtpSetup.Host, Settings.SmtpSetup.Port, SecureSocketOptions.Auto);
                // Logs in only when the server advertises AUTH; otherwise the message is sent
                // without credentials. The IMAP path always logs in.
                if (client.Capabilities.HasFlag(SmtpCapabilities.Authentication))
                {
                    await client.AuthenticateAsync(Settings.SmtpSetup.UserName, Settings.SmtpSetup.Password);
                }
                await client.SendAsync(message);
                await client.DisconnectAsync(true);
            }
            // Raised only after the send and the disconnect have completed; an exception before
            // this point leaves the event unraised.
            OnSend?.Invoke(this, new BlogEventArgs<Email>(email));
        }

        public async Task<IEnumerable<Email>> RecieveAsync(MailStatus mailStatus)
        {
            var emails = new List<Email>();
            using (var client = await ConnectImap())
            {
                var folder = await OpenFolder(client, mailStatus);
                // Fetches every message in the folder one request at a time, in folder order, and
                // raises OnRecieve for each as it is converted, so the whole folder is downloaded
                // on each call.
                for (int index = 0; index < folder.Count; index++)
                {
                    var email = ToEmail(await folder.GetMessageAsync(index));
                    emails.Add(email);
                    OnRecieve?.Invoke(this, new BlogEventArgs<Email>(email));
                }
                await client.DisconnectAsync(true);
            }
            return emails;
        }

        /// <summary>
        /// index is the zero-based position in the folder; a value outside it makes MailKit throw
        /// ArgumentOutOfRangeException. This method raises no event.
        /// </summary>
        public async Task<Email> ReadMailAsync(MailStatus mailStatus, int index)
        {
            using (var client = await ConnectImap())
            {
                var folder = await OpenFolder(client, mailStatus);
                var email = ToEmail(await folder.GetMessageAsync(index));
                await client.DisconnectAsync(true);
                return email;
            }
        }

        private async Task<ImapClient> ConnectImap()
        {
            var client = new ImapClient();
            await client.ConnectAsync(Settings.ImapSetup.Host, Settings.ImapSetup.Port, SecureSocketOptions.Auto);
            await client.AuthenticateAsync(Settings.ImapSetup.UserName, Settings.ImapSetup.Password);
            return client;
        }

        /// <summary>
        /// Inbox uses the server's special inbox folder; any other status is looked up with its
        /// enum name as the folder path, and a missing folder throws.
        /// </summary>
        private static async Task<IMailFolder> OpenFolder(ImapClient client, MailStatus mailStatus)
        {
            var folder = mailStatus == MailStatus.Inbox ? client.Inbox : await client.GetFolderAsync(mailStatus.ToString());
            await folder.OpenAsync(FolderAccess.ReadOnly);
            return folder;
        }

        private static Email ToEmail(MimeMessage message)
        {
            // Only the first From and To mailboxes are kept; if either is absent, its address and
            // name stay null. An HTML body is preferred over the text body.
            var from = message.From.Mailboxes.FirstOrDefault();
            var to = message.To.Mailboxes.FirstOrDefault();
            return new Email
            {
                From = from?.Address,
                FromName = from?.Name,
                To = to?.Address,
                ToName = to?.Name,
                Subject = message.Subject,
                Body = message.HtmlBody ?? message.TextBody,
                IsBodyHtml = message.HtmlBody != null,
                EmailDate = message.Date.LocalDateTime
            };
        }
    }
}
