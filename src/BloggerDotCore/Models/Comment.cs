/*
 * A reader's comment on a post: who wrote it, its text and date, and the Post it belongs to.
 */
using System;

namespace PelvoNia.BloggerDotCore {
    public class Comment {
        public int Id { get; set; }
        public string CommentId { get; set; }
        public string Name { get; set; }
        public string Content { get; set; }
        public DateTime CommemtDate { get; set; }
        public Post Post { get; set; }
    }
}
