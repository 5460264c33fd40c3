/*
 * A stored mail message with sender and recipient addresses and names, subject, body, date and a
 * draft flag; unlike Email, it carries a string id and a SecurityStamp.
 */
using System;

namespace PelvoNia.BloggerDotCore {
    public class Mail {
        public int Id { get; set; }
        public string MessageId { get; set; }
        public string From { get; set; }
        public string FromName { get; set; }
        public string To { get; set; }
        public string ToName { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime MessageDate { get; set; }
        public bool IsDraft { get; set; }
        public string SecurityStamp { get; set; }
    }
}
