/*
 * Tests CommentService on two published posts: adding comments by post id and by Comment object,
 * listing them by post, searching by date, and deleting them singly and in a batch, with the
 * publish and delete events checked along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelvoNia.BloggerDotCore;
using PelvoNia.BloggerDotCore.Service;
using Xunit;

namespace PelvoNia.Tests
{
    public class CommentServiceTests
    {
        [Fact]
        public void CommentsAreAddedListedSearchedAndDeleted()
        {
            using var blog = new Blog();
            var posts = new PostService(blog.Configuration);
            var comments = new CommentService(blog.Configuration);
            var fired = new List<string>();
            comments.OnPublish += (s, e) => fired.Add("publish " + e.Value.Name);
            comments.OnDelete += (s, e) => fired.Add("delete " + e.Value.Name);
            posts.Publish("News", "Ann", "One", "x").Wait();
            posts.Publish("News", "Ann", "Two", "x").Wait();
            var postIds = posts.Get().Result.Select(x => x.Post.PostId).ToList();

            comments.Add(postIds[0], "Bob", "Nice").Wait();
            comments.Add(new Comment { Name = "Cid", Content = "Hm", Post = posts.Get(postIds[1]).Result.Post }).Wait();
            comments.Add(postIds[1], "Dee", "Yes").Wait();

            Assert.Equal(3, comments.Get().Result.Count());
            Assert.Equal("Nice", comments.Get(postIds[0]).Result.Single().Content);
            Assert.Equal(new[] { "Cid", "Dee" }, comments.Get(postIds[1]).Result.Select(x => x.Name).OrderBy(x => x));
            // All three comments are dated today, so a search for yesterday finds none.
            Assert.Equal(3, comments.Search(DateTime.Now).Result.Count());
            Assert.Empty(comments.Search(DateTime.Now.AddDays(-1)).Result);

            var bob = comments.Get(postIds[0]).Result.Single();
            // Giving the wrong post id throws CommentNotFound straight from the call, before any
            // task is returned.
            Assert.Throws<CommentNotFound>(() => { comments.Delete(bob.CommentId, postIds[1]); });
            comments.Delete(bob.CommentId, postIds[0]).Wait();
            var rest = comments.Get(postIds[1]).Result.ToList();
            // The batch delete takes the comment ids and their post ids as two parallel sequences.
            comments.Delete(rest.Select(x => x.CommentId), rest.Select(x => x.Post.PostId)).Wait();
            Assert.Empty(comments.Get().Result);
            // Three publishes, then Bob's delete; the batch adds two more deletes in an order not
            // checked, making six events.
            Assert.Equal(new[] { "publish Bob", "publish Cid", "publish Dee", "delete Bob" }, fired.Take(4));
            Assert.Equal(6, fired.Count);
        }
    }
}
