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
            posts.Publish("News", "Ann", "Hello", "<p>First</p>").Wait();

            var label = Assert.Single(posts.Get().Result);
            Assert.Equal("News", label.Name);
            Assert.Equal("Hello", label.Post.Title);
            Assert.False(label.Post.IsDraft);
        }
    }
}
