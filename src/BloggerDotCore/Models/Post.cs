/*
 * A blog post with author, title, content (the example passes HTML), date and draft flag; PostId
 * is the string id the example uses to attach comments.
 */
using System;

namespace PelvoNia.BloggerDotCore {
    public class Post {
        public int Id { get; set; }
        public string PostId { get; set; }
        public string Author { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public bool IsDraft { get; set; }
        public DateTime PostedDate { get; set; }
        public string SecurityStamp { get; set; }
    }
}
