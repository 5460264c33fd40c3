/*
 * Checks that WidgetService reads the available widgets and their placement per region from
 * wwwroot/index.html. Adding or removing a widget is expected to reach the shared layout view and
 * to be seen by a new service instance as well as the current one.
 */
using System.IO;
using System.Linq;
using PelvoNia.BloggerDotCore;
using PelvoNia.BloggerDotCore.Service;
using Xunit;

namespace PelvoNia.Tests
{
    public class WidgetServiceTests
    {
        /// <summary>
        /// A new instance each call shows that placements are read back from the blog's files, not
        /// kept only in memory.
        /// </summary>
        private static WidgetService Widgets(Blog blog) => new WidgetService(blog.Configuration);

        [Fact]
        public void WidgetsAreListedAddedAndRemoved()
        {
            using var blog = new Blog();
            TemplateServiceTests.CreateHostViews(blog.Root);
            File.WriteAllText(Path.Combine(blog.Root, "wwwroot", "index.html"), TemplateServiceTests.Index);
            var widgets = Widgets(blog);

            // The available widgets are the children of the widget element; WidgetName comes from
            // their widget attribute.
            Assert.Equal(new[] { "featureposts", "recentposts" }, widgets.GetWidgets().Result.Select(x => x.Name).OrderBy(x => x));
            Assert.Equal("featured", widgets.GetWidgets().Result.Single(x => x.Name == "featureposts").WidgetName);
            var left = widgets.GetLayoutWidgets(LayoutEnum.Left).Result.ToList();
            // Titles come from ds-name, in document order.
            Assert.Equal(new[] { "Recent", "Page" }, left.Select(x => x.Title));
            // The string and enum overloads are expected to give the same widgets.
            Assert.Equal(left.Select(x => x.Name), widgets.GetLayoutWidgets("left").Result.Select(x => x.Name));
            var layout = widgets.GetLayoutWidgets().Result;
            Assert.Equal("blogsearch", layout.TopWidget.Single().Name);
            Assert.Equal(2, layout.LeftWidget.Count());
            Assert.Empty(layout.RightWidget);
            Assert.Empty(layout.BottomWidget);

            // The widget is expected to land in the right region of _Layout.cshtml, where a fresh
            // service finds it with its title Featured.
            widgets.AddWidget("right", "featureposts", "featured").Wait();
            Assert.Equal("Featured", Widgets(blog).GetLayoutWidgets(LayoutEnum.Right).Result.Single().Title);
            Assert.Contains("<right><featureposts", File.ReadAllText(Path.Combine(blog.Root, "Views", "Shared", "_Layout.cshtml")));

            // Index 0 removes recentposts, the first left widget, leaving singlepage both in this
            // instance and on disk.
            widgets.RemoveWidget("left", 0).Wait();
            Assert.Equal("singlepage", widgets.GetLayoutWidgets(LayoutEnum.Left).Result.Single().Name);
            Assert.Equal("singlepage", Widgets(blog).GetLayoutWidgets(LayoutEnum.Left).Result.Single().Name);
            widgets.AddWidget("bottom", "featureposts", "featured").Wait();
            Assert.Equal("Featured", widgets.GetLayoutWidgets(LayoutEnum.Bottom).Result.Single().Title);
            Assert.DoesNotContain("Recent", File.ReadAllText(Path.Combine(blog.Root, "Views", "Shared", "_Layout.cshtml")));
        }
    }
}
