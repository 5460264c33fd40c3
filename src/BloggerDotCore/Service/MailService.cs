using PelvoNia.BloggerDotCore.Data;
using PelvoNia.BloggerDotCore.Interface;
using PelvoNia.Extension;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PelvoNia.BloggerDotCore.Service
{
    /// <summary>
    /// Represent service to manage message service.
    /// </summary>
    public class MailService : IMailService, IDisposable
    {
        /// <summary>
        /// Represent Database context.
        /// </summary>
        private Database Database;

        /// <summary>
        /// Represent cache name.
        /// </summary>
        internal const string CacheKey = "_MailEntry";

        /// <summary>
        /// Represent email service instance.
        /// </summary>
        private EmailService EmailService;

        /// <summary>
        /// Represent settings.
        /// </summary>
        private Settings Setting;

        /// <summary>
        /// Occur when user send a message.
        /// </summary>
        public event BlogEventHandler<Mail> OnSend;

        /// <summary>
        /// Occur when a user subscribe.
        /// </summary>
        public event BlogEventHandler<Subscriber> OnSendSubscriber;

        /// <summary>
        /// Occur when user save a message.
        /// </summary>
        public event BlogEventHandler<Mail> OnSave;

        /// <summary>
        /// Occur when user open a message.
        /// </summary>
        public event BlogEventHandler<Mail> OnRead;

        /// <summary>
        /// Initialize message service.
        /// </summary>
        /// <param name="configuration">Configuration.</param>
        public MailService(IConfiguration configuration)
        {
            // The database context comes from the configuration rather than being created here, so
            // Dispose below disposes a context that other services built from the same
            // configuration may also hold.
            Database = configuration.Database;
            EmailService = new EmailService(configuration);
            Setting = configuration.Settings;
        }

        /// <summary>
        /// Throw exception if object is null.
        /// </summary>
        /// <param name="obj">Object</param>
        private void ValidateNullObject(object obj)
        {
            if (obj is null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
        }

        /// <summary>
        /// Release unamanged resources.
        /// </summary>
        public void Dispose()
        {
            Database.Dispose();
        }

        /// <summary>
        /// Retrieve all message sent to the emailed account.
        /// </summary>
        /// <returns>List of messages</returns>
        public Task<IEnumerable<Mail>> Get(MailStatus mailStatus = MailStatus.Inbox)
        {
            // Starts as an empty list so an unmatched status still returns an empty sequence, not
            // null.
            IEnumerable<Mail> emails = new List<Mail>();

            switch (mailStatus)
            {
                case MailStatus.Inbox:
                    // Blocks on the async receive; each Inbox message gets a random Id, so Ids
                    // differ between calls and cannot be used to find the same message again.
                    emails = EmailService.RecieveAsync(MailStatus.Inbox).Result.Select(x => new Mail
                    {
                        Body = x.Body,
                        From = x.From,
                        FromName = x.FromName,
                        MessageDate = x.EmailDate,
                        Subject = x.Subject,
                        To = x.To,
                        ToName = x.ToName,
                        IsDraft = false,
                        Id = new Random().Next()
                    });
                    break;
                case MailStatus.Saved:
                    // Drafts are filtered in memory after loading every row, because VerifyHash
                    // cannot be translated to SQL; a row whose stamp no longer matches its fields
                    // is left out.
                    emails = Database.Mails.AsEnumerable().Where(x => x.IsDraft && x.VerifyHash(x.SecurityStamp));
                    break;
                default:
                    // Any status other than Inbox or Saved is passed straight to the mail server,
                    // with the same random Id mapping as Inbox.
                    emails = EmailService.RecieveAsync(mailStatus).Result.Select(x => new Mail
                    {
                        Body = x.Body,
                        From = x.From,
                        FromName = x.FromName,
                        MessageDate = x.EmailDate,
                        Subject = x.Subject,
                        To = x.To,
                        ToName = x.ToName,
                        IsDraft = false,
                        Id = new Random().Next()
                    });
                    break;
            }

            // The sequence is lazy; the Select or Where runs again each time a caller enumerates
            // it.
            return Task.FromResult(emails);
        }

        /// <summary>
        /// Retrieve the email message at <paramref name="index"/>.
        /// </summary>
        /// <param name="index">Message index</param>
        /// <param name="mailStatus">Message status</param>
        /// <returns>Email message.</returns>
        public Task<Mail> Read(int index, MailStatus mailStatus)
        {
            // The index is resolved by the mail server for the given status, not against the Ids
            // produced by Get.
            Email email = EmailService.ReadMailAsync(mailStatus, index).Result;

            Mail mailMessage = new Mail();
            mailMessage.Body = email.Body;
            mailMessage.From = email.From;
            mailMessage.FromName = email.FromName;
            mailMessage.IsDraft = false;
            mailMessage.MessageDate = email.EmailDate;
            mailMessage.Subject = email.Subject;
            mailMessage.To = email.To;
            mailMessage.ToName = email.ToName;
            // Only read-through messages raise OnRead; the returned Mail has no Id or MessageId
            // set.
            OnReadMail(mailMessage);
            return Task.FromResult(mailMessage);
        }

        /// <summary>
        /// Save a message.
        /// </summary>
        /// <param name="message">Message</param>
        /// <returns>Awaitable task</returns>
        public Task Save(Mail message)
        {
            ValidateNullObject(message);
            // A fresh MessageId, draft flag and date are set before hashing, so the stamp covers
            // the values actually stored.
            message.MessageId = Guid.NewGuid().ToString();
            message.IsDraft = true;
            message.MessageDate = DateTime.Now;
            // The stamp must be computed last; changing any hashed field afterwards makes
            // VerifyHash fail and hides the draft from Get.
            message.SecurityStamp = message.HashValue();
            Database.Mails.Add(message);
            Database.SaveChanges();
            OnSaveMail(message);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Search for messages at the specified date and message status.
        /// </summary>
        /// <param name="Date">Date</param>
        /// <param name="mailStatus">Message status</param>
        /// <returns>List of messages</returns>
        public Task<IEnumerable<Mail>> Search(DateTime Date, MailStatus mailStatus)
        {
            // Compares only year, month and day, so any time of day on the given date matches;
            // Date.Kind is ignored.
            var mails = Get(mailStatus).Result.Where(x => x.MessageDate.Year.Equals(Date.Year)
                    && x.MessageDate.Month.Equals(Date.Month)
                    && x.MessageDate.Day.Equals(Date.Day));
            return Task.FromResult(mails);
        }

        /// <summary>
        /// Send message.
        /// </summary>
        /// <param name="to">To Email address</param>
        /// <param name="subject">Message subject</param>
        /// <param name="message">Message body</param>
        /// <returns>Awaitable task</returns>
        public Task Send(string to, string subject, string message)
        {
            Mail mail = new Mail();
            mail.To = to;
            // The address doubles as the display name because no name is supplied.
            mail.ToName = to;
            mail.Subject = subject;
            mail.Body = message;
            Send(mail).Wait();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Send message.
        /// </summary>
        /// <param name="message">Message</param>
        /// <returns>Awaitable task</returns>
        public Task Send(Mail message)
        {
            ValidateNullObject(message);
            Email email = new Email();

            // A comma-separated To sends one message per address; each entry is trimmed, so
            // "a@x, b@y" sends to "b@y".
            if (message.To.Contains(","))
            {
                var emails = message.To.Split(',');
                foreach (var emailAdd in emails)
                {
                    // One Email instance is reused and overwritten for every recipient, so each
                    // send must finish (Wait) before the next address is written.
                    email.To = emailAdd.Trim();
                    email.IsBodyHtml = true;
                    email.Subject = message.Subject;
                    email.ToName = message.ToName;
                    email.FromName = Setting.Title;
                    // An empty sender falls back to the SMTP user name from settings.
                    email.From = string.IsNullOrEmpty(message.From) ? Setting.SmtpSetup.UserName : message.From;
                    email.Body = message.Body;
                    email.EmailDate = DateTime.Now;
                    EmailService.SendAsync(email).Wait();
                }
            }
            else
            {
                email.To = message.To;
                email.IsBodyHtml = true;
                email.Subject = message.Subject;
                email.ToName = message.ToName;
                email.FromName = Setting.Title;
                email.From = string.IsNullOrEmpty(message.From) ? Setting.SmtpSetup.UserName : message.From;
                email.Body = message.Body;
                email.EmailDate = DateTime.Now;
                EmailService.SendAsync(email).Wait();
            }

            // OnSend fires once for the whole Mail, not per recipient, and only after every send
            // has succeeded; a failed send throws before it.
            OnSendMail(message);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Send a message to subscribers.
        /// </summary>
        /// <param name="Subject">Message subject.</param>
        /// <param name="Message">Messag content.</param>
        /// <returns>Awaitable task.</returns>
        public Task SendSubscriber(string Subject, string Message)
        {
            // Only subscribers with a positive Id and a valid stamp are mailed; rows failing the
            // hash check are silently skipped.
            IEnumerable<Subscriber> subscribers = Database.Subscriber.AsEnumerable().Where(x => x.Id > 0 && x.VerifyHash(x.SecurityStamp));
            foreach (Subscriber subscriber in subscribers)
            {
                Email email = new Email();
                email.From = Setting.SmtpSetup.UserName;
                email.FromName = Setting.Title;
                email.IsBodyHtml = true;
                email.Subject = Subject;
                email.To = subscriber.Email;
                email.ToName = subscriber.Email;
                email.Body = Message;
                EmailService.SendAsync(email).Wait();
                // The event fires after each individual send, so a failure part-way leaves earlier
                // subscribers mailed and notified.
                OnSendSubscriberMail(subscriber);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Fire when a message is sent.
        /// </summary>
        /// <param name="mail">Message</param>
        private void OnSendMail(Mail mail)
        {
            OnSend?.Invoke(this, new BlogEventArgs<Mail>(mail));
        }

        /// <summary>
        /// Fire when a message is sent to subscriber.
        /// </summary>
        /// <param name="mail">Subscriber</param>
        private void OnSendSubscriberMail(Subscriber mail)
        {
            OnSendSubscriber?.Invoke(this, new BlogEventArgs<Subscriber>(mail));
        }

        /// <summary>
        /// Fire when a message is saved.
        /// </summary>
        /// <param name="mail">Message</param>
        private void OnSaveMail(Mail mail)
        {
            OnSave?.Invoke(this, new BlogEventArgs<Mail>(mail));
        }

        /// <summary>
        /// Fire when a message is opened.
        /// </summary>
        /// <param name="mail">Message</param>
        private void OnReadMail(Mail mail)
        {
            OnRead?.Invoke(this, new BlogEventArgs<Mail>(mail));
        }

        /// <summary>
        /// Save a message.
        /// </summary>
        /// <param name="To">Email</param>
        /// <param name="subject">Message subject.</param>
        /// <param name="message">Message.</param>
        /// <returns>Awaitable task</returns>
        public Task Save(string To, string subject, string message)
        {
            Mail mail = new Mail();
            mail.To = To;
            mail.ToName = To;
            mail.Subject = subject;
            mail.Body = message;
            Save(mail).Wait();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Subscribe other for blogs notification.
        /// </summary>
        /// <param name="EmailAddress">Subscriber email.</param>
        /// <returns>Awaitable task.</returns>
        public Task Subscribe(string EmailAddress)
        {
            var subscriber = new Subscriber();
            subscriber.Email = EmailAddress;
            subscriber.SubscribeDate = DateTime.Now;
            subscriber.SubscriberId = Guid.NewGuid().ToString();
            // Fields are set before the stamp is computed so the stored hash matches the stored
            // row.
            subscriber.SecurityStamp = subscriber.HashValue();

            Database.Subscriber.Add(subscriber);
            Database.SaveChanges();
            // Subscribing raises the same OnSendSubscriber event used for mailing, so handlers
            // cannot tell a new subscription from a delivery.
            OnSendSubscriberMail(subscriber);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Search for messages at the specified email address and message status.
        /// </summary>
        /// <param name="ToEmail">Message by</param>
        /// <param name="mailStatus">Message status</param>
        /// <returns>List of message</returns>
        public Task<IEnumerable<Mail>> Search(string ToEmail, MailStatus mailStatus)
        {
            // Case-insensitive substring match on To; a message with a null To throws here.
            var mails = Get(mailStatus).Result.Where(x => x.To.Contains(ToEmail, StringComparison.OrdinalIgnoreCase));
            return Task.FromResult(mails);
        }
    }
}
