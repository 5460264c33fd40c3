/*
 * One recorded view of a page: the page id and when the view happened.
 */
using System;

namespace PelvoNia.BloggerDotCore {
    public class PageStats {
        public int Id { get; set; }
        public string PageId { get; set; }
        public DateTime ViewDate { get; set; }
    }
}
