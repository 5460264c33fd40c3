/*
 * The folders or states that mail services filter mail by.
 */
namespace PelvoNia.BloggerDotCore
{
    public enum MailStatus
    {
        Archive,Deleted, 
        Drafts,
        Inbox, Junk, Notes,Outbox, Sent, Saved
    }
}
