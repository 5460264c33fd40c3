/*
 * Exception types the blog code throws for tampered store data, missing posts, pages or comments,
 * and connection failures; each builds its message from the given identifiers and keeps no other
 * state.
 */
using System;

namespace PelvoNia.BloggerDotCore {
    [Serializable]
    public class ScamAlert : Exception {

        /// <summary>
        /// The id is only formatted into the message; it is not kept as a property.
        /// </summary>
        public ScamAlert( string id) : base( string.Format("The data you are searching from in store has been tampered: Id : {0}",id)) { }
    }

    [Serializable]
    public class PostNotFound : Exception {

        public PostNotFound(string Name) : base(string.Format("Post of given Id not found : {0}", Name)) { }
    }
    [Serializable]
    public class PageNotFound : Exception {

        public PageNotFound(string Name) : base(string.Format("Page of given Id not found : {0}", Name)) { }
    }
    [Serializable]
    public class CommentNotFound : Exception {

        public CommentNotFound(string PostId, string CommentId) : base(string.Format("Comment of given Id not found : PostId : {0}, CommentId: {1}", PostId, CommentId)) { }
    }
    
    [Serializable]
    public class Connectivity: Exception {
        public Connectivity() : base($"connection fail, please check your connectiviy") { }
    }
}
