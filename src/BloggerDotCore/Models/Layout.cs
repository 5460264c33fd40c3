/*
 * Groups widgets by page region (top, left, bottom and right); each sequence is null until it is
 * set.
 */
using System.Collections.Generic;

namespace PelvoNia.BloggerDotCore {
    public class Layout {
        public IEnumerable<Widget> TopWidget { get; set; }
        public IEnumerable<Widget> LeftWidget { get; set; }
        public IEnumerable<Widget> BottomWidget { get; set; }
        public IEnumerable<Widget> RightWidget { get; set; }
    }
}
