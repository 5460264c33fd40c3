/*
 * A mail contract that sends to one address or to all subscribers, saves drafts, and subscribes an
 * address. It also lists, searches and reads mail filtered by MailStatus. Events fire on send,
 * subscriber send, save and read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelvoNia.BloggerDotCore.Interface
{
    public interface IMailService : IDisposable
    {
        event BlogEventHandler<Mail> OnSend;
        event BlogEventHandler<Subscriber> OnSendSubscriber;
        event BlogEventHandler<Mail> OnSave;
        event BlogEventHandler<Mail> OnRead;
        Task Send(Mail message);
        Task Send(string To, string subject, string message);
        Task SendSubscriber(string subject, string message);
        Task Save(Mail message);
        Task Save(string To, string subject, string message);

        Task Subscribe(string EmailAddress);
        
        Task<IEnumerable<Mail>> Get(MailStatus mailStatus);

        Task<IEnumerable<Mail>> Search(DateTime Date, MailStatus mailStatus);
        Task<IEnumerable<Mail>> Search(string ToEmail, MailStatus mailStatus);
        /// <summary>
        /// The parameter order is index then mailStatus, the reverse of
        /// IEmailService.ReadMailAsync.
        /// </summary>
        Task<Mail> Read(int index, MailStatus mailStatus);
    }
}
