/*
 * Comment point handlers receive the comment, event arguments and point direction.
 */
using SpaceBuilder.Common;

namespace SpaceBuilder.MicroBlog
{
    public delegate void PointChangeOfMicroBlogCommentHandler(MicroBlogComment comment, GlobalEventArgs e, UserPointDirection userPointDirection);
}
