/*
 * Checks PageService against a fresh Blog per fact. Pages are created published or as drafts,
 * switched by single id or by id list, updated, searched and deleted, and every event is recorded
 * in order. Operations on an unknown id throw PageNotFound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelvoNia.BloggerDotCore;
using PelvoNia.BloggerDotCore.Service;
using Xunit;

namespace PelvoNia.Tests
{
    public class PageServiceTests
    {
        [Fact]
        public void PagesArePublishedUpdatedSearchedAndDeleted()
        {
            using var blog = new Blog();
            var pages = new PageService(blog.Configuration);
            var fired = new List<string>();
            pages.OnPublish += (s, e) => fired.Add("publish");
            pages.OnUnPublish += (s, e) => fired.Add("unpublish");
            pages.OnUpdate += (s, e) => fired.Add("update");
            pages.OnDelete += (s, e) => fired.Add("delete");

            pages.Publish("About", "<p>me</p>").Wait();
            pages.Publish(new Page { Title = "Contact", Content = "mail" }).Wait();
            pages.UnPublish("Draft", "later").Wait();
            pages.Unpublish(new Page { Title = "", Content = "blank" }).Wait();
            Assert.Equal(4, pages.Get().Result.Count());
            Assert.Equal("Untitle", pages.Get(x => x.Content == "blank").Result.Single().Title);
            var ids = pages.Get(x => x.IsDraft).Result.Select(x => x.PageId).ToList();
            Assert.Equal(2, ids.Count);

            pages.Publish(ids[0]).Wait();
            Assert.False(pages.Get(ids[0]).Result.IsDraft);
            pages.Publish(ids).Wait();
            Assert.Empty(pages.Get(x => x.IsDraft).Result);
            pages.Unpublish(ids[0]).Wait();
            Assert.True(pages.Get(ids[0]).Result.IsDraft);
            pages.Unpublish(ids).Wait();
            Assert.Equal(2, pages.Get(x => x.IsDraft).Result.Count());

            // The arguments are id, title, content and draft flag. Passing false also publishes
            // the draft.
            pages.Update(ids[0], "Later", "soon", false).Wait();
            Assert.Equal(("Later", "soon", false), (pages.Get(ids[0]).Result.Title, pages.Get(ids[0]).Result.Content, pages.Get(ids[0]).Result.IsDraft));
            pages.Update(new Page { PageId = ids[1], Title = "Blank", Content = "b", IsDraft = true }).Wait();
            Assert.Equal("Blank", pages.Get(ids[1]).Result.Title);

            Assert.Equal("About", pages.Search("abo").Result.Single().Title);
            // All four pages were created today, so the date search finds them all, and tomorrow's
            // date finds none. The title search ignores case and matches a substring.
            Assert.Equal(4, pages.Search(DateTime.Now).Result.Count());
            Assert.Empty(pages.Search(DateTime.Now.AddDays(1)).Result);

            pages.Delete(ids[0]).Wait();
            // Get with a deleted id returns null rather than throwing.
            Assert.Null(pages.Get(ids[0]).Result);
            pages.Delete(pages.Get().Result.Select(x => x.PageId).ToList()).Wait();
            Assert.Empty(pages.Get().Result);
            // Sixteen events: 2 creates published, 2 drafts, 1 plus 2 publishes, 1 plus 2
            // unpublishes, 2 updates, then 1 delete and 3 more for the remaining pages.
            Assert.Equal(new[] { "publish", "publish", "unpublish", "unpublish", "publish", "publish", "publish", "unpublish", "unpublish", "unpublish",
                "update", "update", "delete", "delete", "delete", "delete" }, fired);
        }

        [Fact]
        public void UnknownIdGivesPageNotFound()
        {
            using var blog = new Blog();
            var pages = new PageService(blog.Configuration);
            // The calls are not waited on, so PageNotFound must be thrown before a Task is
            // returned.
            Assert.Throws<PageNotFound>(() => { pages.Delete("nope"); });
            Assert.Throws<PageNotFound>(() => { pages.Publish("nope"); });
            Assert.Throws<PageNotFound>(() => { pages.Unpublish("nope"); });
            Assert.Throws<PageNotFound>(() => { pages.Update("nope", "T", "C", false); });
        }
    }
}
