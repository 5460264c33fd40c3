using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using PelvoNia.BloggerDotCore.Data;
using PelvoNia.BloggerDotCore.Interface;
using PelvoNia.Extension;
using PelvoNia.Utility;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using Microsoft.Data.SqlClient;

namespace PelvoNia.BloggerDotCore.Service
{
    /// <summary>
    /// Keeps each post and its label together: every read joins Label to Post, and most reads keep
    /// only rows whose stored SecurityStamp still matches a fresh hash, so rows edited outside this
    /// service drop out of the results.
    /// </summary>
    public class PostService : IPostService, IDisposable
    {
        /// <summary>
        /// Db.
        /// </summary>
        Database Database;

        /// <summary>
        /// The cache key.
        /// </summary>
        internal const string CacheKey = "_LabelEntry";

        /// <summary>
        /// The Graph API address that the Facebook page calls go to.
        /// </summary>
        public static string GraphUrl = "https://graph.facebook.com";

        /// <summary>
        /// Gets or sets the on publish.
        /// </summary>
        /// <value>The on publish.</value>
        public event BlogEventHandler<Label> OnPublish;

        /// <summary>
        /// Gets or sets the on update.
        /// </summary>
        /// <value>The on update.</value>
        public event BlogEventHandler<Label> OnUpdate;

        /// <summary>
        /// Gets or sets the on delete.
        /// </summary>
        /// <value>The on delete.</value>
        public event BlogEventHandler<Label> OnDelete;

        /// <summary>
        /// Gets or sets called when on un publish.
        /// </summary>
        /// <value>The on un publish.</value>
        public event BlogEventHandler<Label> OnUnPublish;

        /// <summary>
        /// Initializes a new instance of the <see cref="PostService"/> class.
        /// </summary>
        /// <param name="configuration">Configuration.</param>
        public PostService(IConfiguration configuration)
        {
            // The service takes the shared context from the configuration and disposes it in
            // Dispose, so a second instance built from the same configuration sees a disposed
            // context afterwards.
            this.Database = configuration.Database;
        }

        /// <summary>
        /// Validates the null object.
        /// </summary>
        /// <param name="obj">Object.</param>
        private void ValidateNullObject(object obj)
        {
            // Value types are boxed here and so are never null, which makes the check a no-op for
            // DateTime arguments.
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
        }

        /// <summary>
        /// Removes the comment.
        /// </summary>
        /// <param name="comments">Comments.</param>
        private void RemoveComment(IEnumerable<Comment> comments)
        {
            // Only marks each comment for removal; nothing reaches the store until the caller runs
            // SaveChanges.
            foreach (var item in comments)
            {
                this.Database.Comment.Remove(item);
            }
        }

