/*
 * Tests MemoryCacheData against a Blog database, ProcessCacheData over a plain MemoryCache, and
 * the post and page view-stat services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Caching.Memory;
using PelvoNia.BloggerDotCore;
using PelvoNia.BloggerDotCore.Service;
using Xunit;

namespace PelvoNia.Tests
{
    public class CacheAndStatsTests
    {
        [Fact]
        public void MemoryCacheDataLoadsPostsAndPagesWhenEnabled()
        {
            using var blog = new Blog();
            new PostService(blog.Configuration).Publish("News", "Ann", "Cached post", "x").Wait();
            new PageService(blog.Configuration).Publish("Cached page", "x").Wait();

            blog.Configuration.IsMemoryCacheEnable = false;
            // With the cache disabled, Get gives null even though a post exists.
            Assert.Null(new MemoryCacheData(blog.Configuration).Get<IEnumerable<Label>>("_PostKey").Result);

            blog.Configuration.IsMemoryCacheEnable = true;
            var cache = new MemoryCacheData(blog.Configuration);
            Assert.Equal("Cached post", cache.Get<IEnumerable<Label>>("_PostKey").Result.Single().Post.Title);
            Assert.Equal("Cached page", cache.Get<IEnumerable<Page>>("_PageKey").Result.Single().Title);
            new PostService(blog.Configuration).Publish("News", "Ann", "Later post", "x").Wait();
            // A post published later does not appear, so the cache keeps what it first loaded.
            Assert.Single(cache.Get<IEnumerable<Label>>("_PostKey").Result);

            cache.Add("answer", 41).Wait();
            // Adding an existing key replaces its value.
            cache.Add("answer", 42).Wait();
            Assert.Equal(42, cache.Get<int>("answer").Result);
        }

        [Fact]
        public void ProcessCacheDataKeepsItsListInTheCache()
        {
            var memoryCache = new MemoryCache(new MemoryCacheOptions());
            // The list lives in the given MemoryCache under the key words, which calls without a
            // key use.
            var cache = new ProcessCacheData<string>(memoryCache, new MemoryCacheEntryOptions(), "words");
            cache.Add("one");
            cache.Add(new List<string> { "a", "b" });
            cache.Add("c");
            cache.Update("a");
            cache.Remove("b");
            // Trace: one, then the list form replaces everything with a,b, then a,b,c, then Update
            // moves a to the end giving b,c,a, then removing b leaves c,a.
            Assert.Equal(new[] { "c", "a" }, cache.Get());
            Assert.Equal(new[] { "c", "a" }, memoryCache.Get<List<string>>("words"));
            // Passing a key works on a separate list under that key.
            cache.Add("d", "other");
            Assert.Equal(new[] { "d" }, cache.Get("other"));
            cache.Remove("c", "words");
            Assert.Equal(new[] { "a" }, cache.Get("words"));
        }

        [Fact]
        public void ViewsAreRecordedAndListed()
        {
            using var blog = new Blog();
            var postStats = new PostStatsService(blog.Configuration);
            var pageStats = new PageStatsService(blog.Configuration);
            postStats.Add("p1").Wait();
            postStats.Add("p1").Wait();
            // A view dated two days back, so the date query below finds only p2.
            postStats.Add(new PostStats { PostId = "p2", ViewDate = DateTime.Now.AddDays(-2) }).Wait();
            pageStats.Add("about").Wait();
            pageStats.Add(new PageStats { PageId = "contact", ViewDate = DateTime.Now.AddDays(-2) }).Wait();

            Assert.Equal(3, postStats.GetPostStats().Result.Count());
            Assert.Equal(2, postStats.GetPostStats("p1").Result.Count());
            // The date query matches views by day.
            Assert.Equal("p2", postStats.GetPostStats(DateTime.Now.AddDays(-2)).Result.Single().PostId);
            Assert.Equal(2, pageStats.GetPostStats().Result.Count());
            Assert.Equal("about", pageStats.GetPostStats("about").Result.Single().PageId);
            // Only about was viewed today; contact is two days old.
            Assert.Equal("about", pageStats.GetPostStats(DateTime.Now).Result.Single().PageId);
        }
    }
}
