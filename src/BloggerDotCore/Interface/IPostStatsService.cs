/*
 * Records post views as PostStats and reads them back, either all of them, by post id or by date.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PelvoNia.BloggerDotCore.Interface
{
    public interface IPostStatsService : IDisposable
    {
        public Task Add(PostStats postStats);
        public Task Add(string PostId);
        public Task<IEnumerable<PostStats>> GetPostStats();
        public Task<IEnumerable<PostStats>> GetPostStats(string postId);
        public Task<IEnumerable<PostStats>> GetPostStats(DateTime dateTime);

    }
}
