/*
 * A page contract covering publish, unpublish, update, delete, lookup and search, with events for
 * each change. Most operations accept a single id, a list of ids or a Page object.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PelvoNia.BloggerDotCore.Interface
{
    public interface IPageService : IDisposable
    {
        event BlogEventHandler<Page> OnPublish;
        event BlogEventHandler<Page> OnUpdate;
        event BlogEventHandler<Page> OnDelete;
        event BlogEventHandler<Page> OnUnPublish;
        Task Publish(string PageName, string Content);
        Task Publish(Page Page);
        Task Publish(string PageId);
        Task Publish(IEnumerable<string> PageIds);
        /// <summary>
        /// UnPublish with a capital P and Unpublish with a lower-case p are separate method groups,
        /// because C# is case-sensitive.
        /// </summary>
        Task UnPublish(string PageName, string Content);
        Task Unpublish(Page Page);
        Task Delete(string PageId);
        Task Delete(IEnumerable<string> PageIds);
        Task Update(string PageId, string Title, string Content, bool isDraft);
        Task Update(Page Page);
        Task Unpublish(string PageId);
        Task Unpublish(IEnumerable<string> PageIds);
        Task<IEnumerable<Page>> Get();
        /// <summary>
        /// The filter is a Func delegate, not an expression tree, so a LINQ provider such as EF
        /// Core cannot translate it into SQL.
        /// </summary>
        Task<IEnumerable<Page>> Get(Func<Page,bool> Expression);
        Task<Page> Get(string PageId);
        Task<IEnumerable<Page>> Search(DateTime dateTime);
        Task<IEnumerable<Page>> Search(string PageName);

        /// <summary>
        /// This hides IDisposable.Dispose; one public Dispose implements both.
        /// </summary>
        new void Dispose();
    }
}
