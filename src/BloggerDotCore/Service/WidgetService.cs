/*
 * Manages widgets in wwwroot/index.html under the host content root. The constructor parses the
 * file once into an HtmlDocument field. GetWidgets and GetLayoutWidgets query that parsed copy
 * against a fixed list of widget names. AddWidget and RemoveWidget edit the HTML, overwrite the
 * file, reparse the field from the edited HTML and then call TemplateService.Refresh, so the
 * field, the file and the templates stay aligned. All file work is synchronous, and every Task
 * returned is already complete.
 */
using PelvoNia.Extension;
using PelvoNia.BloggerDotCore.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using PelvoNia.BloggerDotCore.Service;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;

namespace PelvoNia.BloggerDotCore.Service
{
    public class WidgetService : IWidgetService
    {

        #region Property
        readonly IHostEnvironment HostEnvironment;
        readonly ITemplateService TemplateService;
        /// <summary>
        /// This path is recomputed from the content root on each access.
        /// </summary>
        public string LayoutPath => Path.Combine(HostEnvironment.ContentRootPath, "wwwroot", "index.html");

        /// <summary>
        /// Reads the whole layout file on every access. If the file is missing it returns an empty
        /// string, so the constructor parses empty content.
        /// </summary>
        public string HtmlContent
        {
            get
            {
                if (File.Exists(LayoutPath))
                {
                    using (StreamReader streamReader = new StreamReader(LayoutPath))
                    {
                        string readContent = streamReader.ReadToEnd();
                        streamReader.BaseStream.Seek(0, SeekOrigin.Begin);
                        return readContent;
                    }
                }
                else
                {
                    return string.Empty;
                }

            }
        }

        /// <summary>
        /// Returns a new list of the recognised widget names on every access. Both GetWidgets and
        /// the region lookups match document elements against this list. It includes plain div and
        /// ul alongside the feature widgets.
        /// </summary>
        public IEnumerable<Widget> WidgetNames
        {
            get
            {
                IEnumerable<Widget> Widget = new List<Widget>()
                {
            new Widget(){Name = "featureposts"
            },
            new Widget(){Name = "recentposts"},
            new Widget(){Name = "multiplelabels"},
            new Widget(){Name = "multiplepages"},
            new Widget(){Name = "singlepage"},
            new Widget(){Name = "singlepost"},
            new Widget(){Name = "multiplecomment"},
            new Widget(){Name = "blogbody"},
            new Widget(){Name = "posttypes"},
            new Widget(){Name = "blogsearch"},
            new Widget(){Name = "contactus"},
            new Widget(){Name = "subscribe"},
            new Widget(){Name = "register"},
            new Widget(){Name = "login"},
            new Widget(){Name = "audiolist"},
            new Widget(){Name = "videolist"},
            new Widget(){Name = "form"},
            new Widget(){Name = "div"},
            new Widget(){Name = "ul"},
            };
                return Widget;
            }
        }


        /// <summary>
        /// Reparsed from the edited HTML after each add or remove.
        /// </summary>
        HtmlDocument Documnet;

        #endregion Property
        /// <summary>
        /// TemplateService is built here from the same configuration instead of being injected.
        /// After construction the document is only reparsed from this instance's own edits, so it
        /// does not see changes that others later make to index.html.
        /// </summary>
        public WidgetService(IConfiguration configuration)
        {
            HostEnvironment = configuration.HostEnvironment;
            TemplateService = new TemplateService(configuration);
           Documnet= HtmlDocument.CreateFromHtmlContent(HtmlContent, true);

        }

        /// <summary>
        /// StreamWriter on a path overwrites the file instead of appending, and WriteLine adds a
        /// trailing newline.
        /// </summary>
        void SaveToFile(string htmlContent)
        {
                using (StreamWriter streamWriter = new StreamWriter(LayoutPath))
                {
                    streamWriter.WriteLine(htmlContent);
                    streamWriter.Flush();
                }
        }

        string ReadFile(string FileName)
        {
                using (var streamReader = new StreamReader(FileName))
                {
                    var readContent = streamReader.ReadToEnd();
                    streamReader.BaseStream.Seek(0, SeekOrigin.Begin);
                    return readContent;
                }
        }



        public Task<HashSet<Widget>> GetWidgets()
        {

            // GetChildrenByWidgetName selects elements that match the known widget names, and
            // ToHash converts the result into the HashSet the interface returns.
            var work = Documnet.GetChildrenByWidgetName(WidgetNames).ToHash();
            return Task.FromResult(work);

        }


