/*
 * Checks PostService, which returns each post wrapped in a Label that carries the label name.
 * Every fact starts from a new Blog. The facts cover publishing, drafts, updates, label renames,
 * search, paging and events. Deletion is checked together with a CommentService on the same
 * configuration, whose comments go away with their post.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelvoNia.BloggerDotCore;
using PelvoNia.BloggerDotCore.Service;
using Xunit;

namespace PelvoNia.Tests
{
    public class PostServiceTests
    {
        [Fact]
        public void PublishedPostIsReadBack()
        {
            using var blog = new Blog();
            var posts = new PostService(blog.Configuration);
            // The arguments are label name, author, title and content, as the reads below confirm.
            posts.Publish("News", "Ann", "Hello", "<p>First</p>").Wait();
            // A title made only of whitespace is stored as "Untitle", the same as a missing title.
            posts.Publish(new Label { Name = "Travel", Post = new Post { Author = "Bob", Title = " ", Content = "x" } }).Wait();

            Assert.Equal(2, posts.Get().Result.Count());
            var label = Assert.Single(posts.Get(x => x.Name == "News").Result);
            Assert.Equal("Hello", label.Post.Title);
            Assert.False(label.Post.IsDraft);
            Assert.Equal("Untitle", posts.Get(x => x.Name == "Travel").Result.Single().Post.Title);
            Assert.Equal("Ann", posts.Get(label.Post.PostId).Result.Post.Author);
        }

        [Fact]
        public void DraftsArePublishedAndUnpublishedById()
        {
            using var blog = new Blog();
            var posts = new PostService(blog.Configuration);
            posts.UnPublish("News", "Ann", "Draft one", "a").Wait();
            // A draft post needs no author or content.
            posts.UnPublish(new Label { Name = "News", Post = new Post { Title = "Draft two" } }).Wait();
            var ids = posts.Get().Result.Select(x => x.Post.PostId).ToList();
            Assert.All(posts.Get().Result, x => Assert.True(x.Post.IsDraft));

            posts.Publish(ids[0]).Wait();
            Assert.False(posts.Get(ids[0]).Result.Post.IsDraft);
            posts.Publish(ids).Wait();
            Assert.All(posts.Get().Result, x => Assert.False(x.Post.IsDraft));
            posts.UnPublish(ids[1]).Wait();
            Assert.True(posts.Get(ids[1]).Result.Post.IsDraft);
            posts.UnPublish(ids).Wait();
            Assert.All(posts.Get().Result, x => Assert.True(x.Post.IsDraft));
        }

        [Fact]
        public void UpdateAndRenameLabel()
        {
            using var blog = new Blog();
            var posts = new PostService(blog.Configuration);
            posts.Publish("News", "Ann", "One", "a").Wait();
            posts.Publish("News", "Ann", "Two", "b").Wait();
            var ids = posts.Get().Result.Select(x => x.Post.PostId).ToList();

            // The arguments are id, label name, title, content, author and draft flag, and all of
            // them are replaced.
            posts.Update(ids[0], "Sport", "One!", "new", "Cid", true).Wait();
            var updated = posts.Get(ids[0]).Result;
            Assert.Equal(("Sport", "One!", "new", "Cid", true), (updated.Name, updated.Post.Title, updated.Post.Content, updated.Post.Author, updated.Post.IsDraft));
            posts.Update(new Label { Name = "Misc", Post = new Post { PostId = ids[1], Title = "Two!", Content = "c", Author = "Dee" } }).Wait();
            Assert.Equal("Two!", posts.Get(ids[1]).Result.Post.Title);

            posts.UpdateLabelName(ids[0], "Life").Wait();
            Assert.Equal("Life", posts.Get(ids[0]).Result.Name);
            // The list overload renames the label of every given post.
            posts.UpdateLabelName(ids, "All").Wait();
            Assert.All(posts.Get().Result, x => Assert.Equal("All", x.Name));
        }

        [Fact]
        public void DeleteTakesTheCommentsAlong()
        {
            using var blog = new Blog();
            var posts = new PostService(blog.Configuration);
            var comments = new CommentService(blog.Configuration);
            for (int i = 0; i < 3; i++) posts.Publish("News", "Ann", "Post " + i, "x").Wait();
            var ids = posts.Get().Result.Select(x => x.Post.PostId).ToList();
            comments.Add(ids[0], "Bob", "Nice").Wait();
            comments.Add(ids[1], "Bob", "Great").Wait();

            // Deleting the first post removes only its own comment, so the second post's comment
            // remains. Deleting the rest also covers a post that has no comments.
            posts.Delete(ids[0]).Wait();
            Assert.Null(posts.Get(ids[0]).Result);
            Assert.Single(comments.Get().Result);
            posts.Delete(ids.Skip(1)).Wait();
            Assert.Empty(posts.Get().Result);
            Assert.Empty(comments.Get().Result);
        }

        [Fact]
        public void UnknownIdGivesPostNotFound()
        {
            using var blog = new Blog();
            var posts = new PostService(blog.Configuration);
            // The calls are not waited on, so PostNotFound must be thrown before a Task is
            // returned.
            Assert.Throws<PostNotFound>(() => { posts.Delete("nope"); });
            Assert.Throws<PostNotFound>(() => { posts.Publish("nope"); });
            Assert.Throws<PostNotFound>(() => { posts.UnPublish("nope"); });
            Assert.Throws<PostNotFound>(() => { posts.Update("nope", "L", "T", "C", "A", false); });
            Assert.Throws<PostNotFound>(() => { posts.UpdateLabelName("nope", "L"); });
        }

        [Fact]
        public void SearchByDayAndTitle()
        {
            using var blog = new Blog();
            var posts = new PostService(blog.Configuration);
            posts.Publish("News", "Ann", "Summer Holiday", "x").Wait();
            posts.Publish("News", "Ann", "Winter", "x").Wait();

            // Date search matches posts created the same day, and the previous day finds none.
            // Title search ignores case and matches a substring.
            Assert.Equal(2, posts.Search(DateTime.Now).Result.Count());
            Assert.Empty(posts.Search(DateTime.Now.AddDays(-1)).Result);
            Assert.Equal("Summer Holiday", posts.Search("holiday").Result.Single().Post.Title);
        }

        [Fact]
        public void PagingWalksElevenPostsFiveAPage()
        {
            using var blog = new Blog();
            var posts = new PostService(blog.Configuration);
            for (int i = 1; i <= 11; i++) posts.Publish("News", "Ann", "Post " + i, "x").Wait();
            Func<Label, bool> all = x => true;
            IEnumerable<string> Titles(IEnumerable<Label> labels) => labels.Select(x => x.Post.Title);

            // Eleven posts at five per page give pages 1 to 3. NextPost(n) returns page n in
            // publication order, so page 3 holds only the eleventh post. PrevPost(n) returns page
            // n minus 1, so page 3 gives posts 6 to 10.
            Assert.Equal(new[] { 1, 2, 3 }, posts.GetPageNumber(5, all).Result);
            Assert.Equal(new[] { "Post 1", "Post 2", "Post 3", "Post 4", "Post 5" }, Titles(posts.NextPost(1, 5, all).Result));
            Assert.Equal(new[] { "Post 6", "Post 7", "Post 8", "Post 9", "Post 10" }, Titles(posts.NextPost(2, 5, all).Result));
            Assert.Equal(new[] { "Post 11" }, Titles(posts.NextPost(3, 5, all).Result));
            Assert.Equal(new[] { "Post 6", "Post 7", "Post 8", "Post 9", "Post 10" }, Titles(posts.PrevPost(3, 5, all).Result));
            Assert.Equal(new[] { "Post 1", "Post 2", "Post 3", "Post 4", "Post 5" }, Titles(posts.PrevPost(2, 5, all).Result));
            // A filter that matches nothing gives empty pages in both directions.
            Assert.Empty(posts.NextPost(2, 5, x => false).Result.Concat(posts.PrevPost(2, 5, x => false).Result));
        }

        [Fact]
        public void EventsFire()
        {
            using var blog = new Blog();
            var posts = new PostService(blog.Configuration);
            var fired = new List<string>();
            posts.OnPublish += (s, e) => fired.Add("publish " + e.Value.Post.Title);
            posts.OnUnPublish += (s, e) => fired.Add("unpublish " + e.Value.Post.Title);
            posts.OnUpdate += (s, e) => fired.Add("update " + e.Value.Post.Title);
            posts.OnDelete += (s, e) => fired.Add("delete " + e.Value.Post.Title);
            posts.Publish("News", "Ann", "A", "x").Wait();
            var id = posts.Get().Result.Single().Post.PostId;
            posts.UnPublish(id).Wait();
            posts.Update(id, "News", "B", "x", "Ann", false).Wait();
            posts.Delete(id).Wait();
            // The event arguments carry the Label as it is at that moment, so the update and
            // delete entries show the new title "B".
            Assert.Equal(new[] { "publish A", "unpublish A", "update B", "delete B" }, fired);
        }
    }
}
