using System;

namespace SpaceBuilder.MicroBlog
{
    /// <summary>
    /// A micro-blog post. Body is what its author wrote (links kept as short codes), LinkBody the
    /// body as the site shows it, ForwardBody the body as it is forwarded and UserDataBody the
    /// body as the author's own pages show it.
    /// </summary>
    [Serializable]
    public class MicroBlogThread
    {
        public int ThreadID { get; set; }

        /// <summary>
        /// The author.
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// The member whose micro-blog holds the post.
        /// </summary>
        public int OwnerUserID { get; set; }

        public string Body { get; set; }
        public string LinkBody { get; set; }
        public string ForwardBody { get; set; }
        public string UserDataBody { get; set; }

        /// <summary>
        /// The thumbnail of the first linked resource that has one.
        /// </summary>
        public string ThumbnailUrl { get; set; }

        /// <summary>
        /// The player of the first linked video or music that has one.
        /// </summary>
        public string PlayUrl { get; set; }

        public bool HasPhoto { get; set; }
        public bool HasVideo { get; set; }
        public bool HasMusic { get; set; }

        /// <summary>
        /// How the post was written: on the site or from a mobile (WAP) page.
        /// </summary>
        public PostModes PostMode { get; set; }
    }
}
