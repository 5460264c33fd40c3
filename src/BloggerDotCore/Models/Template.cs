/*
 * Describes a site template: name, description, an image, a date, a list of HTML file names and a
 * contents string.
 */
using System;
using System.Collections.Generic;

namespace PelvoNia.BloggerDotCore {
    public class Template {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public DateTime DateTime { get; set; }
        public List<string> HtmlFile { get; set; }
        public string Contents { get; set; }
    }
}
