/*
 * Keeps an HTML page as text alongside an HtmlAgilityPack parse of it, and offers XPath-based
 * reads and string-based edits on that pair. Edits find the first matching element in the parsed
 * tree, change a clone of it, and then swap the original element's markup for the clone's inside
 * the stored text, so the tree itself is never edited in place. Reads query the tree, mostly after
 * a substring test on the stored text. Whether the tree follows the edits depends on the updating
 * flag given at creation, and reads that take htmlContent first reload both text and tree from it.
 */
using PelvoNia.BloggerDotCore;
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PelvoNia.Extension
{
    /// <summary>
    /// Wraps an HtmlAgilityPack document behind a string copy. _htmlString holds the current text,
    /// and every edit method writes to it. Document is the parsed tree used for lookups. The tree
    /// is refreshed from the string through Update, or from the htmlContent a read is given.
    /// </summary>
    public class HtmlDocument
    {
        /// <summary>
        /// Current page text. It starts as the parser's own serialization of the loaded page, which
        /// is why a node's OuterHtml taken from Document can be found verbatim inside it by the
        /// edit methods' string Replace.
        /// </summary>
        private string _htmlString;
        /// <summary>
        /// Parsed tree used by every lookup. The field is readonly, but its contents are replaced
        /// whenever Update or LoadContent parses new HTML into it, so node references taken earlier
        /// are no longer part of its current tree.
        /// </summary>
        private readonly HtmlAgilityPack.HtmlDocument Document;
        /// <summary>
        /// When true, each edit reparses _htmlString into Document before searching, so lookups see
        /// earlier edits. When false, Document stays as first loaded while _htmlString keeps
        /// changing, unless a read is given htmlContent.
        /// </summary>
        private bool _isUpadating;

        /// <summary>
        /// Read this to get the result of edits: the text always holds them, while Document may
        /// still show the parse from before the latest edit.
        /// </summary>
        public string HtmlString
        {
            get
            {
                return _htmlString;
            }
        }

        /// <summary>
        /// Reports the mode chosen at creation; nothing in the class changes it afterwards.
        /// </summary>
        public bool Updating
        {
            get
            {
                return _isUpadating;
            }
        }

        /// <summary>
        /// Loads from a file path. A call with only a string and a bool binds to the content
        /// constructor below, because C# prefers the overload that needs no default value, so
        /// reaching this one takes the third argument.
        /// </summary>
        public HtmlDocument(string htmlFilePath, bool isUpdating, string fileExtension = "")
        {
            Document = new HtmlAgilityPack.HtmlDocument();
            _isUpadating = isUpdating;
            // Document.Load reads the path from disk, so a missing file throws here before
            // _htmlString is set.
            Document.Load(htmlFilePath);
            // Storing the reserialized markup instead of the raw file text keeps the stored text
            // and the tree's OuterHtml strings in step for the edits.
            _htmlString = Document.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Parses htmlContent directly; the stored text is then taken from the parse rather than
        /// from htmlContent itself.
        /// </summary>
        public HtmlDocument(string htmlContent, bool isUpdating)
        {
            Document = new HtmlAgilityPack.HtmlDocument();
            _isUpadating = isUpdating;
            Document.LoadHtml(htmlContent);
            _htmlString = Document.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Creates a new instance from a text file.
        /// </summary>
        /// <param name="htmlFilePath">The file path.</param>
        /// <param name="isUpdating">If true, it will update the documents when one change is made.</param>
        /// <returns></returns>
        public static HtmlDocument CreateFromHtmlFile(string htmlFilePath, bool isUpdating)
        {
            // The empty third argument is what selects the file-path constructor; without it the
            // same call would bind to the content constructor and parse the path as HTML.
            return new HtmlDocument(htmlFilePath, isUpdating, "");
        }

        /// <summary>
        /// Creates a new instance from the htmlContent text.
        /// </summary>
        /// <param name="htmlContent">The html text.</param>
        /// <param name="isUpdating">If true, it will update the documents when one change is made.</param>
        /// <returns></returns>
        public static HtmlDocument CreateFromHtmlContent(string htmlContent, bool isUpdating)
        {
            return new HtmlDocument(htmlContent, isUpdating);
        }

        /// <summary>
        /// The edit methods call this with _htmlString before they search. Because it runs before
        /// their change, the tree after any edit still shows the text as it was just before that
        /// edit, until the next Update.
        /// </summary>
        private void Update(string htmlContent)
        {
            if (_isUpadating)
            {
                Document.LoadHtml(htmlContent);
            }
        }

        /// <summary>
        /// Parses a caller's htmlContent into Document in either mode and keeps it as the stored
        /// text, so a read given htmlContent looks at that content. Null leaves both as they are.
        /// </summary>
        private void LoadContent(string htmlContent)
        {
            if (htmlContent != null)
            {
                Document.LoadHtml(htmlContent);
                _htmlString = htmlContent;
            }
        }

        /// <summary>
        /// Parses Content inside a throwaway "temp" element in its own document, so the fragment
        /// can be split into child nodes. Those nodes then become the new children of htmlNode. A
        /// null Content leaves htmlNode untouched and returns its markup as it is.
        /// </summary>
        private string ChangeContent(HtmlAgilityPack.HtmlNode htmlNode, string Content)
        {
            if (Content != null)
            {
                // The clone's children are cleared first so Content replaces them rather than
                // adding to them; AppendContent differs only by skipping this step.
                htmlNode.ChildNodes.Clear();
                // Setting InnerHtml on a detached element lets HtmlAgilityPack parse a fragment
                // that may hold several top-level nodes, text included.
                var cDocument = new HtmlAgilityPack.HtmlDocument();
                var tempNode = cDocument.CreateElement("temp");
                tempNode.InnerHtml = Content;
                foreach (var child in tempNode.ChildNodes)
                {
                    htmlNode.ChildNodes.Add(child);
                }
                // For a clone of <div id="a">old</div> and Content "<b>x</b> y", this returns <div
                // id="a"><b>x</b> y</div>.
                return htmlNode.OuterHtml;
            }
            return htmlNode.OuterHtml;
        }

        /// <summary>
        /// Adds the parsed fragment after the node's existing children and returns the node's new
        /// markup; a null HtmlContent returns the markup unchanged. For &lt;ul
        /// id="l"&gt;&lt;li&gt;a&lt;/li&gt;&lt;/ul&gt; and "&lt;li&gt;b&lt;/li&gt;", the result is
        /// &lt;ul id="l"&gt;&lt;li&gt;a&lt;/li&gt;&lt;li&gt;b&lt;/li&gt;&lt;/ul&gt;.
        /// </summary>
        private string AppendContent(HtmlAgilityPack.HtmlNode htmlNode, string HtmlContent)
        {
            if (HtmlContent != null)
            {
                var cDocument = new HtmlAgilityPack.HtmlDocument();
                var tempNode = cDocument.CreateElement("temp");
                tempNode.InnerHtml = HtmlContent;
                foreach (var child in tempNode.ChildNodes)
                {
                    htmlNode.ChildNodes.Add(child);
                }
                return htmlNode.OuterHtml;
            }
            return htmlNode.OuterHtml;
        }

        /// <summary>
        /// Parses HtmlContent the same way and passes each parsed node to the node's
        /// ChildNodes.Remove; unlike the other two helpers, a null HtmlContent yields an empty
        /// string rather than the node's markup.
        /// </summary>
        private string RemoveContent(HtmlAgilityPack.HtmlNode htmlNode, string HtmlContent)
        {
            if (HtmlContent != null)
            {
                var cDocument = new HtmlAgilityPack.HtmlDocument();
                var tempNode = cDocument.CreateElement("temp");
                tempNode.InnerHtml = HtmlContent;
                foreach (var child in tempNode.ChildNodes)
                {
                    htmlNode.ChildNodes.Remove(child);
                }
                return htmlNode.OuterHtml;
            }
            return string.Empty;
        }

        /// <summary>
        /// Swaps the children of the first element whose id equals Id for Content, working on the
        /// stored text. Control runs Update, a substring test, the XPath lookup, ChangeContent on a
        /// clone, and then a text Replace of the old element markup with the new.
        /// </summary>
        public void ReplaceContentById(string Id, string Content)
        {
            if ((string.IsNullOrEmpty(Id)) && (string.IsNullOrEmpty(Content)))
            {
                throw new ArgumentNullException("Id & Content");
            }
            Update(_htmlString);
            // The substring test only skips the XPath query when Id appears nowhere in the text;
            // passing it does not mean an element has that id, and a miss there leaves the text
            // unchanged.
            if (_htmlString.Contains(Id) == true)
            {
                var reachedNode = Document.DocumentNode.SelectSingleNode("//*[@id='" + Id + "']");
                if (reachedNode != null)
                {
                    // Cloning keeps Document itself unedited, so in non-updating mode later
                    // lookups still see the first-loaded element.
                    var clonedNode = reachedNode.Clone();
                    var replacedValue = ChangeContent(clonedNode, Content);
                    // String.Replace changes every occurrence, so any other place with identical
                    // markup changes too. If the element's markup is no longer in the text, as
                    // when an earlier edit changed it while not updating, nothing changes.
                    _htmlString = _htmlString.Replace(reachedNode.OuterHtml, replacedValue);
                }
            }
        }

        /// <summary>
        /// Follows the same steps as ReplaceContentById, but selects the element through an
        /// attribute test on attributeName built into the XPath.
        /// </summary>
        public void ReplaceContentByAttribute(string attributeName, string Content)
        {
            if ((string.IsNullOrEmpty(attributeName)) && (string.IsNullOrEmpty(Content)))
            {
                throw new ArgumentNullException("AttributeName & Content");
            }
            Update(_htmlString);
            if (_htmlString.Contains(attributeName) == true)
            {
                var reachedNode = Document.DocumentNode.SelectSingleNode("//*[@" + attributeName + "='" + 1 + "']");
                if (reachedNode != null)
                {
                    var clonedNode = reachedNode.Clone();
                    var replacedValue = ChangeContent(clonedNode, Content);
                    _htmlString = _htmlString.Replace(reachedNode.OuterHtml, replacedValue);
                }
            }
        }

        /// <summary>
        /// Same flow with an XPath of //TagName, so only the first element of that tag in document
        /// order is changed even when several exist. TagName goes into the XPath as is, so a path
        /// such as div/p also works.
        /// </summary>
        public void ReplaceContentByTagName(string TagName, string Content)
        {
            if ((string.IsNullOrEmpty(TagName)) && (string.IsNullOrEmpty(Content)))
            {
                throw new ArgumentNullException("TagName & Content");
            }
            Update(_htmlString);
            if (_htmlString.Contains(TagName) == true)
            {
                var reachedNode = Document.DocumentNode.SelectSingleNode("//" + TagName);
                if (reachedNode != null)
                {
                    var clonedNode = reachedNode.Clone();
                    var replacedValue = ChangeContent(clonedNode, Content);
                    _htmlString = _htmlString.Replace(reachedNode.OuterHtml, replacedValue);
                }
            }
        }

        /// <summary>
        /// Like ReplaceContentById, but keeps the element's existing children and adds the parsed
        /// HtmlContent after them.
        /// </summary>
        public void AppendContentById(string ParentId, string HtmlContent)
        {
            if ((string.IsNullOrEmpty(ParentId)) && (string.IsNullOrEmpty(HtmlContent)))
            {
                throw new ArgumentNullException("ParentId & HtmlContent");
            }
            Update(_htmlString);
            if (_htmlString.Contains(ParentId) == true)
            {
                var reachedNode = Document.DocumentNode.SelectSingleNode("//*[@id='" + ParentId + "']");
                if (reachedNode != null)
                {
                    var clonedNode = reachedNode.Clone();
                    var replacedValue = AppendContent(clonedNode, HtmlContent);
                    _htmlString = _htmlString.Replace(reachedNode.OuterHtml, replacedValue);
                }
            }
        }

        /// <summary>
        /// Appends to the first element of TagName only; the text Replace then updates wherever
        /// that element's exact markup occurs.
        /// </summary>
        public void AppendContentByTagName(string TagName, string HtmlContent)
        {
            if ((string.IsNullOrEmpty(TagName)) && (string.IsNullOrEmpty(HtmlContent)))
            {
                throw new ArgumentNullException("TagName & HtmlContent");
            }
            Update(_htmlString);
            if (_htmlString.Contains(TagName) == true)
            {
                var reachedNode = Document.DocumentNode.SelectSingleNode("//" + TagName);
                if (reachedNode != null)
                {
                    var clonedNode = reachedNode.Clone();
                    var replacedValue = AppendContent(clonedNode, HtmlContent);
                    _htmlString = _htmlString.Replace(reachedNode.OuterHtml, replacedValue);
                }
            }
        }

        /// <summary>
        /// Deletes the first element with that id, children included, by cutting its markup out of
        /// the stored text. The tree is left as it was, so a read before the next Update still
        /// finds the element.
        /// </summary>
        public void RemoveById(string Id)
        {
            if (string.IsNullOrEmpty(Id))
            {
                throw new ArgumentNullException("Id");
            }
            Update(_htmlString);
            if (_htmlString.Contains(Id) == true)
            {
                var reachedNode = Document.DocumentNode.SelectSingleNode("//*[@id='" + Id + "']");
                if (reachedNode != null)
                {
                    _htmlString = _htmlString.Replace(reachedNode.OuterHtml, string.Empty);
                }
            }
        }

        /// <summary>
        /// Removes only the first element of TagName on each call. Calling it again in updating
        /// mode reaches the next one, because Update then parses the shortened text; while not
        /// updating, the repeat finds the same removed element and changes nothing.
        /// </summary>
        public void RemoveByTagName(string TagName)
        {
            if ((string.IsNullOrEmpty(TagName)))
            {
                throw new ArgumentNullException("TagName & HtmlContent");
            }
            Update(_htmlString);
            if (_htmlString.Contains(TagName) == true)
            {
                var reachedNode = Document.DocumentNode.SelectSingleNode("//" + TagName);
                if (reachedNode != null)
                {
                    _htmlString = _htmlString.Replace(reachedNode.OuterHtml, string.Empty);
                }
            }
        }

        /// <summary>
        /// Removes the first element whose AttributeName equals AttributeValue exactly. A null
        /// AttributeValue joins into the XPath as an empty string, so it matches an element whose
        /// attribute is present but empty.
        /// </summary>
        public void RemoveByAttribute(string AttributeName, string AttributeValue)
        {
            if ((string.IsNullOrEmpty(AttributeName)))
            {
                throw new ArgumentNullException("Attribute & HtmlContent");
            }
            Update(_htmlString);
            if (_htmlString.Contains(AttributeName) == true)
            {
                var reachedNode = Document.DocumentNode.SelectSingleNode("//*[@" + AttributeName + "='" + AttributeValue + "']");
                if (reachedNode != null)
                {
                    _htmlString = _htmlString.Replace(reachedNode.OuterHtml, string.Empty);
                }
            }
        }

        /// <summary>
        /// Returns the temp wrapper element itself, whose children are the parsed fragment; it
        /// belongs to its own throwaway document, not to Document.
        /// </summary>
        private HtmlNode ConvertHtmlStringToNode(string HtmlContent)
        {
            var cDocument = new HtmlAgilityPack.HtmlDocument();
            var tempNode = cDocument.CreateElement("temp");
            tempNode.InnerHtml = HtmlContent;
            return tempNode;
        }

        /// <summary>
        /// Produces the whole page markup minus the first TagName element whose AttributeName
        /// equals AttributeValue, without changing the stored text or the tree. It queries Document
        /// without calling Update, so in updating mode it sees the tree from before the latest
        /// edit.
        /// </summary>
        public string RemoveChildrenAdSelfByTagNameAndAttribute(string TagName, string AttributeName, string AttributeValue)
        {
            if ((string.IsNullOrEmpty(TagName)) && (string.IsNullOrEmpty(AttributeName)) && (string.IsNullOrEmpty(AttributeValue)))
            {
                throw new ArgumentNullException("values cannot be null");
            }
            string Content = "";
            // All three strings must appear somewhere in the text, in any letter case, before the
            // lookup runs; a null one that gets past the guard makes Contains throw.
            if (_htmlString.Contains(TagName, StringComparison.OrdinalIgnoreCase) &&
                _htmlString.Contains(AttributeName, StringComparison.OrdinalIgnoreCase) &&
                _htmlString.Contains(AttributeValue, StringComparison.OrdinalIgnoreCase))
            {
                var result = Document.DocumentNode.SelectSingleNode("//" + TagName + "[@" + AttributeName + "='" + AttributeValue + "']");
                var parent = Document.DocumentNode;
                if (result != null)
                {
                    // The match is cut out of the root's OuterHtml, and that text is returned;
                    // it is an empty string when nothing matched.
                    Content = parent.OuterHtml.Replace(result.OuterHtml, string.Empty);
                }
            }
            return Content;
        }

        /// <summary>
        /// Maps each node to a Widget: Name is the tag as written in the source and Content the
        /// node's full markup. Title falls back to an empty string, and WidgetName to the tag name
        /// when there is no widget attribute, so &lt;div widget="clock" ds-name="Time"&gt; gives
        /// Name "div", Title "Time", WidgetName "clock". Select is deferred, so the nodes are read
        /// when the result is enumerated.
        /// </summary>
        private IEnumerable<Widget> GetWidgetChildren(IEnumerable<HtmlNode> htmlNodes)
        {
            IEnumerable<Widget> widgets = new List<Widget>();

            if (htmlNodes != null)
            {
                widgets = htmlNodes.Select(x =>
                new Widget
                {
                    Name = x.OriginalName,
                    Title = string.IsNullOrEmpty(x.GetAttributeValue("ds-name", string.Empty)) ? string.Empty : x.GetAttributeValue("ds-name", ""),
                    Description = string.IsNullOrEmpty(x.GetAttributeValue("ds-description", "")) ? string.Empty + " Gadget" : x.GetAttributeValue("ds-description", ""),
                    Content = x.OuterHtml,
                    WidgetName = string.IsNullOrEmpty(x.GetAttributeValue("widget", string.Empty)) ? x.OriginalName : x.GetAttributeValue("widget", "")
                }
                );
            }

            return widgets;
        }

        /// <summary>
        /// Returns the inner markup of the first element with that id, or an empty string. Like the
        /// other reads apart from GetInnerText, it uses Document without calling Update, so right
        /// after an edit it shows the tree from before that edit.
        /// </summary>
        public string GetChildrenById(string Id)
        {
            if (string.IsNullOrEmpty(Id))
            {
                throw new ArgumentNullException(Id);
            }
            var Content = string.Empty;
            if (_htmlString.Contains(Id) == true)
            {
                // SelectSingleNode returns null when the substring check passed but no element has
                // that id, and Content then stays empty.
                Content = Document.DocumentNode.SelectSingleNode("//*[@id='" + Id + "']")?.InnerHtml ?? string.Empty;
            }
            return Content;
        }

        /// <summary>
        /// Inner markup of the first TagName element in document order, empty when the tag text is
        /// absent or no such element exists. For &lt;p&gt;a&lt;/p&gt;&lt;p&gt;b&lt;/p&gt; and "p"
        /// it returns a.
        /// </summary>
        public string GetChildrenByTagName(string TagName)
        {
            if (string.IsNullOrEmpty(TagName))
            {
                throw new ArgumentNullException(TagName);
            }
            var Content = string.Empty;
            if (_htmlString.Contains(TagName) == true)
            {
                Content = Document.DocumentNode.SelectSingleNode("//" + TagName)?.InnerHtml ?? string.Empty;
            }
            return Content;
        }

        /// <summary>
        /// Same lookup as GetChildrenById, but the result includes the element's own tag: for
        /// &lt;span id="s"&gt;x&lt;/span&gt; it returns that whole string instead of x.
        /// </summary>
        public string GetChildrenAndSelfById(string Id)
        {
            if (string.IsNullOrEmpty(Id))
            {
                throw new ArgumentNullException(Id);
            }
            var Content = string.Empty;
            if (_htmlString.Contains(Id) == true)
            {
                Content = Document.DocumentNode.SelectSingleNode("//*[@id='" + Id + "']")?.OuterHtml ?? string.Empty;
            }
            return Content;
        }

        /// <summary>
        /// Outer markup of the first element of TagName, or an empty string when the text or the
        /// tree has none.
        /// </summary>
        public string GetChildrenAndSelfByTagName(string TagName)
        {
            if (string.IsNullOrEmpty(TagName))
            {
                throw new ArgumentNullException(TagName);
            }
            var Content = string.Empty;
            if (_htmlString.Contains(TagName) == true)
            {
                Content = Document.DocumentNode.SelectSingleNode("//" + TagName)?.OuterHtml ?? string.Empty;
            }
            return Content;
        }

        /// <summary>
        /// With no parent tag, this lists the name of every element in the tree. With a parent tag,
        /// it lists the first match and its descendants. It returns null when parentTagName is
        /// given but not found in the text, and an empty list when no element has that tag.
        /// Repeated tags appear once per element.
        /// </summary>
        public IEnumerable<string> GetChildrenTagNameBySelf(string parentTagName = null)
        {
            HtmlNode[] htmlNodes = null;
            string[] returnData = null;

            if (parentTagName == null || _htmlString.Contains(parentTagName) == true)
            {
                if (parentTagName == null)
                {
                    // DescendantsAndSelf starts at the document node, and the Element filter drops
                    // it along with text and comment nodes, leaving elements only.
                    htmlNodes = Document.DocumentNode.DescendantsAndSelf().Where(x => x.NodeType == HtmlNodeType.Element).ToArray<HtmlNode>();
                }
                else
                {
                    htmlNodes = Document.DocumentNode.SelectSingleNode("//" + parentTagName)?.DescendantsAndSelf().Where(x => x.NodeType == HtmlNodeType.Element).ToArray<HtmlNode>() ?? Array.Empty<HtmlNode>();
                }

                // OriginalName keeps each tag as it was written in the source.
                returnData = Array.ConvertAll<HtmlNode, string>(htmlNodes, b => b.OriginalName);
            }
            return returnData;
        }

        /// <summary>
        /// Builds its result by the same steps as GetChildrenTagNameBySelf, so both return equal
        /// names for the same input, including null when parentTagName is given but absent from the
        /// text.
        /// </summary>
        public IEnumerable<string> GetChildrenTagName(string parentTagName = null)
        {
            HtmlNode[] htmlNodes = null;
            string[] returnData = null;
            if (parentTagName == null || _htmlString.Contains(parentTagName) == true)
            {
                if (parentTagName == null)
                {
                    htmlNodes = Document.DocumentNode.DescendantsAndSelf().Where(x => x.NodeType == HtmlNodeType.Element).ToArray<HtmlNode>();
                }
                else
                {
                    htmlNodes = Document.DocumentNode.SelectSingleNode("//" + parentTagName)?.DescendantsAndSelf().Where(x => x.NodeType == HtmlNodeType.Element).ToArray<HtmlNode>() ?? Array.Empty<HtmlNode>();
                }

                returnData = Array.ConvertAll<HtmlNode, string>(htmlNodes, b => b.OriginalName);
            }
            return returnData;
        }

        /// <summary>
        /// Returns one src per img element in document order, using defaultValue for an img with no
        /// src. Text without the exact, case-sensitive substring "&lt;img" yields a list holding
        /// only defaultValue; text that has it but whose tree has no img yields an empty list.
        /// </summary>
        public IEnumerable<string> GetImageLinks(string defaultValue)
        {
            List<string> imageLinks = new List<string>();
            if (_htmlString.Contains("<img") == true)
            {
                // SelectNodes gives null rather than an empty collection when nothing matches,
                // hence the null-conditional and the check after it.
                HtmlNode[] htmlNodes = Document.DocumentNode.SelectNodes("//img")?.ToArray<HtmlNode>();
                if (htmlNodes != null)
                {
                    imageLinks = htmlNodes.Select(b => b.GetAttributeValue("src", defaultValue)).ToList();
                }
            }
            else
            {
                imageLinks.Add(defaultValue);
            }
            return imageLinks;
        }

        public IEnumerable<string> GetImageLinks(string htmlContent, string defaultValue)
        {
            // The query below runs on htmlContent, which also becomes the stored text. This
            // overload returns null rather than an empty list when no images are found.
            LoadContent(htmlContent);
            string[] imageLinks = null;
            // With a null htmlContent the stored text and current tree are used, as in the other
            // overload, but without the defaultValue-only fallback.
            if (_htmlString.Contains("<img") == true)
            {
                HtmlNode[] htmlNodes = Document.DocumentNode.SelectNodes("//img")?.ToArray<HtmlNode>();
                if (htmlNodes != null)
                {
                    imageLinks = Array.ConvertAll<HtmlNode, string>(htmlNodes, b => b.GetAttributeValue("src", defaultValue));
                }
            }
            return imageLinks;
        }

        /// <summary>
        /// Sets or overwrites one attribute on the first element with that id through a clone and a
        /// text Replace; name "class" with value "on" turns &lt;div id="a"&gt; into &lt;div id="a"
        /// class="on"&gt;. Here the substring test runs before Update, so when id is absent from
        /// the text no reparse happens.
        /// </summary>
        public void SetAttribute(string id, string name, string value)
        {
            if ((string.IsNullOrEmpty(id)) && (string.IsNullOrEmpty(name)))
            {
                throw new ArgumentNullException("Id , Name and Value");
            }
            if (_htmlString.Contains(id) == true)
            {
                Update(_htmlString);
                var reachedNode = Document.DocumentNode.SelectSingleNode("//*[@id='" + id + "']");
                if (reachedNode != null)
                {
                    var clonedNode = reachedNode.Clone();
                    clonedNode.SetAttributeValue(name, value);
                    _htmlString = _htmlString.Replace(reachedNode.OuterHtml, clonedNode.OuterHtml);
                }
            }
        }

        /// <summary>
        /// Same clone-and-replace steps as SetAttribute, with the element picked by an attribute
        /// test on attributeName instead of by id.
        /// </summary>
        public void SetUnknownAttribute(string attributeName, string name, string value)
        {
            if ((string.IsNullOrEmpty(attributeName)) && (string.IsNullOrEmpty(name)))
            {
                throw new ArgumentNullException("Attribute Name , Name and Value");
            }
            if (_htmlString.Contains(attributeName) == true)
            {
                Update(_htmlString);
                var reachedNode = Document.DocumentNode.SelectSingleNode("//*[@" + attributeName + "='" + 1 + "']");
                if (reachedNode != null)
                {
                    var clonedNode = reachedNode.Clone();
                    clonedNode.SetAttributeValue(name, value);
                    _htmlString = _htmlString.Replace(reachedNode.OuterHtml, clonedNode.OuterHtml);
                }
            }
        }

        /// <summary>
        /// Picks the first TagName element whose findName attribute equals findValue and sets name
        /// to value on it; for "meta", "name", "description" it edits the first description meta
        /// tag. There is no argument guard here, so a null TagName throws from Contains.
        /// </summary>
        public void SetAttribute(string TagName, string findName, string findValue, string name, string value)
        {
            if (_htmlString.Contains(TagName) == true)
            {
                Update(_htmlString);
                var reachedNode = Document.DocumentNode.SelectSingleNode("//" + TagName + "[@" + findName + "='" + findValue + "']");
                if (reachedNode != null)
                {
                    var clonedNode = reachedNode.Clone();
                    clonedNode.SetAttributeValue(name, value);
                    _htmlString = _htmlString.Replace(reachedNode.OuterHtml, clonedNode.OuterHtml);
                }
            }
        }

        /// <summary>
        /// TagNameOrId is tried as a tag first and as an id second: for "header", the first
        /// &lt;header&gt; element wins over an element with id="header", and the id lookup runs
        /// only when no such tag exists.
        /// </summary>
        public string GetAttributeValue(string TagNameOrId, string Name, string htmlContent = null)
        {
            if ((string.IsNullOrEmpty(TagNameOrId)) && (string.IsNullOrEmpty(Name)))
            {
                throw new ArgumentNullException("TagName or Id And Name");
            }
            // A non-null htmlContent replaces the stored text and the tree the lookups below use.
            LoadContent(htmlContent);
            string value = string.Empty;
            if (_htmlString.Contains(TagNameOrId) == true)
            {
                var reachedNode = Document.DocumentNode.SelectSingleNode("//" + TagNameOrId);
                if (reachedNode == null)
                {
                    reachedNode = Document.DocumentNode.SelectSingleNode("//*[@id='" + TagNameOrId + "']");
                }
                // A missing attribute, or no node from either lookup, gives an empty string.
                value = reachedNode?.GetAttributeValue(Name, string.Empty) ?? string.Empty;
            }
            return value;
        }

        /// <summary>
        /// Reads Name from the element matched by an attribute test on attributeName, after loading
        /// htmlContent when it is given; any miss gives an empty string.
        /// </summary>
        public string GetUnknownAttributeValue(string attributeName, string Name, string htmlContent = null)
        {
            if ((string.IsNullOrEmpty(attributeName)) && (string.IsNullOrEmpty(Name)))
            {
                throw new ArgumentNullException("TagName or Id And Name");
            }
            LoadContent(htmlContent);
            string value = string.Empty;
            if (_htmlString.Contains(attributeName) == true)
            {
                var reachedNode = Document.DocumentNode.SelectSingleNode("//*[@" + attributeName + "='" + 1 + "']");
                value = reachedNode?.GetAttributeValue(Name, string.Empty) ?? string.Empty;
            }
            return value;
        }

        /// <summary>
        /// Prefers the first TagNameOrId element whose name attribute equals NameValue and falls
        /// back to the first element of that tag; TagNameOrId is only used as a tag here, never as
        /// an id.
        /// </summary>
        public string GetAttributeValue(string TagNameOrId, string Name, string NameValue, string htmlContent = null)
        {
            if ((string.IsNullOrEmpty(TagNameOrId)) && (string.IsNullOrEmpty(Name)))
            {
                throw new ArgumentNullException("TagName or Id And Name");
            }
            LoadContent(htmlContent);
            string value = string.Empty;
            if (_htmlString.Contains(TagNameOrId) == true)
            {
                var reachedNode = Document.DocumentNode.SelectSingleNode("// " + TagNameOrId + "[@name='" + NameValue + "']");
                if (reachedNode == null)
                {
                    reachedNode = Document.DocumentNode.SelectSingleNode("// " + TagNameOrId);
                }
                value = reachedNode?.GetAttributeValue(Name, string.Empty) ?? string.Empty;
            }
            return value;
        }

        /// <summary>
        /// Returns the outer markup of the first tagName element whose widget attribute equals
        /// widgetName, followed by the line break AppendLine adds, or an empty string when nothing
        /// matches.
        /// </summary>
        public string GetWidgetChildren(string tagName, string widgetName)
        {
            if (string.IsNullOrEmpty(tagName))
            {
                throw new ArgumentNullException(nameof(tagName));
            }
            var Content = new StringBuilder();
            if (_htmlString.Contains(tagName) == true)
            {
                var reachedNode = Document.DocumentNode.SelectSingleNode("// " + tagName + "[@widget='" + widgetName + "']");
                if (reachedNode != null)
                {
                    Content.AppendLine(reachedNode.OuterHtml);
                }
            }
            return Content.ToString();
        }

        /// <summary>
        /// Turns the first TagName element and all its element descendants into Widgets, the
        /// element itself first; an absent tag or no match gives an empty list. A null TagName
        /// throws from Contains, and the result is evaluated lazily when enumerated.
        /// </summary>
        public IEnumerable<Widget> GetWidgetChildrenTagName(string TagName)
        {
            IEnumerable<Widget> widgets = new List<Widget>();
            if (_htmlString.Contains(TagName) == true)
            {
                IEnumerable<HtmlNode> htmlNodes = Document.DocumentNode.SelectSingleNode("//" + TagName)?.DescendantsAndSelf();
                if (htmlNodes != null)
                {
                    htmlNodes = htmlNodes.Where(x => x.NodeType == HtmlNodeType.Element);
                    widgets = GetWidgetChildren(htmlNodes);
                }
            }
            return widgets;
        }

        /// <summary>
        /// Inner-joins the caller's widgets with those under the first &lt;widget&gt; element on
        /// Name, which holds a tag name, and returns the document's Widget for each pair. A caller
        /// entry matching no element is dropped, and matches multiply: two caller entries named div
        /// against three div elements give six results.
        /// </summary>
        public IEnumerable<Widget> GetChildrenByWidgetName(IEnumerable<Widget> widgets)
        {
            if (widgets == null)
            {
                throw new ArgumentNullException("Widget Names");
            }
            IEnumerable<Widget> filterData = GetWidgetChildrenTagName("widget");
            IEnumerable<Widget> results = new List<Widget>();
            if (filterData != null)
            {
                results = widgets.Join(filterData, x => x.Name, y => y.Name, (x, y) => y);
            }
            return results;
        }

        /// <summary>
        /// Same join as GetChildrenByWidgetName, taken against the first element of the layout tag
        /// instead of &lt;widget&gt;.
        /// </summary>
        public IEnumerable<Widget> GetChildrenByLayoutName(IEnumerable<Widget> widgets, string layout)
        {
            if (widgets == null)
            {
                throw new ArgumentNullException("Widget Names");
            }
            IEnumerable<Widget> filterData = GetWidgetChildrenTagName(layout);
            IEnumerable<Widget> results = new List<Widget>();
            if (filterData != null)
            {
                results = widgets.Join(filterData, x => x.Name, y => y.Name, (x, y) => y);
            }
            return results;
        }

        /// <summary>
        /// A null htmlUrlType returns every src, href and controls value. Any other type filters by
        /// the element's tag or markup or by the value's file extension. Values come from HtmlContent
        /// when it is given, else from the current tree.
        /// </summary>
        public IEnumerable<string> GetAllUrls(HtmlUrlType? htmlUrlType = null, string HtmlContent = null)
        {
            LoadContent(HtmlContent);
            IList<string> linksList = new List<string>();
            // An element passes when its href or its src is non-empty and not "#". The inner loop
            // then takes non-empty src, href and controls values without the "#" test, so <img
            // src="a.png" href="#"> yields both a.png and #.
            var attributes = Document.DocumentNode.DescendantsAndSelf().Where(x => string.IsNullOrEmpty(x.GetAttributeValue("href", "")) == false && x.GetAttributeValue("href", "") != "#"
                             ||
                             string.IsNullOrEmpty(x.GetAttributeValue("src", "")) == false && x.GetAttributeValue("src", "") != "#");
            if (attributes != null)
            {
                foreach (var item in attributes)
                {
                    // Each qualifying attribute on an element goes through the switch, so one
                    // element can add several entries, and duplicates across elements are kept.
                    foreach (var att in item.Attributes.Where(x => (x.Name.Equals("src") || x.Name.Equals("href") || x.Name.Equals("controls")) && x.Value != ""))
                    {
                        switch (htmlUrlType)
                        {
                            case HtmlUrlType.Image:
                                if (item.Name == "img")
                                {
                                    linksList.Add(att.Value);
                                }
                                break;

                            case HtmlUrlType.Audio:
                                // FileInfo is used only to take the file name or extension from
                                // the value; FileModel.FileType decides the category from that
                                // name.
                                FileInfo audio = new FileInfo(att.Value);
                                if (FileModel.FileType(audio.Name) == "Audio")
                                {
                                    linksList.Add(att.Value);
                                }
                                break;

                            case HtmlUrlType.Video:
                                FileInfo video = new FileInfo(att.Value);
                                if (FileModel.FileType(video.Name) == "Video")
                                {
                                    linksList.Add(att.Value);
                                }
                                break;

                            case HtmlUrlType.Link:
                                FileInfo link = new FileInfo(att.Value);
                                // The test is on the element's whole markup, so any element with a
                                // src or href whose markup contains "<link" counts, except values
                                // with a .css extension.
                                if (item.OuterHtml.Contains("<link") && link.Extension.Equals(".css", StringComparison.OrdinalIgnoreCase) == false)
                                {
                                    linksList.Add(att.Value);
                                }
                                break;

                            case HtmlUrlType.Javascript:
                                // As with links, the check is a substring of the element's whole
                                // markup, including its descendants.
                                if (item.OuterHtml.Contains("<script"))
                                {
                                    linksList.Add(att.Value);
                                }
                                break;

                            case HtmlUrlType.Css:
                                FileInfo css = new FileInfo(att.Value);
                                // Extension keeps any query string, so style.css?v=2 has extension
                                // .css?v=2 and is left out.
                                if (css.Extension.Equals(".css", StringComparison.OrdinalIgnoreCase))
                                {
                                    linksList.Add(att.Value);
                                }
                                break;

                            case HtmlUrlType.Anchor:
                                if (item.Name == "a")
                                {
                                    linksList.Add(att.Value);
                                }
                                break;

                            // With no type given, every qualifying value is added without
                            // filtering.
                            case null:
                                linksList.Add(att.Value);
                                break;
                        }
                    }
                }
            }
            return linksList;
        }

        /// <summary>
        /// The returned text reflects HtmlContent when it is given. Without it, this reparses in
        /// updating mode, so earlier edits show; when not updating, it reads the original tree.
        /// </summary>
        public string GetInnerText(string HtmlContent = null)
        {
            LoadContent(HtmlContent);
            // After LoadContent the stored text equals HtmlContent, so in updating mode this parse
            // reads the same markup again; without HtmlContent, it is what brings earlier edits
            // into the tree.
            Update(_htmlString);
            // InnerText joins the text of all nodes and leaves markup out, so <p>a</p><p>b</p>
            // gives ab.
            return Document.DocumentNode.InnerText;
        }
    }
}
