/*
 * A standalone page with title, content, date and draft flag, plus a string id and a
 * SecurityStamp, as Post has.
 */
using System;

namespace PelvoNia.BloggerDotCore {
    public class Page {
        public int Id { get; set; }
        public string PageId { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public bool IsDraft { get; set; }
        public DateTime PageDate { get; set; }
        public string SecurityStamp { get; set; }
    }
}
