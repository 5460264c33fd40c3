/*
 * Records page views as PageStats rows in the Database taken from the configuration and reads them
 * back. Add saves each row at once. The GetPostStats overloads return queries that have not run
 * yet, inside completed tasks, so the database is read only when the caller enumerates. That must
 * happen before Dispose, which disposes the same Database that the configuration and other
 * services hold.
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
    /// Page view statistics: one PageStats row per recorded view.
    /// </summary>
    public class PageStatsService : IPageStatsService, IDisposable
    {
        private Database Database;

        public PageStatsService(IConfiguration configuration)
        {
            Database = configuration.Database;
        }

        public Task Add(PageStats pageStats)
        {
            Database.PageStats.Add(pageStats);
            Database.SaveChanges();
            return Task.CompletedTask;
        }

        public Task Add(string pageId)
        {
            // Stamps the view with the local time from DateTime.Now.
            return Add(new PageStats { PageId = pageId, ViewDate = DateTime.Now });
        }

        public Task<IEnumerable<PageStats>> GetPostStats()
        {
            IEnumerable<PageStats> stats = Database.PageStats.Where(x => x.Id > 0);
            return Task.FromResult(stats);
        }

        public Task<IEnumerable<PageStats>> GetPostStats(string pageId)
        {
            IEnumerable<PageStats> stats = Database.PageStats.Where(x => x.PageId.Equals(pageId));
            return Task.FromResult(stats);
        }

        public Task<IEnumerable<PageStats>> GetPostStats(DateTime dateTime)
        {
            // Matches any view on the same calendar day, ignoring the time of day in dateTime.
            IEnumerable<PageStats> stats = Database.PageStats.Where(x => x.ViewDate.Day.Equals(dateTime.Day) && x.ViewDate.Month.Equals(dateTime.Month) && x.ViewDate.Year.Equals(dateTime.Year));
            return Task.FromResult(stats);
        }

        public void Dispose()
        {
            Database.Dispose();
        }
    }
}
