/*
 * Extension methods that scan HTML as plain text, with no parser: they strip tags by counting
 * angle-bracket depth, split markup on '<' to find img, video and audio tags, and read src values
 * from the first such tag. Each media type follows one chain: an Is*Syntax check gates
 * Extract*UrlHtml, the private *UrlNotNull helper takes the first tag from that list and passes
 * its "src=" token to SrcValue, and the public Extract*Url adds a fallback value when nothing is
 * found. Most methods have an Async twin that runs the same synchronous work. The rest cleans
 * text, truncates it, converts to and from hex, and labels elapsed time.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;

namespace PelvoNia.Extension
{
    public static class HtmlStringExtension
    {
        /// <summary>
        /// Each element goes on its own line through AppendLine, so a non-empty result ends with a
        /// newline and an empty sequence gives "". A null element of a reference type throws. A
        /// plain call such as list.ToString() binds to object.ToString rather than to this
        /// extension.
        /// </summary>
        public static string ToString<T>(this IEnumerable<T> Values)
        {
            var sb = new StringBuilder();
            foreach (var value in Values)
            {
                sb.AppendLine(value.ToString());
            }
            return sb.ToString();
        }
        public static HashSet<T> ToHash<T>(this IEnumerable<T> Values)
        {
            // Duplicates are dropped because HashSet.Add ignores a value already present under the
            // default equality comparer.
            var Hash = new HashSet<T>();
            foreach (var Value in Values)
            {
                Hash.Add(Value);
            }
            return Hash;
        }
        /// <summary>
        /// Keeps only text outside angle brackets by counting nesting depth. A segment is flushed
        /// when a '&lt;' arrives at depth 0, and the text after the last tag is added at the end.
        /// A stray '&gt;' drives the depth negative, and text stays hidden until the count
        /// returns to 0.
        /// </summary>
        public static string GetHtmlText(this string Text)
        {
            StringBuilder builder = new StringBuilder();
            StringBuilder results = new StringBuilder();
            // A null or empty Text gives "".
            if (!string.IsNullOrEmpty(Text))
            {
                // The depth scan runs only when both '<' and '>' occur somewhere. Otherwise the
                // text is returned unchanged.
                int open = 0, starter = Text.IndexOf("<"), end = Text.IndexOf(">");
                if (starter != -1 && end != -1)
                {
                    for (int i = 0; i < Text.Length; i++)
                    {
                        char c = Text[i];
                        if (c == '<')
                        {
                            if (open == 0)
                            {
                                // Every flush adds "\n", so a text that starts with a tag begins
                                // with a newline. Example: "a<b>c" flushes "a\n" at '<', skips 'b'
                                // at depth 1, returns to depth 0 at '>', collects 'c', and ends as
                                // "a\nc".
                                results.Append(builder.ToString() + "\n");
                                builder.Length = 0;
                            }
                            open++;
                        }
                        else if (c == '>')
                        {
                            open--;
                        }
                        else
                        {
                            if (open == 0)
                            {
                                builder.Append(c);
                            }
                        }
                    }
                    // This adds the text after the last tag, which no '<' flushes.
                    results.Append(builder.ToString());
                }
                else
                {
                    results.Append(Text);
                }
            }
            return results.ToString();
        }
        public async static Task<string> GetHtmlTextAsync(this string Text)
        {
            // The same scan runs in a task started by Task.Factory.StartNew, and the method awaits
            // its string.
            return await Task.Factory.StartNew(() => GetHtmlText(Text));
        }
        /// <summary>
        /// Extract all text from Html document only
        /// </summary>
        /// <param name="FilePath"></param>
        /// <returns></returns>
        public static string GetHtmlTextFromFile(this string FilePath)
        {
            StringBuilder builder = new StringBuilder();
            StringBuilder results = new StringBuilder();
            // StreamReader reads the whole file as UTF-8 unless a byte order mark selects another
            // encoding. The scan below matches GetHtmlText step for step.
            StreamReader reader = new StreamReader(FilePath);
            string Text = reader.ReadToEnd();
            if (!string.IsNullOrEmpty(Text))
            {

                int open = 0, starter = Text.IndexOf("<"), end = Text.IndexOf(">");
                if (starter != -1 && end != -1)
                {
                    for (int i = 0; i < Text.Length; i++)
                    {
                        char c = Text[i];
                        if (c == '<')
                        {
                            if (open == 0)
                            {
                                // A flush happens only at depth 0, so nested or repeated tags add
                                // one newline per run of tags, not one per tag.
                                results.Append(builder.ToString() + "\n");
                                builder.Length = 0;
                            }
                            open++;
                        }
                        else if (c == '>')
                        {
                            open--;
                        }
                        else
                        {
                            if (open == 0)
                            {
                                builder.Append(c);
                            }
                        }
                    }
                    results.Append(builder.ToString());
                }
                else
                {
                    results.Append(Text);
                }
            }
            return results.ToString();
        }
        public async static Task<string> GetHtmlTextFromFileAsync(this string FilePath)
        {
            return await Task.Factory.StartNew(() => GetHtmlTextFromFile(FilePath));
        }
        public static bool IsImageSyntax(this string Content)
        {
            bool IsImage = false;
            if (!string.IsNullOrEmpty(Content))
            {
                // Splitting on '<' makes each piece after the first begin with a tag name. The
                // check is a case-insensitive prefix match, so the first piece also counts if the
                // text itself starts with "img".
                var results = Content.Split('<');
                foreach (var item in results)
                {
                    if (item.ToLower().StartsWith("img"))
                    {
                        IsImage = true;
                    }
                }
            }
            return IsImage;
        }
        /// <summary>
        /// Checking if the input is img
        /// </summary>
        /// <param name="Content"></param>
        /// <returns></returns>
        public async static Task<bool> IsImageSyntaxAsync(this string Content)
        {
            return await Task.Factory.StartNew(() => IsImageSyntax(Content));
        }
        public static List<string> ExtractImageUrlHtml(this string Content)
        {
            List<string> ImageHtml = new List<string>();
            if (!string.IsNullOrEmpty(Content))
            {
                // Without an img match the list stays empty.
                if (Content.IsImageSyntax())
                {
                    // With no '<', the match above can only come from the text itself starting
                    // with "img". The list then holds a fixed message string instead of a tag.
                    if (Content.Contains("<"))
                    {
                        string[] Reader = Content.Split('<');
                        foreach (var item in Reader)
                        {
                            if (item.ToLower().StartsWith("img"))
                            {
                                // The '<' removed by Split is put back. Each entry runs up to the
                                // next '<', so it includes text after the tag's '>'. Example:
                                // "<p><img src='a.png'>hi</p>" yields "<img src='a.png'>hi".
                                ImageHtml.Add("<" + item);
                            }
                        }
                    }
                    else
                    {
                        ImageHtml.Add("It Only Extract Image Tag From Html Document");
                    }
                }
            }
            return ImageHtml;
        }
        public async static Task<List<string>> ExtractImageUrlHtmlAsync(this string Content)
        {
            // Runs ExtractImageUrlHtml in a StartNew task and awaits the list.
            return await Task.Factory.StartNew(() => ExtractImageUrlHtml(Content));
        }
        /// <summary>
        /// Extract Url From Document if Document Contain Url In IT
        /// If Not Check A Document 
        /// </summary>
        /// <param name="Content"></param>
        /// <returns></returns>
        static string ImageUrlNotNull(this string Content)
        {
            var Url = new StringBuilder();
            if (!string.IsNullOrEmpty(Content))
            {
                if (Content.IsImageSyntax())
                {
                    var Urls = Content.ExtractImageUrlHtml();
                    // Only the first img entry is read, and it is split on single spaces. The
                    // attribute is found only when written as "src=" at the start of a token. If
                    // several tokens start that way, their values are concatenated. The
                    // message-string entry has no such token, so it yields "".
                    var SplitUrl = Urls.FirstOrDefault().Split(' ');
                    foreach (var item in SplitUrl)
                    {
                        if (item.ToLower().StartsWith("src="))
                        {
                            // Single quotes are removed afterwards, including any inside the
                            // address itself.
                            Url.Append(SrcValue(item));
                        }
                    }
                }
            }
            Url.Replace("'", "");
            return Url.ToString();
        }
        /// <summary>
        /// The value of a "src=" token: the text between its quotes, or, unquoted, up to the tag's end.
        /// </summary>
        static string SrcValue(string Token)
        {
            // The four characters of "src=" are skipped.
            var Value = Token.Substring(4);
            if (Value.StartsWith("\"") || Value.StartsWith("'"))
            {
                // Quoted case: the value runs to the next copy of the opening quote. Example: the
                // token src="a.png"> gives "a.png"> after the skip, then "a.png".
                return Value.Substring(1).Split(Value[0])[0];
            }
            // Unquoted case: the value is cut at '>' and a trailing '/' is trimmed. Example:
            // src=a.png/> gives "a.png".
            return Value.Split('>')[0].TrimEnd('/');
        }
        public static string ExtractImageUrl(this string Content, string ReturnImageIfNull = null)
        {
            // An empty result, from no tag or no src token, is replaced by the fallback, which
            // defaults to null.
            string Urls = ImageUrlNotNull(Content);
            if (string.IsNullOrEmpty(Urls))
            {
                Urls = ReturnImageIfNull;
            }
            return Urls;
        }
        public async static Task<string> ExtractImageUrlAsync(this string Content, string ReturnlUrlIfNull = null)
        {
            return await Task.Factory.StartNew(() => ExtractImageUrl(Content, ReturnlUrlIfNull));
        }
        /// <summary>
        /// Determine if Content contains a video tag
        /// </summary>
        /// <param name="Content"></param>
        /// <returns></returns>
        public static bool IsVideoSyntax(this string Content)
        {
            bool Is_Video = false;
            if (!string.IsNullOrEmpty(Content))
            {
                // Same prefix test as IsImageSyntax, against "video".
                var results = Content.Split('<');
                foreach (var item in results)
                {
                    if (item.ToLower().StartsWith("video"))
                    {
                        Is_Video = true;
                    }
                }
            }
            return Is_Video;
        }
        public async static Task<bool> IsVideoSyntaxAsync(this string Content)
        {
            return await Task.Factory.StartNew(() => IsVideoSyntax(Content));
        }
        public static List<string> ExtractVideoUrlHtml(this string Content)
        {
            List<string> Html = new List<string>();
            if (!string.IsNullOrEmpty(Content))
            {
                if (Content.IsVideoSyntax())
                {
                    if (Content.Contains("<"))
                    {
                        string[] Tag = Content.Split('<');
                        foreach (var item in Tag)
                        {
                            if (item.ToLower().StartsWith("video"))
                            {
                                // The piece is added without the '<' removed by Split, so entries
                                // start with "video". The image version restores it.
                                Html.Add(item);
                            }
                        }
                    }
                    else
                    {
                        Html.Add("It Only Extract Video Tag From Html Document");
                    }
                }
            }
            return Html;
        }
        public async static Task<List<string>> ExtractVideoUrlHtmlAsync(this string Content)
        {
            return await Task.Factory.StartNew(() => ExtractVideoUrlHtml(Content));
        }
        static string VideoUrlNotNull(this string Content)
        {
            var Url = new StringBuilder();
            if (!string.IsNullOrEmpty(Content))
            {
                if (Content.IsVideoSyntax())
                {
                    var Urls = Content.ExtractVideoUrlHtml();
                    // Only the video tag's own src attribute is read. A src on a nested source tag
                    // lands in a separate piece and is not examined.
                    var SplitUrl = Urls.FirstOrDefault().Split(' ');
                    foreach (var item in SplitUrl)
                    {
                        if (item.ToLower().StartsWith("src="))
                        {
                            Url.Append(SrcValue(item));
                        }
                    }
                }
            }
            // Single quotes are removed after extraction, as in ImageUrlNotNull.
            Url.Replace("'", "");
            return Url.ToString();
        }
        public static string ExtractVideoUrl(this string Content, string ReturnlUrlIfNull = null)
        {
            // The fallback replaces only an empty result, and it defaults to null.
            string Url = VideoUrlNotNull(Content);
            if (string.IsNullOrEmpty(Url))
            {
                Url = ReturnlUrlIfNull;
            }
            return Url;
        }
        public async static Task<string> ExtractVideoUrlAsync(this string Content, string ReturnlUrlIfNull = null)
        {
            return await Task.Factory.StartNew(() => ExtractVideoUrl(Content, ReturnlUrlIfNull));
        }
        /// <summary>
        /// Find Audio Html From Content
        /// </summary>
        /// <param name="Content"></param>
        /// <returns></returns>
        public static bool IsAudioSyntax(this string Content)
        {
            bool Is_Audio = false;
            if (!string.IsNullOrEmpty(Content))
            {
                var results = Content.Split('<');
                foreach (var item in results)
                {
                    // Case-insensitive prefix test against "audio" on each '<'-separated piece.
                    if (item.ToLower().StartsWith("audio"))
                    {
                        Is_Audio = true;
                    }
                }
            }
            return Is_Audio;
        }
        public async static Task<bool> IsAudioSyntaxAsync(this string Content)
        {
            return await Task.Factory.StartNew(() => IsAudioSyntax(Content));
        }
        /// <summary>
        /// Extract Audio
        /// </summary>
        /// <param name="Content"></param>
        /// <returns></returns>
        public static List<string> ExtractAudioUrlHtml(this string Content)
        {
            List<string> Html = new List<string>();
            if (!string.IsNullOrEmpty(Content))
            {
                if (Content.IsAudioSyntax())
                {
                    if (Content.Contains("<"))
                    {
                        string[] Tag = Content.Split('<');
                        foreach (var item in Tag)
                        {
                            if (item.ToLower().StartsWith("audio"))
                            {
                                // As with video, entries keep no leading '<' and run up to the
                                // next '<'.
                                Html.Add(item);
                            }
                        }
                    }
                    else
                    {
                        Html.Add("It Only Extract Audio Tag From Html Document");
                    }
                }
            }
            return Html;
        }
        public async static Task<List<string>> ExtractAudioUrlHtmlAsync(this string Content)
        {
            return await Task.Factory.StartNew(() => ExtractAudioUrlHtml(Content));
        }
        /// <summary>
        /// Extract Audio Url 
        /// </summary>
        /// <param name="Content"></param>
        /// <returns></returns>
        static string AudioUrlNotNull(this string Content)
        {
            var Url = new StringBuilder();
            if (!string.IsNullOrEmpty(Content))
            {
                if (Content.IsAudioSyntax())
                {
                    var Urls = Content.ExtractAudioUrlHtml();
                    // Only the first audio entry's "src=" tokens are read. A src on a nested
                    // source tag is not reached.
                    var SplitUrl = Urls.FirstOrDefault().Split(' ');
                    foreach (var item in SplitUrl)
                    {
                        if (item.ToLower().StartsWith("src="))
                        {
                            Url.Append(SrcValue(item));
                        }
                    }
                }
            }
            Url.Replace("'", "");
            return Url.ToString();
        }
        public static string ExtractAudioUrl(this string Content, string ReturnlUrlIfNull = null)
        {
            string Url = AudioUrlNotNull(Content);
            if (string.IsNullOrEmpty(Url))
            {
                Url = ReturnlUrlIfNull;
            }
            return Url;
        }
        public async static Task<string> ExtractAudioUrlAsync(this string Content, string ReturnlUrlIfNull = null)
        {
            return await Task.Factory.StartNew(() => ExtractAudioUrl(Content, ReturnlUrlIfNull));
        }
        /// <summary>
        /// This Extension Will return both Image and Video Urls
        /// </summary>
        /// <param name="Content"></param>
        /// <returns></returns>
        public static IEnumerable<HtmlFileType> ExtractImageAndVideoUrls(this string Content)
        {
            // HtmlFileType is a struct, so each Add stores a copy of file's current values.
            // Reusing one variable does not make entries share data.
            HtmlFileType file = new HtmlFileType();
            var ImageUrl = ExtractImageUrlHtml(Content);
            var VideoUrl = Content.ExtractVideoUrlHtml();
            // Image entries come first, then video entries. Url holds the tag text from
            // Extract*UrlHtml, not a bare address.
            IList<HtmlFileType> result = new List<HtmlFileType>();
            foreach (var item in ImageUrl)
            {
                file.FileType = "image";
                file.Url = item;
                result.Add(file);
            }
            foreach (var item1 in VideoUrl)
            {
                file.FileType = "video";
                file.Url = item1;
                result.Add(file);
            }
            return result;
        }
        public async static Task<IEnumerable<HtmlFileType>> ImageVideoUrlsAsync(this string Content)
        {
            // Task.FromResult wraps a result computed synchronously on the calling thread.
            return await Task.FromResult(ExtractImageAndVideoUrls(Content));
        }
        /// <summary>
        /// The result covers the text from "&lt;body" up to the last "&lt;/body&gt;". The first
        /// line (CRLF or "\n" separated) is dropped, which is assumed to be the opening tag.
        /// Matching is case-sensitive, and a null document throws.
        /// </summary>
        public static string ExtractHtmlBodyContent(this string HtmlDocument)
        {
            var Builder = new StringBuilder();
            var IndexOfStartContent = HtmlDocument.IndexOf("<body");
            var IndexOfEndContent = HtmlDocument.LastIndexOf("</body>");
            if (IndexOfStartContent != -1 && IndexOfEndContent != -1)
            {
                // The substring stops before "</body>", so the closing tag is excluded.
                var BetweenTag = HtmlDocument.Substring(IndexOfStartContent, IndexOfEndContent - IndexOfStartContent);
                var WithOutTag = BetweenTag.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                // Index 0 is skipped to drop the first line. Example: "<body>\nHi\n</body>" gives
                // pieces "<body>", "Hi" and "", so the output is "Hi" and an empty line, each
                // ended with Environment.NewLine.
                for (int i = 1; i < WithOutTag.Length; i++)
                {
                    Builder.AppendLine(WithOutTag[i]);
                }
            }
            else
            {
                // Without both markers, the whole document is returned with a line break appended.
                Builder.AppendLine(HtmlDocument);
            }
            return Builder.ToString();
        }
        public static List<string> ExtractUrl(this string Content)
        {
            List<string> Result = new List<string>();
            if (!string.IsNullOrEmpty(Content))
            {
                // Splitting on '>' and '\n' keeps each piece to at most one tag's attributes or
                // one line of text.
                var Placed = Content.Split(new char[] { '>', '\n' });
                foreach (var item in Placed)
                {
                    // The "src" test is case-sensitive. The address starts at the first "http"
                    // anywhere in the piece.
                    if (item.Contains("src"))
                    {
                        int Start = item.IndexOf("http");
                        if (Start != -1)
                        {
                            var _URLS = item.Substring(Start);
                            // The address ends at the first quote, or, unquoted, at the first space.
                            int End = _URLS.IndexOfAny(new char[] { '\'', '\"' });
                            Result.Add(item.Substring(Start, End == -1 ? _URLS.Split(' ')[0].Length : End));
                        }
                    }
                }
            }
            return Result;
        }
        public async static Task<string> ExtractHtmlBodyContentAsync(string HtmlDocument)
        {
            // Not an extension method. It computes synchronously and returns a completed task.
            return await Task.FromResult(ExtractHtmlBodyContent(HtmlDocument));
        }
        public static string RemoveSymbol(this string Content)
        {
            var builder = new StringBuilder();
            if (!string.IsNullOrEmpty(Content))
            {
                for (int i = 0; i < Content.Length; i++)
                {
                    var _char = Content[i];
                    // char.IsSymbol drops Unicode math, currency, modifier and other symbols, such
                    // as '+', '$' and '^'. Letters, digits, whitespace and punctuation such as ','
                    // or '!' stay.
                    if (!char.IsSymbol(_char))
                    {
                        builder.Append(_char);
                    }
                }
            }
            return builder.ToString();
        }
        public async static Task<string> RemoveSymbolAsync(this string Content)
        {
            // The loop repeats RemoveSymbol inside a StartNew task.
            var Result = await Task.Factory.StartNew(() =>
             {
                 var builder = new StringBuilder();
                 if (!string.IsNullOrEmpty(Content))
                 {
                     for (int i = 0; i < Content.Length; i++)
                     {
                         var _char = Content[i];
                         if (!char.IsSymbol(_char))
                         {
                             builder.Append(_char);
                         }
                     }
                 }
                 return builder.ToString();
             }
            );
            return Result;
        }
        public static string RemoveCharacter(this string Content)
        {
            var builder = new StringBuilder();
            if (!string.IsNullOrEmpty(Content))
            {
                // Symbols are removed first, then punctuation. Example: "Hi, $5!\r\n" becomes "Hi,
                // 5!\r\n", then "Hi 5\r\n".
                Content = Content.RemoveSymbol();
                for (int i = 0; i < Content.Length; i++)
                {
                    var _char = Content[i];
                    if (!char.IsPunctuation(_char))
                    {
                        builder.Append(_char);
                    }
                }
            }
            // '\n' and '\r' are stripped at the end, so the example gives "Hi 5". Spaces and tabs
            // remain.
            return builder.ToString().Replace("\n", "").Replace("\r", "");
        }
        public async static Task<string> RemoveCharacterAsync(this string Content)
        {
            // Symbols and then punctuation are removed inside a StartNew task.
            var Result = await Task.Factory.StartNew(() =>
             {
                 var builder = new StringBuilder();
                 if (!string.IsNullOrEmpty(Content))
                 {
                     Content = Content.RemoveSymbol();
                     for (int i = 0; i < Content.Length; i++)
                     {
                         var _char = Content[i];
                         if (!char.IsPunctuation(_char))
                         {
                             builder.Append(_char);
                         }
                     }
                 }
                 return builder.ToString();
             }
            );
            return Result;
        }
        public static string StringLength(this string Text, int Length)
        {
            var builder = new StringBuilder();
            if (!string.IsNullOrEmpty(Text))
            {
                // A negative Length is detected by the minus sign in its text form. It yields a
                // message string instead of throwing.
                if (!Length.ToString().Contains("-"))
                {
                    if (Text.Length > Length)
                    {
                        // The three dots are added on top of Length characters. Example: "Hello
                        // world" with 5 gives "Hello...", and Length 0 gives "...". Text no longer
                        // than Length is returned unchanged.
                        builder.Append(Text.Substring(0, Length) + "...");
                    }
                    else
                    {
                        builder.Append(Text);
                    }
                }
                else
                {
                    builder.Append("Your Length Cannot Be Negative");
                }
            }
            else
            {
                // A null or empty Text gives "".
                builder.Append(string.Empty);
            }
            return builder.ToString();
        }
        public async static Task<string> StringLengthAsync(this string Text, int Length)
        {
            return await Task.Factory.StartNew(() => StringLength(Text, Length));
        }
        /// <summary>
        /// Convert string To Hexadecimal
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string ToHexiDecimal(this string text)
        {
            // Each UTF-8 byte becomes two uppercase hex digits. Example: "Hi" gives "4869".
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            return Convert.ToHexString(bytes);
        }
        /// <summary>
        /// Convert Hexadecimal Back To String
        /// </summary>
        /// <param name="Hextext"></param>
        /// <returns></returns>
        public static string FromHexiDecimal(this string Hextext)
        {
            // Convert.FromHexString accepts either case and throws FormatException on odd length
            // or non-hex characters. Invalid UTF-8 sequences decode to U+FFFD.
            byte[] bytes = Convert.FromHexString(Hextext);
            return Encoding.UTF8.GetString(bytes);
        }
        /// <summary>
        /// Get Time Passed
        /// </summary>
        /// <param name="oldTime"></param>
        /// <param name="currentDate"></param>
        /// <returns></returns>
        public static string GetCurrentTimeString(DateTime oldTime, DateTime currentDate)
        {
            string result = string.Empty;
            // The checks use component properties, not totals: Seconds and Minutes stay within
            // 0–59 and Hours within 0–23 for a forward span. Example: 1 h 5 min has Minutes 5 and
            // Hours 1, so the first two branches fail and the third gives "1 hour(s) ago". 90
            // seconds gives "1 minutes(s) ago".
            TimeSpan timespan = currentDate.Subtract(oldTime);
            if (timespan.Seconds < 60 && timespan.Minutes == 0 && timespan.Hours == 0 && timespan.Days == 0)
            {
                result = timespan.Seconds.ToString() + " second(s) ago";
            }
            else if (timespan.Seconds < 60 && timespan.Minutes < 60 && timespan.Hours == 0 && timespan.Days == 0)
            {
                result = timespan.Minutes.ToString() + " minutes(s) ago";
            }
            else if (timespan.Seconds < 60 && timespan.Minutes < 60 && timespan.Hours < 24 && timespan.Days == 0)
            {
                result = timespan.Hours.ToString() + " hour(s) ago";
            }
            else if (timespan.Seconds < 60 && timespan.Minutes < 60 && timespan.Hours < 24 && timespan.Days != 0)
            {
                // Any span with a nonzero Days component reaches this branch before the ones below
                // it.
                result = timespan.Days.ToString() + " days(s) ago";
            }
            else if (timespan.Seconds == 0 && timespan.Minutes == 0 && timespan.Hours == 0 && timespan.Days != 0)
            {
                result = timespan.Days.ToString() + " days(s) ago";
            }
            else if (timespan.Seconds < 60 && timespan.Minutes < 60 && timespan.Hours < 24 && timespan.Days >= 30)
            {
                result = timespan.ToString();
            }
            return result;
        }
    }
    /// <summary>
    /// The setters are internal, so callers outside the assembly can read FileType and Url but
    /// cannot set them. ExtractImageAndVideoUrls sets FileType to "image" or "video".
    /// </summary>
    public struct HtmlFileType
    {
        public string FileType { get; internal set; }
        public string Url { get; internal set; }
    }
}
