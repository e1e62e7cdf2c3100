using System;

namespace SpaceBuilder.MicroBlog
{
    /// <summary>
    /// A member's comment on a micro-blog post.
    /// </summary>
    [Serializable]
    public class MicroBlogComment
    {
        /// <summary>
        /// The author.
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// The post commented on.
        /// </summary>
        public int ThreadID { get; set; }

        public string Body { get; set; }
    }
}
