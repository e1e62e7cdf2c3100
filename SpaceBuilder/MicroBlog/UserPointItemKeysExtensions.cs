/*
 * Extension methods on UserPointItemKeys that return fixed key strings; the receiver is never
 * read, so any instance, even null, gives the same key.
 */
using SpaceBuilder.Common;

namespace SpaceBuilder.MicroBlog
{
    /// <summary>
    /// The micro-blog's point item keys, as the site's userPointItems list them.
    /// </summary>
    public static class UserPointItemKeysExtensions
    {
        public static string CreateMicroBlogThread(this UserPointItemKeys userPointItemKeys)
        {
            return "CreateMicroBlogThread";
        }

        /// <summary>
        /// Keys come in Create and Delete pairs for threads and comments, and each returns its own
        /// method name as the key text.
        /// </summary>
        public static string DeleteMicroBlogThread(this UserPointItemKeys userPointItemKeys)
        {
            return "DeleteMicroBlogThread";
        }

        public static string CreateMicroBlogComment(this UserPointItemKeys userPointItemKeys)
        {
            return "CreateMicroBlogComment";
        }

        public static string DeleteMicroBlogComment(this UserPointItemKeys userPointItemKeys)
        {
            return "DeleteMicroBlogComment";
        }
    }
}
