/*
 * Checks the template lifecycle of TemplateService against a Blog's Root folder: an in-memory
 * template zip is added under Templates, then listed and read back. It is then applied into the
 * host's Razor views and wwwroot, edited, refreshed and deleted. Most calls are blocked on with
 * Wait or Result; the duplicate, missing-file and bad-zip cases are asserted without waiting, so
 * those errors are expected to be thrown directly. Each test uses a new Blog disposed at the end.
 * CreateHostViews and Index are public so WidgetServiceTests can reuse them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using PelvoNia.BloggerDotCore.Service;
using Xunit;

namespace PelvoNia.Tests
{
    public class TemplateServiceTests
    {
        public const string Index = "<!DOCTYPE html><html><body><top><blogsearch ds-name=\"Search\"></blogsearch></top>"
            + "<left><recentposts ds-name=\"Recent\"></recentposts><singlepage ds-name=\"Page\"></singlepage></left><right></right><bottom></bottom>"
            + "<dordbody/><widget><featureposts widget=\"featured\" ds-name=\"Featured\"></featureposts><recentposts widget=\"recent\"></recentposts></widget></body></html>";

        /// <summary>The host app's Views that TemplateService overwrites; a web app has them already.</summary>
        public static void CreateHostViews(string root)
        {
            // These ten views are the ones the service overwrites; empty files are enough.
            foreach (var view in new[] { "Shared/_Layout", "Shared/Error", "Home/Index", "Home/Category", "Home/Label", "Home/Page", "Home/CustomView", "Home/DordView", "Account/Register", "Account/Login" })
            {
                // GetDirectoryName of "Views/Shared/_Layout" gives the Views/Shared folder to
                // create.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, "Views", view)));
                File.WriteAllText(Path.Combine(root, "Views", view + ".cshtml"), "");
            }
        }

        /// <summary>A template zip as a designer makes it: one folder named after the template.</summary>
        public static MemoryStream TemplateZip(string name, bool complete = true, bool inFolder = true)
        {
            var files = new Dictionary<string, string>
            {
                ["banner.png"] = "png", ["index.html"] = Index, ["readme.txt"] = "A clean theme for " + name,
                ["login.html"] = "<!DOCTYPE html><html><body><form action=\"#\"><div id=\"error\">x</div><input name=\"UserName\"/></form></body></html>",
                ["post.html"] = "<article><h1>Post</h1></article>", ["custom-about.html"] = "<p>About us</p>", ["dord-feed.html"] = "<p>Feed</p>",
                ["css/site.css"] = "body{}",
            };
            // Leaving out error.html makes the broken variant that AddOperation rejects with
            // "template must contain".
            if (complete) files["error.html"] = "<p>Oops</p>";
            var stream = new MemoryStream();
            // leaveOpen true keeps the MemoryStream usable after disposal, which writes the zip's
            // central directory; entries sit under name/ unless inFolder is false.
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                foreach (var file in files)
                    using (var writer = new StreamWriter(zip.CreateEntry((inFolder ? name + "/" : "") + file.Key).Open()))
                        writer.Write(file.Value);
            // Rewinds so the reader starts at the zip's first byte.
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// BlogAddress is set and the host views exist before the service is built.
        /// </summary>
        private static TemplateService Templates(Blog blog)
        {
            blog.Configuration.Add("BlogAddress", "http://blog.test").Wait();
            CreateHostViews(blog.Root);
            return new TemplateService(blog.Configuration);
        }

        private static string Read(Blog blog, string path) => File.ReadAllText(Path.Combine(blog.Root, path));

        [Fact]
        public void TemplateIsAddedListedAndApplied()
        {
            using var blog = new Blog();
            var templates = Templates(blog);
            templates.AddOperation(TemplateZip("sunny"), "sunny.zip").Wait();
            Assert.True(File.Exists(Path.Combine(blog.Root, "Templates", "sunny.zip")));
            // The lambdas do not wait, so these calls must throw directly, and Throws demands
            // exactly Exception, not an AggregateException.
            Assert.StartsWith("template already exist", Assert.Throws<Exception>(() => { templates.AddOperation(TemplateZip("sunny"), "sunny.zip"); }).Message);
            Assert.StartsWith("template must contain", Assert.Throws<Exception>(() => { templates.AddOperation(TemplateZip("broken", false), "broken.zip"); }).Message);

            var theme = templates.GetThemes().Result.Single();
            Assert.Equal(("sunny", "A clean theme for sunny"), (theme.Name, theme.Description));
            // banner.png is returned as a PNG data URI.
            Assert.StartsWith("data:image/png;base64,", theme.Image);
            // GetTheme takes the file name without its extension.
            var readme = templates.GetTheme("sunny", "readme").Result;
            Assert.Equal("A clean theme for sunny", readme.Contents);
            Assert.Contains("index", readme.HtmlFile);

            // Apply is expected to copy css into wwwroot and rewrite the views, with post.html
            // ending up in the Label view.
            templates.Apply("sunny").Wait();
            Assert.True(File.Exists(Path.Combine(blog.Root, "wwwroot", "css", "site.css")));
            var layout = Read(blog, "Views/Shared/_Layout.cshtml");
            Assert.Contains("@RenderBody()", layout);
            Assert.DoesNotContain("dordbody", layout);
            var login = Read(blog, "Views/Account/Login.cshtml");
            Assert.Contains("asp-route-returnurl=\"@returnUrl\"", login);
            Assert.Contains("asp-antiforgery=\"false\"", login);
            Assert.Contains("asp-validation-summary", login);
            Assert.Contains("<h1>Post</h1>", Read(blog, "Views/Home/Label.cshtml"));

            // custom- files go to CustomView and dord- files to DordView; an unknown name faults
            // the task.
            templates.ApplyCustomViewOnRuntime("custom-about").Wait();
            Assert.Contains("About us", Read(blog, "Views/Home/CustomView.cshtml"));
            templates.ApplyDordViewOnRuntime("dord-feed").Wait();
            Assert.Contains("Feed", Read(blog, "Views/Home/DordView.cshtml"));
            Assert.True(templates.ApplyCustomViewOnRuntime("missing").IsFaulted);
            Assert.True(templates.ApplyDordViewOnRuntime("missing").IsFaulted);

            Assert.Equal("<article><h1>Post</h1></article>", templates.Get("post").Result.Contents.Trim());
            // Label reflects an edited post at once, but the custom view shows its change only
            // after it is applied again.
            templates.UpdateTemplate("post", "<article>Changed</article>").Wait();
            Assert.Contains("Changed", Read(blog, "Views/Home/Label.cshtml"));
            templates.UpdateTemplate("custom-about", "<p>New about</p>").Wait();
            templates.ApplyCustomViewOnRuntime("custom-about").Wait();
            Assert.Contains("New about", Read(blog, "Views/Home/CustomView.cshtml"));
            // UpdateTheme takes the full file name, and an unknown one such as print.css is
            // created.
            templates.UpdateTheme("readme", "sunny", "Now darker").Wait();
            Assert.Equal("Now darker", templates.GetTheme("sunny", "readme").Result.Contents.Trim());
            templates.UpdateTheme("site.css", "sunny", "body{background:#fff}").Wait();
            Assert.Equal("body{background:#fff}", templates.GetTheme("sunny", "site").Result.Contents.Trim());
            templates.UpdateTheme("print.css", "sunny", "p{}").Wait();
            Assert.Equal("p{}", templates.GetTheme("sunny", "print").Result.Contents.Trim());

            // Refresh picks up page.html from wwwroot into the Page view.
            File.WriteAllText(Path.Combine(blog.Root, "wwwroot", "page.html"), "<section>Page view</section>");
            templates.Refresh().Wait();
            Assert.Contains("Page view", Read(blog, "Views/Home/Page.cshtml"));

            templates.Delete("sunny").Wait();
            Assert.Empty(templates.GetThemes().Result);
            // Deleting a template that is already gone throws FileNotFoundException directly.
            Assert.Throws<FileNotFoundException>(() => { templates.Delete("sunny"); });
            // A zip without a top folder is accepted and stored as it is, with index.html at its
            // root.
            templates.AddOperation(TemplateZip("flat", inFolder: false), "flat.zip").Wait();
            Assert.Contains(ZipFile.OpenRead(Path.Combine(blog.Root, "Templates", "flat.zip")).Entries, x => x.FullName == "index.html");
            // After the bad bytes are rejected, cloudy.zip can still be added, so the failed call
            // left no stored file behind.
            Assert.ThrowsAny<Exception>(() => { templates.AddOperation(new MemoryStream(new byte[] { 1, 2, 3 }), "cloudy.zip"); });
            templates.AddOperation(TemplateZip("cloudy"), "cloudy.zip").Wait();
            Assert.Equal(new[] { "cloudy", "flat" }, templates.GetThemes().Result.Select(x => x.Name).OrderBy(x => x));
        }

        [Fact]
        public void TemplatesAreAddedFromFilesAndStreamsAndZipped()
        {
            using var blog = new Blog();
            var templates = Templates(blog);
            var source = Path.Combine(blog.Root, "windy.zip");
            File.WriteAllBytes(source, TemplateZip("windy").ToArray());
            templates.Add(source).Wait();
            // The stream overload takes the zip name and a null third argument.
            templates.Add(TemplateZip("rainy"), "rainy.zip", null).Wait();
            Assert.Equal(new[] { "rainy", "windy" }, templates.GetThemes().Result.Select(x => x.Name).OrderBy(x => x));
            Assert.Throws<Exception>(() => { templates.Add(source); });
            templates.Add(TemplateZip("harbor"), "harbor.zip", null).Wait();
            // Add accepts a zip missing error.html, the case AddOperation rejects.
            templates.Add(TemplateZip("harbor2", false), "harbor2.zip", null).Wait();
            var harbor = templates.GetTheme("harbor", "readme").Result;
            Assert.Equal("A clean theme for harbor", harbor.Contents);
            Assert.Contains("error", harbor.HtmlFile);

            var unzipped = Path.Combine(blog.Root, "unzipped");
            // UnZipFile keeps the zip's top folder under the target directory.
            templates.UnZipFile(source, unzipped).Wait();
            Assert.True(File.Exists(Path.Combine(unzipped, "windy", "index.html")));
            var fromStream = Path.Combine(blog.Root, "fromstream");
            Directory.CreateDirectory(fromStream);
            templates.UnZipFile(TemplateZip("misty"), fromStream).Wait();
            Assert.True(File.Exists(Path.Combine(fromStream, "misty", "css", "site.css")));
            var zipped = Path.Combine(blog.Root, "again.zip");
            // Entries are stored relative to the zipped folder, so index.html sits at the root.
            templates.ZipFile(Path.Combine(fromStream, "misty"), zipped).Wait();
            using var zip = ZipFile.OpenRead(zipped);
            Assert.Contains(zip.Entries, x => x.FullName == "index.html");
        }
    }
}