        /// <summary>
        /// Splits the text on spaces and returns the last token that contains "widget", or an empty
        /// string if none does. For example, "col widget-left main" gives "widget-left".
        /// </summary>
        private string WidgetContent(string content)
        {
            string work = string.Empty;
            var arr = content.Split(" ");

            if (arr != null)
            {
                foreach (var item in arr)
                {
                    if (item.StartsWith("widget") || item.Contains("widget"))
                    {
                        work = item;
                    }
                }
            }
            return work;
        }
        public Task AddWidget(string parentTagName, string TagName, string widgetName)
        {
            string work = string.Empty;
            // This throws only when both parentTagName and widgetName are null or empty; if just
            // one is empty, the call goes ahead. TagName is not checked.
            if (string.IsNullOrEmpty(parentTagName) && string.IsNullOrEmpty(widgetName))
            {
                throw new ArgumentNullException("ParentTageName and Widget Tag Name");
            }

            // Builds the widget's HTML from TagName and widgetName, then appends it inside the
            // element named by parentTagName.
            work = Documnet.GetWidgetChildren(TagName, widgetName);
            Documnet.AppendContentByTagName(parentTagName, work);
            // Saves first and then refreshes templates, so the refresh reads the new file; the
            // document is reparsed so later reads and saves start from the saved layout.
            SaveToFile(Documnet.HtmlString);
            Documnet = HtmlDocument.CreateFromHtmlContent(Documnet.HtmlString, true);
            TemplateService.Refresh();

            return Task.CompletedTask;
        }

        public Task RemoveWidget(string ParentTagName, int WidgetIndex)
        {
            // WidgetIndex is a zero-based position among the widgets that GetLayoutWidgets finds
            // under ParentTagName. An index outside that range throws before anything is written.
            // For example, with three widgets under "left", index 2 removes the third one.
            var work = GetLayoutWidgets(ParentTagName).Result.ToArray()[WidgetIndex];
            if (work != null)
            {
                // Removes the widget's HTML from the parent's markup by text replacement, then
                // splices the edited parent back into the whole document with a second
                // replacement. string.Replace changes every identical occurrence, not only the
                // first.
                var childnode = Documnet.GetChildrenAndSelfByTagName(ParentTagName).Replace(work.Content, string.Empty);
                var doc = Documnet.HtmlString.Replace(Documnet.GetChildrenAndSelfByTagName(ParentTagName), childnode);
                // Follows the same save, reparse and refresh order as AddWidget.
                SaveToFile(doc);
                Documnet = HtmlDocument.CreateFromHtmlContent(doc, true);
                TemplateService.Refresh();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Maps a LayoutEnum value to the lower-case region name. A value outside the four members
        /// gives an empty string.
        /// </summary>
        private string LayoutToString(LayoutEnum layout)
        {
            var work = string.Empty;

            switch (layout)
            {
                case LayoutEnum.Left:
                    work = "left";
                    break;
                case LayoutEnum.Right:
                    work = "right";
                    break;
                case LayoutEnum.Top:
                    work = "top";
                    break;
                case LayoutEnum.Bottom:
                    work = "bottom";
                    break;
                default:
                    break;
            }
            return work;

        }
        /// <summary>
        /// Converts the enum to its name and then runs the same lookup as the string overload.
        /// </summary>
        public Task<IEnumerable<Widget>> GetLayoutWidgets(LayoutEnum layout)
        {
            var gets = LayoutToString(layout);
            return Task.FromResult(Documnet.GetChildrenByLayoutName(WidgetNames, gets));

        }

        /// <summary>
        /// Matches the layout name exactly as it is passed. The other overloads pass lower-case
        /// names such as "left".
        /// </summary>
        public Task<IEnumerable<Widget>> GetLayoutWidgets(string layout)
        {
            return Task.FromResult(Documnet.GetChildrenByLayoutName(WidgetNames, layout));

        }

        /// <summary>
        /// Fills all four regions of a Layout. Reading .Result does not block here, because each
        /// call returns an already completed task.
        /// </summary>
        public Task<Layout> GetLayoutWidgets()
        {
            var layouts = new Layout();
            layouts.LeftWidget = GetLayoutWidgets("left").Result;
            layouts.RightWidget = GetLayoutWidgets("right").Result;
            layouts.TopWidget = GetLayoutWidgets("top").Result;
            layouts.BottomWidget = GetLayoutWidgets("bottom").Result;

            return Task.FromResult(layouts);
        }


    }


}
