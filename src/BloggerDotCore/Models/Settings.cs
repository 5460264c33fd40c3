/*
 * The site title plus two MailServer entries; EmailService sends through SmtpSetup and reads
 * through ImapSetup, using each entry's host, port and login.
 */
namespace PelvoNia.BloggerDotCore {
    public class Settings {
        public string Title { get; set; }
        public MailServer SmtpSetup { get; set; }
        public MailServer ImapSetup { get; set; }
    }

    public class MailServer {
        public string Host { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
