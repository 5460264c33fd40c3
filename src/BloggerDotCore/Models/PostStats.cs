/*
 * One recorded view of a post: the post id and the time of the view.
 */
using System;

namespace PelvoNia.BloggerDotCore {
    public class PostStats {
        public int Id { get; set; }
        public string PostId { get; set; }
        public DateTime ViewDate { get; set; }
    }
}
