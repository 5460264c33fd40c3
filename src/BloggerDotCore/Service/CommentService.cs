/*
 * Stores, lists, searches and deletes blog comments through the EF Core Database taken from the
 * configuration. Every change is saved at once, and then OnPublish or OnDelete is raised for the
 * affected comment. The queries return deferred sequences over the context, so they run only when
 * enumerated, and only while the context is not disposed. Dispose disposes that same context.
 */
using PelvoNia.BloggerDotCore.Data;
using PelvoNia.BloggerDotCore.Interface;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace PelvoNia.BloggerDotCore.Service
{
        public class CommentService : ICommentServices, IDisposable
        { 
                #region Properties
                /// <summary>
                /// Taken from configuration.Database in the constructor and used by every method.
                /// </summary>
                private Database Database;
                internal const string CacheKey = "_CommentEntry";
                public event BlogEventHandler<Comment> OnPublish;
                public event BlogEventHandler<Comment> OnDelete;
                #endregion

                #region Constructors
                public CommentService(IConfiguration configuration)
                { 
                        Database = configuration.Database!;
                }
                #endregion

                #region  Methods
                void ValidateNullObject(object obj)
                {
                        if (obj == null)
                        {
                                throw new ArgumentNullException(nameof(obj));
                        }
                }
                /// <summary>
                /// A null comment throws. Any given CommentId and CommemtDate are overwritten with
                /// a new GUID and the local current time before saving.
                /// </summary>
                public Task Add(Comment comment)
                {
                        ValidateNullObject(comment);
                        comment.CommentId = Guid.NewGuid().ToString();
                        comment.CommemtDate = DateTime.Now;
                        this.Database.Add(comment);
                        this.Database.SaveChanges();
                        OnPulishPost(comment);
                        return Task.CompletedTask;
                }

                public Task Add(string PostId, string Name, string Content)
                {
                        // The post is reached through a label that references it, or, with no label,
                        // read from the posts.
                        Label? label = this.Database.Label.Include(x => x.Post).FirstOrDefault(x => x.Post!.PostId.Equals(PostId));
                        // When no label refers to the post, the post is read directly. First
                        // throws InvalidOperationException if no post has that id.
                        Label comentIn = label ?? new Label { Post = this.Database.Post.First(x => x.PostId.Equals(PostId)) };
                        Comment comment = new Comment()
                        {
                                Name = Name,
                                Content = Content,
                                Post = comentIn.Post
                        };
                        // Goes through the other Add so the id, date, save and OnPublish steps are
                        // shared.
                        this.Add(comment).Wait();
                        return Task.CompletedTask;
                }

                /// <summary>
                /// The comment must match both ids, or CommentNotFound is thrown before anything is
                /// saved. The event fires only after the removal is saved.
                /// </summary>
                public Task Delete(string CommentId, string PostId)
                {
                        var result = this.Database.Comment.FirstOrDefault(x => x.CommentId.Equals(CommentId) && x.Post!.PostId.Equals(PostId));
                        if (result is not null)
                        {
                                this.Database.Comment.Remove(result);
                        }
                        else
                        {
                                throw new CommentNotFound(PostId, CommentId);
                        }
                        this.Database.SaveChanges();
                        OnDeletePost(result);
                        return Task.CompletedTask;
                }

                /// <summary>
                /// Pairs ids by position, and each pair is deleted and saved separately. A failure
                /// partway leaves earlier deletions saved. A PostIds sequence shorter than
                /// CommentIds makes the indexing throw.
                /// </summary>
                public Task Delete(IEnumerable<string> CommentIds, IEnumerable<string> PostIds)
                {
                        for (int index = 0; index < CommentIds.Count(); index++)
                        {
                                this.Delete(CommentIds.ToArray()[index], PostIds.ToArray()[index]).Wait();

                        }
                        return Task.CompletedTask;
                }

                public void Dispose()
                {
                        this.Database.Dispose();
                }

                public Task<IEnumerable<Comment>> Get()
                {
                        // The Id > 0 filter matches any row with a positive key. The post is
                        // loaded with each comment.
                        IEnumerable<Comment> result = this.Database.Comment.Include(x => x.Post).Where(x => x.Id > 0);
                        return Task.FromResult(result);
                }

                public Task<IEnumerable<Comment>> Get(string PostId)
                {
                        // Filters by the owning post's id and loads the post alongside.
                        IEnumerable<Comment> result = this.Database.Comment.Include(x => x.Post).Where(x => x.Post!.PostId.Equals(PostId));
                        return Task.FromResult(result);
                }

                 

                /// <summary>
                /// Matches on calendar date only: year, month and day, with time ignored. Unlike
                /// Get, the post is not loaded.
                /// </summary>
                public Task<IEnumerable<Comment>> Search(DateTime dateTime)
                {
                        IEnumerable<Comment> result = this.Database.Comment.Where(x => x.CommemtDate.Month.Equals(dateTime.Month) && x.CommemtDate.Day.Equals(dateTime.Day) && x.CommemtDate.Year.Equals(dateTime.Year));
                        return Task.FromResult(result);
                }

                /// <summary>
                /// Raises OnPublish after Add has saved the comment. With no subscribers nothing
                /// happens.
                /// </summary>
                void OnPulishPost(Comment comment)
                {
                        OnPublish?.Invoke(this, new BlogEventArgs<Comment>(comment));
                }

                private void OnDeletePost(Comment comment)
                {
                        OnDelete?.Invoke(this, new BlogEventArgs<Comment>(comment));
                }
                #endregion
        }
}
