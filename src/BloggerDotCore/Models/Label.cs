/*
 * A label name linked to one Post through a navigation property.
 */
namespace PelvoNia.BloggerDotCore {
    public class Label {
        public int Id { get; set; }
        public string LabelId { get; set; }
        public string Name { get; set; }
        public Post Post { get; set; }
    }
}
