/*
 * Records page views as PageStats and reads them back, either all, by page id or by date.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelvoNia.BloggerDotCore.Interface
{
    public interface IPageStatsService : IDisposable
    {
        public Task Add(PageStats pageStats);
        public Task Add(string pageId);
        /// <summary>
        /// The method is named GetPostStats, yet it returns PageStats.
        /// </summary>
        public Task<IEnumerable<PageStats>> GetPostStats();
        public Task<IEnumerable<PageStats>> GetPostStats(string pageId);
        public Task<IEnumerable<PageStats>> GetPostStats(DateTime dateTime);

    }
}