        #region Interface implementation
        /// <summary>
        /// Delete the specified PostId.
        /// </summary>
        /// <returns>The delete.</returns>
        /// <param name="PostId">Post identifier.</param>
        public Task Delete(string PostId)
        {
            this.ValidateNullObject(PostId);
            // This lookup does not check the hash, so a post whose stamp no longer matches can
            // still be deleted.
            Label Label = this.Database.Label.Include(x => x.Post).FirstOrDefault(x => x.Post.PostId.Equals(PostId));

            // Where returns a query object, never null, so in practice the first branch always
            // runs and the second is unreachable.
            IEnumerable<Comment> Comments = this.Database.Comment.Where(x => x.Post.PostId.Equals(PostId));

            // The branch is chosen on the label alone; a missing label throws PostNotFound before
            // anything is saved.
            if (Label != null && Comments != null)
            {
                this.Database.Label.Remove(Label);

                this.Database.Post.Remove(Label.Post);

                this.RemoveComment(Comments);
            }
            else if (Label != null && Comments == null)
            {
                this.Database.Label.Remove(Label);

                this.Database.Post.Remove(Label.Post);
            }
            else
            {
                throw new PostNotFound(PostId);
            }

            // A single SaveChanges removes the label, post and comments together, and the delete
            // event fires only after it succeeds.
            this.Database.SaveChanges();
            this.OnDeletePost(Label);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Delete the specified PostIds.
        /// </summary>
        /// <returns>The delete.</returns>
        /// <param name="PostIds">Post identifiers.</param>
        public Task Delete(IEnumerable<string> PostIds)
        {
            this.ValidateNullObject(PostIds);
            // Ids are deleted one by one with their own save, so an unknown id throws partway and
            // leaves the earlier deletions committed.
            foreach (var item in PostIds)
            {
                this.Delete(item).Wait();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Get this instance.
        /// </summary>
        /// <returns>The get.</returns>
        public Task<IEnumerable<Label>> Get()
        {
            // AsEnumerable moves the filter into memory because VerifyHash cannot be turned into
            // SQL; every label and post is loaded first. Rows with Id 0 or below are left out.
            var Labels = this.Database.Label.Include(x => x.Post).AsEnumerable().Where(x => x.Id > 0 && SecurityUtilities.VerifyHash(x.Post, x.Post.SecurityStamp));

            return Task.FromResult(Labels);
        }

        /// <summary>
        /// Get the specified option.
        /// </summary>
        /// <returns>The get.</returns>
        /// <param name="Expression">Option.</param>
        public Task<IEnumerable<Label>> Get(Func<Label, bool> Expression)
        {
            // The caller's predicate runs in memory with no hash check, so tampered rows are
            // returned here.
            var Labels = this.Database.Label.Include(x => x.Post).AsEnumerable().Where(Expression);

            return Task.FromResult(Labels);
        }

        /// <summary>
        /// Get the specified PostId.
        /// </summary>
        /// <returns>The get.</returns>
        /// <param name="PostId">Post identifier.</param>
        public Task<Label> Get(string PostId)
        {
            this.ValidateNullObject(PostId);

            var result = this.Database.Label.Include(x => x.Post).AsEnumerable().FirstOrDefault(x => x.Post.PostId.Equals(PostId) && SecurityUtilities.VerifyHash(x.Post, x.Post.SecurityStamp));

            return Task.FromResult(result);
        }

        /// <summary>
        /// Publish the specified Post.
        /// </summary>
        /// <returns>The publish.</returns>
        /// <param name="Label">Post.</param>
        public Task Publish(Label Label)
        {
            this.ValidateNullObject(Label);

            // Any ids the caller set are replaced, so publishing the same object twice stores two
            // separate posts.
            Label.LabelId = Guid.NewGuid().ToString();

            Label.Post.IsDraft = false;

            Label.Post.PostId = Guid.NewGuid().ToString();

            Label.Post.PostedDate = DateTime.Now;

            // A blank or whitespace-only title is stored as "Untitle".
            Label.Post.Title = string.IsNullOrWhiteSpace(Label.Post.Title) ? "Untitle" : Label.Post.Title;

            // The stamp is computed last, after every field it covers has been set; changing a
            // field after this line makes the row fail verification on later reads.
            Label.Post.SecurityStamp = SecurityUtilities.HashValue(Label.Post);

            this.Database.Post.Add(Label.Post);

            this.Database.Label.Add(Label);

            this.Database.SaveChanges();

            this.OnPulishPost(Label);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Publish the specified LabelName, Author, Title and Content.
        /// </summary>
        /// <returns>The publish.</returns>
        /// <param name="LabelName">Label name.</param>
        /// <param name="Author">Author.</param>
        /// <param name="Title">Title.</param>
        /// <param name="Content">Content.</param>
        public Task Publish(string LabelName, string Author, string Title, string Content)
        {
            Label Label = new Label
            {
                Name = LabelName,
                Post = new Post
                {
                    Author = Author,
                    Title = Title,
                    Content = Content,
                }
            };

            // Blocks on the inner call, which already runs synchronously and returns a completed
            // task.
            this.Publish(Label).Wait();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Publish the specified PostId.
        /// </summary>
        /// <returns>The publish.</returns>
        /// <param name="PostId">Post identifier.</param>
        public Task Publish(string PostId)
        {
            this.ValidateNullObject(PostId);

            Label Post = this.Database.Label.Include(x => x.Post).AsEnumerable().FirstOrDefault(x => x.Post.PostId.Equals(PostId) && SecurityUtilities.VerifyHash(x.Post, x.Post.SecurityStamp));

            if (Post != null)
            {
                Post.Post.IsDraft = false;

                // Flipping IsDraft changes the hashed content, so the stamp must be recomputed
                // before saving or the post would no longer be found.
                Post.Post.SecurityStamp = SecurityUtilities.HashValue(Post.Post);

                this.Database.Label.Update(Post);

                this.Database.SaveChanges();

                this.OnPulishPost(Post);
            }
            else
            {
                throw new PostNotFound(PostId);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Publish the specified PostIds.
        /// </summary>
        /// <returns>The publish.</returns>
        /// <param name="PostIds">Post identifiers.</param>
        public Task Publish(IEnumerable<string> PostIds)
        {
            this.ValidateNullObject(PostIds);
            // Each id is published and saved separately, and the first id not found stops the
            // loop.
            foreach (var item in PostIds)
            {
                this.Publish(item).Wait();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Requests the access toke.
        /// </summary>
        /// <returns>The access toke.</returns>
        /// <param name="PageId">Page identifier.</param>
        /// <param name="UserToken">User token.</param>
        private async Task<String> FacebookAccesToken(string PageId, string UserToken)
        {
            // A new HttpClient is created per call and never disposed.
            HttpClient Client = new HttpClient();

            string Url = $"{GraphUrl}/{PageId}?fields=access_token&access_token={WebUtility.UrlEncode(UserToken)}";

            var response = await Client.GetAsync(Url);

            Facebook AccessToken = JsonConvert.DeserializeObject<Facebook>(await response.Content.ReadAsStringAsync());
            // Returns null when the response has no access_token field, and that null then goes
            // into the feed URL.
            return AccessToken.AccessToken;
        }

        /// <summary>
        /// Publishs to facebook page.
        /// </summary>
        /// <returns>The to facebook page.</returns>
        /// <param name="PageId">Page identifier.</param>
        /// <param name="UserToken">User token.</param>
        /// <param name="Message">Message.</param>
        /// <param name="Url">URL.</param>
        public Task PublishToFacebookPage(string PageId, string UserToken, string Message, string Url)
        {
            Task task = Task.CompletedTask;

            HttpClient Client = new HttpClient();

            // .Result blocks the calling thread until the token request completes.
            string AccessToken = this.FacebookAccesToken(PageId, UserToken).Result;

            string FacebookUrl = $"{GraphUrl}/{PageId}/feed?message={WebUtility.UrlEncode(Message)}&link={WebUtility.UrlEncode(Url)}&access_token={WebUtility.UrlEncode(AccessToken)}";

            HttpResponseMessage response = Client.PostAsync($"{FacebookUrl}", new StringContent("")).Result;

            //API output
            Facebook fb = JsonConvert.DeserializeObject<Facebook>(response.Content.ReadAsStringAsync().Result);
            string Id = fb.Id;
            // A response with no id is reported as a faulted task that carries the raw response
            // body, not as a thrown exception.
            if (string.IsNullOrEmpty(Id))
            {
                task = Task.FromException(new Exception(response.Content.ReadAsStringAsync().Result));
            }
            return task;
        }

        /// <summary>
        /// Search the specified date.
        /// </summary>
        /// <returns>The search.</returns>
        /// <param name="dateTime">Date.</param>
        public Task<IEnumerable<Label>> Search(DateTime dateTime)
        {
            this.ValidateNullObject(dateTime);

            // Matches on calendar day, month and year only, so any time of day on that date
            // matches.
            var Label = this.Database.Label.Include(x => x.Post).AsEnumerable().Where(x => (x.Post.PostedDate.Day.Equals(dateTime.Day) && x.Post.PostedDate.Month.Equals(dateTime.Month) && x.Post.PostedDate.Year.Equals(dateTime.Year)) && SecurityUtilities.VerifyHash(x.Post, x.Post.SecurityStamp));

            return Task.FromResult(Label);
        }

        /// <summary>
        /// Search the specified PostTitle.
        /// </summary>
        /// <returns>The search.</returns>
        /// <param name="PostTitle">Post title.</param>
        public Task<IEnumerable<Label>> Search(string PostTitle)
        {
            // Case-insensitive substring match; a null PostTitle or a post with a null Title
            // throws when the query is enumerated.
            var Label = this.Database.Label.Include(x => x.Post).AsEnumerable().Where(x => x.Post.Title.ToLower().Contains(PostTitle.ToLower()) && SecurityUtilities.VerifyHash(x.Post, x.Post.SecurityStamp));

            return Task.FromResult(Label);
        }

        /// <summary>
        /// Un Publish the specified Post.
        /// </summary>
        /// <returns>The publish.</returns>
        /// <param name="Label">Post.</param>
        public Task UnPublish(Label Label)
        {
            this.ValidateNullObject(Label);

            // Creates a new draft with fresh ids, just as Publish does, but with IsDraft set to
            // true.
            Label.LabelId = Guid.NewGuid().ToString();

            Label.Post.PostId = Guid.NewGuid().ToString();

            Label.Post.IsDraft = true;

            Label.Post.PostedDate = DateTime.Now;

            Label.Post.Title = string.IsNullOrWhiteSpace(Label.Post.Title) ? "Untitle" : Label.Post.Title;

            Label.Post.SecurityStamp = SecurityUtilities.HashValue(Label.Post);

            this.Database.Post.Add(Label.Post);

            this.Database.Label.Add(Label);

            this.Database.SaveChanges();

            this.OnUnPulishPost(Label);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Un Publish the specified LabelName, Author, Title and Content.
        /// </summary>
        /// <returns>The publish.</returns>
        /// <param name="LabelName">Label name.</param>
        /// <param name="Author">Author.</param>
        /// <param name="Title">Title.</param>
        /// <param name="Content">Content.</param>
        public Task UnPublish(string LabelName, string Author, string Title, string Content)
        {
            Label Label = new Label
            {
                Name = LabelName,
                Post = new Post
                {
                    Author = Author,
                    Title = Title,
                    Content = Content,
                }
            };

            this.UnPublish(Label).Wait();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Un Publish the specified PostId.
        /// </summary>
        /// <returns>The publish.</returns>
        /// <param name="PostId">Post identifier.</param>
        public Task UnPublish(string PostId)
        {
            this.ValidateNullObject(PostId);

            Label Post = this.Database.Label.Include(x => x.Post).AsEnumerable().FirstOrDefault(x => x.Post.PostId.Equals(PostId) && SecurityUtilities.VerifyHash(x.Post, x.Post.SecurityStamp));

            if (Post != null)
            {
                Post.Post.IsDraft = true;

                Post.Post.SecurityStamp = SecurityUtilities.HashValue(Post.Post);

                this.Database.Label.Update(Post);
            }
            else
            {
                throw new PostNotFound(PostId);
            }

            this.Database.SaveChanges();

            this.OnUnPulishPost(Post);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Un Publish the specified PostIds.
        /// </summary>
        /// <returns>The publish.</returns>
        /// <param name="PostIds">Post identifiers.</param>
        public Task UnPublish(IEnumerable<string> PostIds)
        {
            this.ValidateNullObject(PostIds);
            foreach (var item in PostIds)
            {
                this.UnPublish(item).Wait();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Update the specified Post.
        /// </summary>
        /// <returns>The update.</returns>
        /// <param name="Label">Post.</param>
        public Task Update(Label Label)
        {
            // Label or Label.Post being null throws NullReferenceException before this check can
            // run.
            this.ValidateNullObject(Label.Post.PostId);

            Label Post = this.Database.Label.Include(x => x.Post).AsEnumerable().FirstOrDefault(x => x.Post.PostId.Equals(Label.Post.PostId) && SecurityUtilities.VerifyHash(x.Post, x.Post.SecurityStamp));

            if (Post != null)
            {
                Post.Name = Label.Name;

                Post.Post.Content = Label.Post.Content;

                Post.Post.Title = Label.Post.Title;

                Post.Post.Author = Label.Post.Author;

                Post.Post.IsDraft = Label.Post.IsDraft;

                // PostedDate is reset on every update, so date searches find the post on the day
                // it was last edited.
                Post.Post.PostedDate = DateTime.Now;

                // The stamp is hashed from the stored entity, which now carries every new field.
                Post.Post.SecurityStamp = SecurityUtilities.HashValue(Post.Post);

                this.Database.Label.Update(Post);
            }
            else
            {
                throw new PostNotFound(Label.Post.PostId);
            }

            this.Database.SaveChanges();

            this.OnUpdatePost(Post);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Update the specified PostId, LabelName, Title, Content, Author and isDraft.
        /// </summary>
        /// <returns>The update.</returns>
        /// <param name="PostId">Post identifier.</param>
        /// <param name="LabelName">Label name.</param>
        /// <param name="Title">Title.</param>
        /// <param name="Content">Content.</param>
        /// <param name="Author">Author.</param>
        /// <param name="isDraft">If set to <c>true</c> is draft.</param>
        public Task Update(string PostId, string LabelName, string Title, string Content, string Author, bool isDraft)
        {
            Label Label = new Label
            {
                Name = LabelName,
                Post = new Post()
                {
                    PostId = PostId,
                    Title = Title,
                    Content = Content,
                    Author = Author,
                    IsDraft = isDraft
                }
            };

            this.Update(Label).Wait();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Update the LabelName specified PostId and LabelName.
        /// </summary>
        /// <returns>The label name.</returns>
        /// <param name="PostId">Post identifier.</param>
        /// <param name="LabelName">Label name.</param>
        public Task UpdateLabelName(string PostId, string LabelName)
        {
            this.ValidateNullObject(PostId);
            this.ValidateNullObject(LabelName);

            // No hash check, and Name is not among the stamped Post fields changed here, so the
            // stamp is left as it is.
            Label Post = this.Database.Label.Include(x => x.Post).FirstOrDefault(x => x.Post.PostId.Equals(PostId));

            if (Post != null)
            {
                Post.Name = LabelName;

                this.Database.Label.Update(Post);
            }
            else
            {
                throw new PostNotFound(PostId);
            }

            this.Database.SaveChanges();

            this.OnUpdatePost(Post);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Updates the label name.
        /// </summary>
        /// <returns>The label name.</returns>
        /// <param name="PostIds">Post identifiers.</param>
        /// <param name="LabelName">Label name.</param>
        public Task UpdateLabelName(IEnumerable<string> PostIds, string LabelName)
        {
            this.ValidateNullObject(PostIds);
            this.ValidateNullObject(LabelName);

            foreach (var item in PostIds)
            {
                this.UpdateLabelName(item, LabelName).Wait();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Get the specified PageNumber.
        /// </summary>
        /// <returns>The page number.</returns>
        /// <param name="totalCountPerPage">Total count per page.</param>
        /// <param name="Countexpression">Countexpression.</param>
        public Task<IEnumerable<int>> GetPageNumber(int totalCountPerPage, Func<Label, bool> Countexpression)
        {
            // Rounds up, so 0 matches gives no pages and 11 matches with 5 per page gives 3. A
            // totalCountPerPage of 0 throws DivideByZeroException.
            int pageCount = (int)System.Math.Ceiling((decimal)Get(Countexpression).Result.Count() / (decimal)totalCountPerPage);

            IList<int> resultPageNumbers = new List<int>();
            for (int count = 1; count <= pageCount; count++)
            {
                resultPageNumbers.Add(count);
            }
            return Task.FromResult<IEnumerable<int>>(resultPageNumbers);
        }

        /// <summary>
        /// Nexts the post.
        /// </summary>
        /// <returns>The post.</returns>
        /// <param name="pageNumber">Page number.</param>
        /// <param name="totalCount">Total count.</param>
        /// <param name="NextExpression">Next expression.</param>
        public Task<IEnumerable<Label>> NextPost(int pageNumber, int totalCount, Func<Label, bool> NextExpression)
        {
            IEnumerable<Label> Label = Get(NextExpression).Result;
            if (Label == null)
                throw new NullReferenceException("labels");

            // Page numbers of 1 or below all return the first page.
            if (pageNumber == 1 || pageNumber < 1)
            {
                Label = Label.Take(totalCount);
            }
            else
            {
                pageNumber--;
                // Turns the page number into the count of rows before it, e.g. page 3 with 5 per
                // page skips 10 rows.
                pageNumber *= totalCount;
                IEnumerable<Label> Result = Label.Take(pageNumber);
                // Assumes the filtered set is in ascending Id order; when it is empty, Id is 0 and
                // the page is empty.
                int Id = Result.LastOrDefault()?.Id ?? 0;

                // Keyset paging: takes the rows after the last Id of the earlier pages, checking
                // the hash only on this path.
                Label = Label.AsEnumerable().Where(x => x.Id > Id && SecurityUtilities.VerifyHash(x.Post, x.Post.SecurityStamp)).Take(totalCount);
            }

            return Task.FromResult(Label);
        }

        /// <summary>
        /// Previouses the post.
        /// </summary>
        /// <returns>The post.</returns>
        /// <param name="pageNumber">Page number.</param>
        /// <param name="totalCount">Total count.</param>
        /// <param name="PrevExpression">Previous expression.</param>
        public Task<IEnumerable<Label>> PrevPost(int pageNumber, int totalCount, Func<Label, bool> PrevExpression)
        {
            IEnumerable<Label> Label = Get(PrevExpression).Result;
            if (Label == null)
                throw new NullReferenceException("labels");

            if (pageNumber == 1 || pageNumber < 1)
            {
                Label = Label.Take(totalCount);
            }
            else
            {
                pageNumber--;
                pageNumber *= totalCount;
                IEnumerable<Label> Result = Label.Take(pageNumber);
                // Same offset as NextPost, but this keeps the last rows up to and including that
                // boundary, which is the page just before it.
                int Id = Result.LastOrDefault()?.Id ?? 0;

                Label = Label.AsEnumerable().Where(x => x.Id <= Id && SecurityUtilities.VerifyHash(x.Post, x.Post.SecurityStamp)).TakeLast(totalCount);
            }

            return Task.FromResult(Label);
        }

        #endregion

        #region Helper Event

        /// <summary>
        /// Ons the pulish post.
        /// </summary>
        /// <param name="label">Post.</param>
        private void OnPulishPost(Label label)
        {
            // Copies the delegate first so a subscriber leaving between the null check and the
            // call cannot cause a null invocation.
            var handler = this.OnPublish;
            if (handler != null)
            {
                handler(this, new BlogEventArgs<Label>(label));
            }
        }

        /// <summary>
        /// Ons the un pulish post.
        /// </summary>
        /// <param name="label">Post.</param>
        private void OnUnPulishPost(Label label)
        {
            var handler = this.OnUnPublish;
            if (handler != null)
            {
                handler(this, new BlogEventArgs<Label>(label));
            }
        }

        /// <summary>
        /// Ons the update post.
        /// </summary>
        /// <param name="label">Post.</param>
        private void OnUpdatePost(Label label)
        {
            var handler = this.OnUpdate;
            if (handler != null)
            {
                handler(this, new BlogEventArgs<Label>(label));
            }
        }

        /// <summary>
        /// Ons the delete post.
        /// </summary>
        /// <param name="label">Post.</param>
        private void OnDeletePost(Label label)
        {
            var handler = this.OnDelete;
            if (handler != null)
            {
                handler(this, new BlogEventArgs<Label>(label));
            }
        }

        /// <summary>
        /// Releases all resource used by the <see cref="PostService"/> object.
        /// </summary>
        public void Dispose()
        {
            // Also disposes the context passed in through the configuration.
            this.Database.Dispose();
        }
        #endregion
    }
}
