using PelvoNia.BloggerDotCore.Data;
using PelvoNia.BloggerDotCore.Interface;
using PelvoNia.Extension;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PelvoNia.BloggerDotCore.Service
{
    /// <summary>
    /// Represent a page service.
    /// </summary>
    public class PageService : IPageService, IDisposable
    {
        /// <summary>
        /// Represent database context.
        /// </summary>
        private Database Database;

        /// <summary>
        /// Represent cache key.
        /// </summary>
        internal const string CacheKey = "_PageEntry";

        /// <summary>
        /// Occur when a page is publish.
        /// </summary>
        public event BlogEventHandler<Page> OnPublish;

        /// <summary>
        /// Occur when a page is updated.
        /// </summary>
        public event BlogEventHandler<Page> OnUpdate;

        /// <summary>
        /// Occur when a page is deleted.
        /// </summary>
        public event BlogEventHandler<Page> OnDelete;

        /// <summary>
        /// Occur when a page is unpulished.
        /// </summary>
        public event BlogEventHandler<Page> OnUnPublish;


        /// <summary>
        /// Initialize page service.
        /// </summary>

        public PageService(IConfiguration configuration)
        {
            // The context is shared through the configuration, so disposing this service disposes
            // it for every holder.
            Database = configuration.Database;
        }

        /// <summary>
        /// Validate object.
        /// </summary>
        /// <param name="obj">Object</param>
        private void ValidateNullObject(object obj)
        {
            if (obj is null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
        }

        /// <summary>
        /// Delete a particular static page.
        /// </summary>
        /// <param name="PageId">Page id.</param>
        /// <returns>Awaitable task.</returns>
        public Task Delete(string PageId)
        {
            ValidateNullObject(PageId);
            // Deletion matches PageId only and ignores the stamp, so tampered pages can still be
            // deleted.
            var page = Database.Page.FirstOrDefault(x => x.PageId.Equals(PageId));
            if (page != null)
            {
                Database.Page.Remove(page);
            }
            else
            {
                // Throws before SaveChanges, so nothing is removed for a missing id.
                throw new PageNotFound(PageId);
            }
            Database.SaveChanges();
            // The delete event is raised only after the change is saved.
            OnDeletePost(page);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Delete particular static pages.
        /// </summary>
        /// <param name="PageIds">Page ids.</param>
        /// <returns>Awaitable task.</returns>
        public Task Delete(IEnumerable<string> PageIds)
        {
            ValidateNullObject(PageIds);
            foreach (string PageId in PageIds)
            {
                // Each id is saved on its own; a missing id throws and leaves earlier deletions
                // committed.
                Delete(PageId).Wait();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Release unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Database.Dispose();
        }

        /// <summary>
        /// Retrieve all pages.
        /// </summary>
        /// <returns>List of pages.</returns>
        public Task<IEnumerable<Page>> Get()
        {
            // Pages with a non-positive Id or a stamp that does not match their fields are
            // excluded.
            var pages = Database.Page.AsEnumerable().Where(x => x.Id > 0 && x.VerifyHash(x.SecurityStamp));
            return Task.FromResult(pages);
        }

        /// <summary>
        /// Returns list of page based on expression.
        /// </summary>
        /// <param name="Expression">Expression.</param>
        /// <returns>List of pages.</returns>
        public Task<IEnumerable<Page>> Get(Func<Page, bool> Expression)
        {
            // No stamp check is applied here; the caller's predicate alone decides which pages are
            // returned.
            var pages = Database.Page.AsEnumerable().Where(Expression);
            return Task.FromResult(pages);
        }

        /// <summary>
        /// Returns static page.
        /// </summary>
        /// <param name="PageId">Static page id.</param>
        /// <returns>Static page.</returns>
        public Task<Page> Get(string PageId)
        {
            ValidateNullObject(PageId);
            // A page whose stamp fails verification is returned as null, the same as a missing
            // page.
            var page = Database.Page.AsEnumerable().FirstOrDefault(x => x.PageId.Equals(PageId) && x.VerifyHash(x.SecurityStamp));
            return Task.FromResult(page);
        }

        /// <summary>
        /// Publish a new static page to the blogs.
        /// </summary>
        /// <param name="PageName">Static page name.</param>
        /// <param name="Content">Static page content.</param>
        /// <returns>Awaitable task.</returns>
        public Task Publish(string PageName, string Content)
        {
            Page page = new Page { Title = PageName, Content = Content };
            Publish(page).Wait();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Publish a new static page to the blogs.
        /// </summary>
        /// <param name="Page">Static page.</param>
        /// <returns>Awaitable task.</returns>
        public Task Publish(Page Page)
        {
            ValidateNullObject(Page);
            // Always creates a new page with a new id; any PageId on the passed object is
            // overwritten.
            Page.PageId = Guid.NewGuid().ToString();
            Page.IsDraft = false;
            Page.PageDate = DateTime.Now;
            // A blank or whitespace title becomes "Untitle" before hashing.
            Page.Title = string.IsNullOrWhiteSpace(Page.Title) ? "Untitle" : Page.Title;
            // The stamp is computed after every field is set, so the stored hash matches the
            // stored row.
            Page.SecurityStamp = Page.HashValue();
            Database.Page.Add(Page);
            Database.SaveChanges();
            OnPulishPost(Page);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Publish a particular static page.
        /// </summary>
        /// <param name="PageId">Static page id.</param>
        /// <returns>Awaitable task.</returns>
        public Task Publish(string PageId)
        {
            ValidateNullObject(PageId);
            // Republishing requires a valid stamp, so a tampered page reports PageNotFound.
            var oldpage = Database.Page.AsEnumerable().FirstOrDefault(x => x.PageId.Equals(PageId) && x.VerifyHash(x.SecurityStamp));

            if (oldpage != null)
            {
                oldpage.IsDraft = false;
                // The stamp is recomputed because IsDraft changed; without this, the page would
                // fail verification afterwards.
                oldpage.SecurityStamp = oldpage.HashValue();
                Database.Page.Update(oldpage);
            }
            else
            {
                throw new PageNotFound(PageId);
            }

            Database.SaveChanges();
            OnPulishPost(oldpage);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Publish a particular static pages.
        /// </summary>
        /// <param name="PageIds">Static page ids.</param>
        /// <returns>Awaitable task.</returns>
        public Task Publish(IEnumerable<string> PageIds)
        {
            ValidateNullObject(PageIds);
            foreach (var page in PageIds)
            {
                // Ids are published one by one; the first missing id throws and stops the rest,
                // keeping those already saved.
                Publish(page).Wait();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Search for static pages at a particular date.
        /// </summary>
        /// <param name="dateTime">Date.</param>
        /// <returns>List of static pages.</returns>
        public Task<IEnumerable<Page>> Search(DateTime dateTime)
        {
            // Matches the calendar date only, ignoring time of day, and keeps only pages with a
            // valid stamp.
            IEnumerable<Page> pages = Database.Page.AsEnumerable().Where(x => x.PageDate.Month.Equals(dateTime.Month)
                        && x.PageDate.Day.Equals(dateTime.Day) && x.PageDate.Year.Equals(dateTime.Year) && x.VerifyHash(x.SecurityStamp));
            return Task.FromResult(pages);
        }

        /// <summary>
        /// Search for a static page.
        /// </summary>
        /// <param name="PageName">Static page name.</param>
        /// <returns>List of page.</returns>
        public Task<IEnumerable<Page>> Search(string PageName)
        {
            // ToLower is culture-sensitive; a null PageName or page title throws here.
            IEnumerable<Page> pages = Database.Page.AsEnumerable().Where(x => x.Title.ToLower().Contains(PageName.ToLower()) && x.VerifyHash(x.SecurityStamp));
            return Task.FromResult(pages);
        }

        /// <summary>
        /// Unpublish a new static page to the blogs.
        /// </summary>
        /// <param name="PageName">Static page name.</param>
        /// <param name="Content">Static page content.</param>
        /// <returns>Awaitable task.</returns>
        public Task UnPublish(string PageName, string Content)
        {
            Page page = new Page { Title = PageName, Content = Content };
            Unpublish(page).Wait();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Unpublish a new static page to the blogs.
        /// </summary>
        /// <param name="Page">Static page.</param>
        /// <returns>Awaitable task.</returns>
        public Task Unpublish(Page Page)
        {
            ValidateNullObject(Page);
            // Like Publish(Page), this adds a new row, here stored as a draft, instead of changing
            // an existing page.
            Page.PageId = Guid.NewGuid().ToString();
            Page.IsDraft = true;
            Page.PageDate = DateTime.Now;
            Page.Title = string.IsNullOrWhiteSpace(Page.Title) ? "Untitle" : Page.Title;
            Page.SecurityStamp = Page.HashValue();
            Database.Page.Add(Page);
            Database.SaveChanges();
            OnUnPulishPost(Page);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Unpublish a particular static page.
        /// </summary>
        /// <param name="PageId">Static page id.</param>
        /// <returns>Awaitable task.</returns>
        public Task Unpublish(string PageId)
        {
            ValidateNullObject(PageId);
            // As in Publish(string), a tampered page reports PageNotFound.
            var oldpage = Database.Page.AsEnumerable().FirstOrDefault(x => x.PageId.Equals(PageId) && x.VerifyHash(x.SecurityStamp));
            if (oldpage != null)
            {
                oldpage.IsDraft = true;
                oldpage.SecurityStamp = oldpage.HashValue();
                Database.Page.Update(oldpage);
            }
            else
            {
                throw new PageNotFound(PageId);
            }
            Database.SaveChanges();
            OnUnPulishPost(oldpage);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Unpublish a particular static pages.
        /// </summary>
        /// <param name="PageIds">Static page ids.</param>
        /// <returns>Awaitable task.</returns>
        public Task Unpublish(IEnumerable<string> PageIds)
        {
            ValidateNullObject(PageIds);
            foreach (var page in PageIds)
            {
                Unpublish(page).Wait();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Update a particular static page.
        /// </summary>
        /// <param name="PageId">Static page id.</param>
        /// <param name="Title">Static page title.</param>
        /// <param name="Content">Static page content.</param>
        /// <param name="isDraft">Is static page a draft.</param>
        /// <returns>Awaitable task.</returns>
        public Task Update(string PageId, string Title, string Content, bool isDraft)
        {
            // Builds a detached Page only to carry the new values; the stored row is looked up by
            // PageId.
            Page page = new Page { Title = Title, PageId = PageId, Content = Content, IsDraft = isDraft };
            Update(page).Wait();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Udpate a particular static page.
        /// </summary>
        /// <param name="Page">Static page.</param>
        /// <returns>Awaitable task.</returns>
        public Task Update(Page Page)
        {
            // Only the PageId is null-checked; a null Page throws NullReferenceException first.
            ValidateNullObject(Page.PageId);
            // The stamp is not checked, and recomputing it below makes a tampered row valid again.
            var oldpage = Database.Page.AsEnumerable().FirstOrDefault(x => x.PageId.Equals(Page.PageId));
            if (oldpage != null)
            {
                oldpage.Title = Page.Title;
                oldpage.Content = Page.Content;
                oldpage.PageDate = DateTime.Now;
                oldpage.IsDraft = Page.IsDraft;
                // Title, content, date and draft flag change first, then the stamp is recomputed
                // over them.
                oldpage.SecurityStamp = oldpage.HashValue();
                Database.Update(oldpage);
            }
            else
            {
                throw new PageNotFound(Page.PageId);
            }
            Database.SaveChanges();
            OnUpdatePost(oldpage);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Fire when a page is publish.
        /// </summary>
        /// <param name="page">Page.</param>
        private void OnPulishPost(Page page)
        {
            OnPublish?.Invoke(this, new BlogEventArgs<Page>(page));
        }

        /// <summary>
        /// Fire when a page is unpublish.
        /// </summary>
        /// <param name="page">Page.</param>
        private void OnUnPulishPost(Page page)
        {
            OnUnPublish?.Invoke(this, new BlogEventArgs<Page>(page));
        }

        /// <summary>
        /// Fire when a page is updated.
        /// </summary>
        /// <param name="page">Page.</param>
        private void OnUpdatePost(Page page)
        {
            OnUpdate?.Invoke(this, new BlogEventArgs<Page>(page));
        }

        /// <summary>
        /// Fire when a page is deleted.
        /// </summary>
        /// <param name="page">Page.</param>
        private void OnDeletePost(Page page)
        {
            OnDelete?.Invoke(this, new BlogEventArgs<Page>(page));
        }
    }
}
