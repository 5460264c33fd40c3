/*
 * Checks StatisticsService and PostService against a local web service whose address and user
 * token come from the environment. Both services read their endpoint from static fields set here,
 * so the values stay in place for other code in the same process.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using PelvoNia.BloggerDotCore.Service;
using Xunit;

namespace PelvoNia.Tests
{
    /// <summary>
    /// Runs against stubs/WebServices, which tests/run.sh starts at PELVONIA_WEB_SERVICES with the user token PELVONIA_USER_TOKEN.
    /// </summary>
    public class WebServiceTests
    {
        /// <summary>
        /// A missing address throws while the class is first used, failing every test in it.
        /// </summary>
        private static readonly string Address = Environment.GetEnvironmentVariable("PELVONIA_WEB_SERVICES") ?? throw new InvalidOperationException("PELVONIA_WEB_SERVICES is not set: run tests/run.sh");
        private static readonly string UserToken = Environment.GetEnvironmentVariable("PELVONIA_USER_TOKEN");

        [Fact]
        public void StatisticsGivesTheCallersAddress()
        {
            StatisticsService.Url = Address + "/json";
            // The caller is local, so the reported address is 127.0.0.1.
            Assert.Equal("127.0.0.1", StatisticsService.GetStatistics().IpAddress);
        }

        [Fact]
        public void PostIsPublishedToAFacebookPage()
        {
            using var blog = new Blog();
            PostService.GraphUrl = Address;
            var posts = new PostService(blog.Configuration);
            // Message and link contain &, # and ?, so the feed read back is expected to hold them
            // unchanged.
            var published = posts.PublishToFacebookPage("1234", UserToken, "Tea & cake #baking", "http://blog.test/?a=1&b=2");
            Assert.True(published.IsCompletedSuccessfully);
            var feed = JObject.Parse(new HttpClient().GetStringAsync($"{Address}/1234/feed?access_token={UserToken}").Result)["data"][0];
            Assert.Equal(("Tea & cake #baking", "http://blog.test/?a=1&b=2"), ((string)feed["message"], (string)feed["link"]));

            // A rejected token faults the task, and the inner exception carries the service's
            // error text.
            var refused = posts.PublishToFacebookPage("1234", "wrong-token", "New post", "http://blog.test/post/1");
            Assert.True(refused.IsFaulted);
            Assert.Contains("Invalid OAuth access token", refused.Exception.InnerException.Message);
        }
    }
}
