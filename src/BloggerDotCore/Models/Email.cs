/*
 * A plain message value that EmailService turns into a MIME message for sending and builds back
 * from messages read over IMAP.
 */
using System;

namespace PelvoNia.BloggerDotCore {
    public class Email {
        public string From { get; set; }
        public string FromName { get; set; }
        public string To { get; set; }
        public string ToName { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsBodyHtml { get; set; }
        public DateTime EmailDate { get; set; }
    }
}
