/*
 * A contract for blog posts, which are handled as Label objects. It covers publishing new or
 * stored posts, unpublishing, updating, deleting, relabeling, lookup and search. It also covers
 * posting to a Facebook page and page-by-page navigation filtered by a predicate. Publish, update,
 * delete and unpublish each raise an event that carries a Label.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PelvoNia.BloggerDotCore.Interface
{
    /// <summary>
    /// Interface for Post Service
    /// </summary>
    public interface IPostService : IDisposable
    {
        /// <summary>
        /// Every event payload is a Label, not a Post.
        /// </summary>
        event BlogEventHandler<Label> OnPublish;
        event BlogEventHandler<Label> OnUpdate;
        event BlogEventHandler<Label> OnDelete;
        event BlogEventHandler<Label> OnUnPublish;

        /// <summary>
        /// Create as new post
        /// </summary>
        /// <param name="LabelName"></param>
        /// <param name="Author"></param>
        /// <param name="Title"></param>
        /// <param name="Content"></param>
        /// <returns></returns>
        Task Publish(string LabelName, string Author, string Title, string Content);
        /// <summary>
        /// Publish and UnPublish both offer overloads that take a Label, four strings, one id or
        /// several ids.
        /// </summary>
        Task Publish(Label Label);
        /// <summary>
        /// Publish the unpublished post here.
        /// </summary>
        /// <param name="PostId"></param>
        /// <returns></returns>
        Task Publish(string PostId);
        Task Publish(IEnumerable<string> PostId);
        Task UnPublish(Label Label);
        Task UnPublish(string LabelName, string Author, string Title, string Content);
        Task Delete(string PostId);
        Task Delete(IEnumerable<string> PostIds);
        /// <summary>
        /// Unlike the four-string Publish, this Update takes the id first and a trailing isDraft
        /// flag.
        /// </summary>
        Task Update(string PostId, string LabelName, string Title, string Content, string Author, bool isDraft);
        Task Update(Label Label);
        Task UnPublish(string Postid);
        Task UnPublish(IEnumerable<string> PostId);

        Task UpdateLabelName(string PostId, string LabelName);
        Task UpdateLabelName(IEnumerable<string> PostIds, string LabelName);
        Task<IEnumerable<Label>> Get();
        /// <summary>
        /// The filter is a Func delegate, not an expression tree, so a LINQ provider cannot turn it
        /// into SQL.
        /// </summary>
        Task<IEnumerable<Label>> Get(Func<Label, bool> Expression);
        Task<Label> Get(string PostId);
        Task<IEnumerable<Label>> Search(DateTime dateTime);
        Task<IEnumerable<Label>> Search(string PostTitle);

        Task PublishToFacebookPage(string PageId, string UserToken, string Message, string Url);

        /// <summary>
        /// GetPageNumber, NextPost and PrevPost share the totalCountPerPage paging size, and each
        /// takes its own Func predicate to select posts.
        /// </summary>
        Task<IEnumerable<int>> GetPageNumber(int totalCountPerPage, Func<Label, bool> Countexpression);
        Task<IEnumerable<Label>> NextPost(int pageNumber, int totalCountPerPage, Func<Label, bool> NextExpression);

        Task<IEnumerable<Label>> PrevPost(int pageNumber, int totalCountPerPage, Func<Label, bool> PrevExpression);
    }
}
