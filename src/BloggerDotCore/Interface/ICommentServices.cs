/*
 * A comment contract for adding, listing (all or by post), deleting, and searching by date, with
 * events on publish and delete.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PelvoNia.BloggerDotCore.Interface
{
    public interface ICommentServices : IDisposable
    {
        public event BlogEventHandler<Comment> OnPublish;
        public event BlogEventHandler<Comment> OnDelete;

        Task Add(Comment comment);
        Task Add(string PostId, string Name, string Content);
        Task<IEnumerable<Comment>> Get();
        Task<IEnumerable<Comment>> Get(string PostId);
        Task Delete(string CommentId, string PostId);
        /// <summary>
        /// Takes comment ids and post ids as two separate sequences.
        /// </summary>
        Task Delete(IEnumerable<string> CommentIds, IEnumerable<string> PostIds);
        Task<IEnumerable<Comment>> Search(DateTime dateTime);
         /// <summary>
         /// This redeclares Dispose with new and hides IDisposable.Dispose. One public Dispose
         /// method implements both.
         /// </summary>
         new void Dispose();

    }
}
