/*
 * Keeps one PostStats row per post view in the Database that the configuration supplies, and reads
 * the rows back. Add commits each row with SaveChanges straight away. Each GetPostStats overload
 * returns an unrun query wrapped in a finished task, so rows are fetched only when enumerated.
 * Enumeration must come before Dispose, which disposes the Database shared through the
 * configuration with other services.
 */
using PelvoNia.BloggerDotCore.Data;
using PelvoNia.BloggerDotCore.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PelvoNia.BloggerDotCore.Service
{
    /// <summary>
    /// Post view statistics: one PostStats row per recorded view.
    /// </summary>
    public class PostStatsService : IPostStatsService, IDisposable
    {
        private Database Database;

        public PostStatsService(IConfiguration configuration)
        {
            Database = configuration.Database;
        }

        public Task Add(PostStats postStats)
        {
            Database.PostStats.Add(postStats);
            Database.SaveChanges();
            return Task.CompletedTask;
        }

        public Task Add(string PostId)
        {
            // ViewDate is the local clock time of the call.
            return Add(new PostStats { PostId = PostId, ViewDate = DateTime.Now });
        }

        public Task<IEnumerable<PostStats>> GetPostStats()
        {
            IEnumerable<PostStats> stats = Database.PostStats.Where(x => x.Id > 0);
            return Task.FromResult(stats);
        }

        public Task<IEnumerable<PostStats>> GetPostStats(string postId)
        {
            IEnumerable<PostStats> stats = Database.PostStats.Where(x => x.PostId.Equals(postId));
            return Task.FromResult(stats);
        }

        public Task<IEnumerable<PostStats>> GetPostStats(DateTime dateTime)
        {
            // A view counts when its day, month and year equal those of dateTime, whatever the
            // time of day.
            IEnumerable<PostStats> stats = Database.PostStats.Where(x => x.ViewDate.Day.Equals(dateTime.Day) && x.ViewDate.Month.Equals(dateTime.Month) && x.ViewDate.Year.Equals(dateTime.Year));
            return Task.FromResult(stats);
        }

        public void Dispose()
        {
            Database.Dispose();
        }
    }
}
