/*
 * Declares a generic event delegate that carries BlogEventArgs<T>, and an email contract that
 * sends mail, lists or reads mail by MailStatus, and raises events on send and receive.
 */
using System.Threading.Tasks;
using System.Collections.Generic;

namespace PelvoNia.BloggerDotCore
    {
    //BlogEventHandler
    public delegate void BlogEventHandler<T>(object sender, BlogEventArgs<T> args);
    public interface IEmailService
    {
        event BlogEventHandler<Email> OnSend;
        event BlogEventHandler<Email> OnRecieve;
        Task SendAsync(Email email);
        Task<IEnumerable<Email>> RecieveAsync(MailStatus mailStatus);
        Task<Email> ReadMailAsync(MailStatus mailStatus, int index);

        }
    }
