/*
 * An email subscriber with its own string id, subscription date and SecurityStamp.
 */
using System;

namespace PelvoNia.BloggerDotCore {
    public class Subscriber {
        public int Id { get; set; }
        public string SubscriberId { get; set; }
        public string Email { get; set; }
        public DateTime SubscribeDate { get; set; }
        public string SecurityStamp { get; set; }
    }
}
