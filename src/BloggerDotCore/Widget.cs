/*
 * Plain data holder for a widget's names, title, description and content, with no behaviour.
 */
namespace PelvoNia.BloggerDotCore {
    public class Widget {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string WidgetName { get; set; }
    }
}
