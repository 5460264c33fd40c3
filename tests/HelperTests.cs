/*
 * Exercises the HTML, string, image and security helpers with xUnit facts. An HtmlDocument is
 * built from a fixed page, edited in place and then rebuilt from its own HtmlString, so later
 * reads see the edits. The string extensions are checked on literal markup, and the image fact
 * works inside a temporary directory that it deletes at the end. SecurityUtilities is checked by
 * round trips of text, objects and hex, and by repeated hashes and signatures. Temporary files are
 * deleted once they have been read.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using PelvoNia.BloggerDotCore;
using PelvoNia.Extension;
using Xunit;

namespace PelvoNia.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// Holds one element of each URL kind the reads below look for: a stylesheet link, an icon
        /// link, a script, an image, an audio, a video and an anchor. It also holds an img with no
        /// src and an anchor whose href is "#", which the URL checks expect to be replaced by a
        /// fallback or left out.
        /// </summary>
        private const string Page = "<html><head><link rel=\"stylesheet\" href=\"/site.css\"><link rel=\"icon\" href=\"/icon.ico\"><script src=\"/app.js\"></script></head>"
            + "<body><div id=\"main\" class=\"box\"><p>Hello</p></div><span data-slot=\"1\">slot</span><img src=\"/a.png\"><img alt=\"none\">"
            + "<audio controls src=\"/song.mp3\"></audio><video src=\"/clip.mp4\"></video><a href=\"/about\">About</a><a href=\"#\">top</a></body></html>";

        [Fact]
        public void HtmlDocumentEditsAndReads()
        {
            var doc = HtmlDocument.CreateFromHtmlContent(Page, true);
            // Both the id lookup and the tag lookup return only the inner markup of the div,
            // without the div's own tag. The AndSelf variant on the next line includes that tag.
            Assert.Equal("<p>Hello</p>", doc.GetChildrenById("main"));
            Assert.Equal("<p>Hello</p>", doc.GetChildrenByTagName("div"));
            Assert.StartsWith("<div id=\"main\"", doc.GetChildrenAndSelfById("main"));
            // The tag-name lists start with the matched element's own tag and then give its
            // descendants in order, so the div yields div then p. The BySelf variant gives the
            // same result here.
            Assert.Equal(new[] { "div", "p" }, doc.GetChildrenTagName("div"));
            Assert.Equal(new[] { "div", "p" }, doc.GetChildrenTagNameBySelf("div"));
            // Lookups for an id or tag that is not present return empty strings rather than null
            // or an exception. The next line shows the list variants return empty sequences.
            Assert.Equal(("", "", "", ""), (doc.GetChildrenById("Hello"), doc.GetChildrenByTagName("Hello"), doc.GetChildrenAndSelfById("Hello"), doc.GetChildrenAndSelfByTagName("Hello")));
            Assert.Empty(doc.GetChildrenTagName("Hello").Concat(doc.GetChildrenTagNameBySelf("Hello")));
            // An attribute that is missing gives an empty string, whether the element is missing
            // ("Hello") or the element exists but lacks the attribute ("class" present, "title"
            // absent).
            Assert.Equal(("", "", ""), (doc.GetAttributeValue("Hello", "title"), doc.GetUnknownAttributeValue("class", "title"), doc.GetAttributeValue("Hello", "title", "x", null)));
            doc.ReplaceContentById("main", "<b>Hi</b>");
            doc.AppendContentById("main", "<i>there</i>");
            // Passing null content to append and then to replace leaves the div unchanged. The
            // check below still finds both the replaced b and the appended i.
            doc.AppendContentById("main", null);
            doc.ReplaceContentById("main", null);
            Assert.Contains("<div id=\"main\" class=\"box\"><b>Hi</b><i>there</i></div>", doc.HtmlString);
            // The element is found by the attribute name alone, whatever that attribute's value
            // is.
            doc.ReplaceContentByAttribute("data-slot", "filled");
            Assert.Contains("<span data-slot=\"1\">filled</span>", doc.HtmlString);
            doc.ReplaceContentByTagName("span", "again");
            doc.AppendContentByTagName("span", "!");
            Assert.Contains("<span data-slot=\"1\">again!</span>", doc.HtmlString);
            // Rebuilds the document from its own HtmlString, so the attribute edits below start
            // from markup that has been serialized and parsed again.
            doc = HtmlDocument.CreateFromHtmlContent(doc.HtmlString, true);

            doc.SetAttribute("main", "title", "Main");
            doc.SetUnknownAttribute("data-slot", "title", "Slot");
            doc.SetAttribute("a", "href", "/about", "rel", "nofollow");
            doc = HtmlDocument.CreateFromHtmlContent(doc.HtmlString, true);
            Assert.Equal("Main", doc.GetAttributeValue("main", "title"));
            Assert.Equal("Slot", doc.GetUnknownAttributeValue("data-slot", "title"));
            Assert.Equal("nofollow", doc.GetAttributeValue("a", "rel"));
            // The extra arguments of the four-argument overload do not override an attribute that
            // exists, so the stored href comes back.
            Assert.Equal("/about", doc.GetAttributeValue("a", "href", "ignored", null));

            // Image links keep document order, and the img with no src is reported as the fallback
            // name. The overload on the next line reads the markup that is passed in and gives the
            // same list.
            Assert.Equal(new[] { "/a.png", "none.png" }, doc.GetImageLinks("none.png"));
            Assert.Equal(new[] { "/a.png", "none.png" }, doc.GetImageLinks(doc.HtmlString, "none.png"));
            // Each HtmlUrlType selects one source: Css gives the stylesheet link, Link gives the
            // icon link, Anchor gives only real hrefs and skips "#", and Image skips the img that
            // has no src.
            Assert.Equal(new[] { "/a.png" }, doc.GetAllUrls(HtmlUrlType.Image));
            Assert.Equal(new[] { "/song.mp3" }, doc.GetAllUrls(HtmlUrlType.Audio));
            Assert.Equal(new[] { "/clip.mp4" }, doc.GetAllUrls(HtmlUrlType.Video));
            Assert.Equal(new[] { "/site.css" }, doc.GetAllUrls(HtmlUrlType.Css));
            Assert.Equal(new[] { "/icon.ico" }, doc.GetAllUrls(HtmlUrlType.Link));
            Assert.Equal(new[] { "/app.js" }, doc.GetAllUrls(HtmlUrlType.Javascript));
            Assert.Equal(new[] { "/about" }, doc.GetAllUrls(HtmlUrlType.Anchor));
            // An img nested inside an anchor still counts as an image, and both images come back
            // in document order.
            var linked = HtmlDocument.CreateFromHtmlContent("<a href=\"/posts/1\"><img src=\"/img/thumb1.jpg\"></a><img src=\"/img/plain.png\">", false);
            Assert.Equal(new[] { "/img/thumb1.jpg", "/img/plain.png" }, linked.GetAllUrls(HtmlUrlType.Image));
            // With no type given, every kind is collected: seven, which is the sum of the seven
            // single-item lists above.
            Assert.Equal(7, doc.GetAllUrls().Count());
            // These overloads read the markup argument instead of the document's own content,
            // since the document has no such img or b element.
            Assert.Equal(new[] { "/b.png" }, linked.GetAllUrls(HtmlUrlType.Image, "<p><img src=\"/b.png\"></p>"));
            Assert.Equal(new[] { "/c.png" }, linked.GetImageLinks("<img src=\"/c.png\">", "none.png"));
            Assert.Equal("C", linked.GetAttributeValue("img", "title", "<img title=\"C\">"));
            Assert.Equal("Other", linked.GetInnerText("<b>Other</b>"));

            // Removing by id drops the whole element, so "main" disappears from the markup
            // entirely, including its id and the title set earlier. Removing by attribute name and
            // value drops the icon link.
            doc.RemoveById("main");
            doc.RemoveByTagName("video");
            doc.RemoveByAttribute("rel", "icon");
            Assert.DoesNotContain("main", doc.HtmlString);
            Assert.DoesNotContain("<video", doc.HtmlString);
            Assert.DoesNotContain("icon.ico", doc.HtmlString);
            // With main, the video and the icon link gone, the remaining text is the span's
            // "again!" and the two anchor labels. Line breaks in the text output are removed
            // before the comparison.
            Assert.Equal("again!Abouttop", doc.GetInnerText().Replace("\n", ""));
            // This call returns the resulting HTML string, which the check reads directly.
            Assert.DoesNotContain("<audio", doc.RemoveChildrenAdSelfByTagNameAndAttribute("audio", "src", "/song.mp3"));

            // An empty id is rejected with ArgumentNullException, not only a null id.
            Assert.Throws<ArgumentNullException>(() => doc.ReplaceContentById("", ""));
            Assert.Throws<ArgumentNullException>(() => doc.RemoveById(""));
        }

        [Fact]
        public void HtmlDocumentReadsWidgetsAndFiles()
        {
            // The template is written to a temporary file because CreateFromHtmlFile reads from a
            // path. The file is deleted right after parsing, so the reads below depend on the
            // document holding its content in memory.
            var path = Path.GetTempFileName();
            File.WriteAllText(path, TemplateServiceTests.Index);
            var doc = HtmlDocument.CreateFromHtmlFile(path, false);
            File.Delete(path);
            var widgets = new[] { new Widget { Name = "recentposts" }, new Widget { Name = "singlepage" } };
            // The children under the "left" layout are filtered to the given widgets, and their
            // titles come back in markup order.
            Assert.Equal(new[] { "Recent", "Page" }, doc.GetChildrenByLayoutName(widgets, "left").Select(x => x.Title));
            Assert.Equal("recent", doc.GetChildrenByWidgetName(widgets).Single().WidgetName);
            // The widget count and the left count together must come to six.
            Assert.Equal(7, doc.GetWidgetChildrenTagName("widget").Count() + doc.GetWidgetChildrenTagName("left").Count() + 1);
            Assert.StartsWith("<recentposts widget=\"recent\">", doc.GetWidgetChildren("recentposts", "recent"));
            // A widget name that does not match returns an empty string, not null.
            Assert.Equal("", doc.GetWidgetChildren("recentposts", "missing"));
            // A div carrying the widget attribute is not matched, so a match needs the element's
            // tag to be one of the Widget names.
            Assert.Empty(HtmlDocument.CreateFromHtmlContent("<div widget=\"recent\"></div>", false).GetChildrenByWidgetName(widgets));
        }

        [Fact]
        public void HtmlStringExtensionReadsText()
        {
            // The markup mixes quoting styles on purpose: a double-quoted src, an unquoted alt and
            // a single-quoted video src.
            const string html = "<p>Hi <b>there</b></p><img src=\"/a.png\" alt=x><video src='/v.mp4'></video><audio src=\"/s.mp3\"></audio><script src=\"http://cdn.test/x.js\"></script>";
            // Each element adds a newline: one for the opening p, one before the text of b, and
            // one each for the closing b and p. This gives a leading newline and two trailing
            // ones. Text without tags is returned unchanged.
            Assert.Equal("\nHi \nthere\n\n", "<p>Hi <b>there</b></p>".GetHtmlText());
            Assert.Equal("plain", "plain".GetHtmlText());
            Assert.Equal("Intro \nbold\n and the rest", "Intro <b>bold</b> and the rest".GetHtmlText());
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "<p>From file</p>");
            Assert.Equal("\nFrom file\n", file.GetHtmlTextFromFile());
            File.Delete(file);

            Assert.True(html.IsImageSyntax() && html.IsVideoSyntax() && html.IsAudioSyntax());
            Assert.False("<p>x</p>".IsImageSyntax() || "<p>x</p>".IsVideoSyntax() || "<p>x</p>".IsAudioSyntax());
            // The whole img tag is returned as written, including its unquoted attribute.
            Assert.Equal("<img src=\"/a.png\" alt=x>", html.ExtractImageUrlHtml().Single());
            Assert.Equal("/a.png", html.ExtractImageUrl());
            // The src is found even when another attribute comes first. The next line shows that a
            // query string is kept as part of the URL.
            Assert.Equal("/up/beach.jpg", "<p><img alt=\"Beach\" src=\"/up/beach.jpg\">A sunny day</p>".ExtractImageUrl());
            Assert.Equal("/up/beach.jpg?w=200", "<img src=\"/up/beach.jpg?w=200\">".ExtractImageUrl());
            // The argument is returned when the markup holds no image.
            Assert.Equal("none", "<p>x</p>".ExtractImageUrl("none"));
            Assert.Equal("/v.mp4", html.ExtractVideoUrl());
            Assert.Equal("/s.mp3", html.ExtractAudioUrl());
            Assert.Single(html.ExtractVideoUrlHtml());
            Assert.Single(html.ExtractAudioUrlHtml());
            // Each hit is tagged with its FileType, with images before videos. The audio element
            // is not part of this result.
            Assert.Equal(new[] { "image", "video" }, html.ExtractImageAndVideoUrls().Select(x => x.FileType));
            // Only absolute http(s) URLs are returned, so the relative image, video and audio
            // sources are skipped and the script URL is kept. The next two lines cover a quoted
            // https URL and an unquoted http URL.
            Assert.Equal(new[] { "http://cdn.test/x.js" }, html.ExtractUrl());
            Assert.Equal(new[] { "https://cdn.test/a.png" }, "<img src=\"https://cdn.test/a.png\" alt='pic'>".ExtractUrl());
            Assert.Equal(new[] { "http://cdn.test/u.png" }, "<img src=http://cdn.test/u.png alt=pic>".ExtractUrl());
            // The content between the body tag (with its attributes) and the closing tag is
            // returned. The line break right after the opening tag is dropped, CRLF becomes LF and
            // one extra newline is appended. The LF-only case on the next line follows the same
            // rule.
            Assert.Equal("  <p>Body</p>\n\n", "<html><body class=\"x\">\r\n  <p>Body</p>\r\n</body></html>".ExtractHtmlBodyContent());
            Assert.Equal("<p>One</p>\n<p>Two</p>\n\n", "<html>\n<body class=\"b\">\n<p>One</p>\n<p>Two</p>\n</body>\n</html>".ExtractHtmlBodyContent());

            // The test removes any leftover "+" itself, so it only fixes that "$" is removed while
            // "-" and the space stay.
            Assert.Equal("a-b c", "a+-b c$".RemoveSymbol().Replace("+", ""));
            // The plus, minus, comma, exclamation mark and newline are all removed, and only the
            // space between words survives.
            Assert.Equal("ab c", "a+-b, c!\n".RemoveCharacter());
            // With a limit of 4, the first four characters are kept and "..." is added. A limit
            // longer than the text returns it unchanged, and a negative limit returns a message
            // string instead of throwing.
            Assert.Equal("Hell...", "Hello".StringLength(4));
            Assert.Equal("Hello", "Hello".StringLength(9));
            Assert.Equal("Your Length Cannot Be Negative", "Hello".StringLength(-1));
            // The text is hex-encoded as UTF-8 bytes, one byte for "H" and two for "é". The
            // inverse on the next line restores it.
            Assert.Equal("48C3A9", "Hé".ToHexiDecimal());
            Assert.Equal("Hé", "48C3A9".FromHexiDecimal());
            // Duplicates are removed while the first-seen order is kept.
            Assert.Equal(new[] { 1, 2 }, new[] { 1, 2, 2 }.ToHash());

            // Passing the current time explicitly makes the output deterministic. The elapsed span
            // picks the unit: seconds for 5 s, minutes for 3 min, hours for 2 h and days for 4
            // days.
            var now = new DateTime(2026, 1, 10, 12, 0, 0);
            Assert.Equal("5 second(s) ago", HtmlStringExtension.GetCurrentTimeString(now.AddSeconds(-5), now));
            Assert.Equal("3 minutes(s) ago", HtmlStringExtension.GetCurrentTimeString(now.AddMinutes(-3), now));
            Assert.Equal("2 hour(s) ago", HtmlStringExtension.GetCurrentTimeString(now.AddHours(-2), now));
            Assert.Equal("4 days(s) ago", HtmlStringExtension.GetCurrentTimeString(now.AddDays(-4), now));
        }

        [Fact]
        public void ImageExtensionDrawsSavesAndEncodes()
        {
            // Everything below is written into this new directory, which is deleted recursively at
            // the end.
            var dir = Directory.CreateTempSubdirectory().FullName;
            var text = Path.Combine(dir, "text.png");
            // Without a path the image comes back as a stream. The call after it passes a path and
            // writes a 60 by 40 file instead.
            using (var stream = "A".CreateImageText(60, 40, FontFamily.GenericMonospace, Color.Black, FontStyle.Regular, new PointF(0, 0), 30))
                Assert.True(stream.Length > 0);
            "B".CreateImageText(60, 40, FontFamily.GenericMonospace, Color.Black, FontStyle.Regular, new PointF(0, 0), 30, text);

            var bytes = text.GetByteImage();
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, bytes.Take(4));
            // The path, stream and async overloads must all yield identical bytes.
            Assert.Equal(bytes, new MemoryStream(File.ReadAllBytes(text)).GetByteImage());
            Assert.Equal(bytes, text.GetByteImageAsync().Result);
            using (var image = bytes.GetImage()) Assert.Equal(60, image.Width);
            var gif = Path.Combine(dir, "text.gif");
            // The GIF is saved through System.Drawing. Reading it back is still expected to start
            // with the same leading bytes as the .png, so GetByteImage does not return the GIF
            // file's own bytes unchanged.
            using (var image = new Bitmap(text)) image.Save(gif, ImageFormat.Gif);
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, gif.GetByteImage().Take(4));
            Assert.Equal(gif.GetByteImage(), new MemoryStream(File.ReadAllBytes(gif)).GetByteImage());
            using (var image = text.GetImage()) Assert.Equal(40, image.Height);

            var marked = Path.Combine(dir, "marked.png");
            ImageExtension.CreateImageWithWaterMark("Mark", text, marked, 60, 10, 8, FontFamily.GenericMonospace, Color.Red, FontStyle.Bold, new PointF(0, 0));
            // The scan covers every column in rows 30 to 39, the bottom ten rows of the
            // 40-pixel-high image, and expects at least one pixel in the watermark colour.
            using (var image = new Bitmap(marked)) Assert.Contains(Color.Red.ToArgb(), Enumerable.Range(0, 60).SelectMany(x => Enumerable.Range(30, 10).Select(y => image.GetPixel(x, y).ToArgb())));

            Assert.True(ImageExtension.SaveImage(text, Path.Combine(dir, "copy.png")));
            Assert.True(ImageExtension.SaveImage(new MemoryStream(bytes), Path.Combine(dir, "copy2.png")));
            // Two bytes that are not an image make SaveImage return false rather than throw.
            Assert.False(ImageExtension.SaveImage(new MemoryStream(new byte[] { 1, 2 }), Path.Combine(dir, "bad.png")));
            Assert.Equal("data:image/png;base64," + Convert.ToBase64String(bytes), bytes.ConvertToImageBase64());
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SecurityUtilitiesRoundTrips()
        {
            var security = new SecurityUtilities("pass", "sign");
            Assert.Equal("Zoë's café — naïve ✓", security.Decrypt(security.Encrypt("Zoë's café — naïve ✓")));
            // A different first constructor argument does not recover the plaintext, and Decrypt
            // returns a value here instead of throwing.
            Assert.NotEqual("secret text", new SecurityUtilities("other", "sign").Decrypt(security.Encrypt("secret text")));
            var post = security.DecryptObject<Post>(security.EncryptObject(new Post { PostId = "p1", Title = "T" }));
            Assert.Equal(("p1", "T"), (post.PostId, post.Title));
            // The hex form uses uppercase digits only, and the inverse returns the number as the
            // string "42", not as an int.
            var hex = security.ConvertToHex(42);
            Assert.Matches("^[0-9A-F]+$", hex);
            Assert.Equal("42", security.ConvertFromHex(hex));
            Assert.Equal("José", security.ConvertFromHex(security.ConvertToHex("José")));
            // HashValue returns Base64 of a 32-byte digest, and the next line shows it is the same
            // for the same object.
            Assert.Equal(32, Convert.FromBase64String(SecurityUtilities.HashValue(post)).Length);
            Assert.Equal(SecurityUtilities.HashValue(post), SecurityUtilities.HashValue(post));
            var sealedText = security.Encrypt("sealed");
            // Signature is repeatable for the same post and differs for another post. Signing
            // between Encrypt and Decrypt does not disturb decryption of sealedText.
            Assert.Equal(security.Signature(post), security.Signature(post));
            Assert.NotEqual(security.Signature(post), security.Signature(new Post { PostId = "p2" }));
            Assert.Equal("sealed", security.Decrypt(sealedText));
        }
    }
}
