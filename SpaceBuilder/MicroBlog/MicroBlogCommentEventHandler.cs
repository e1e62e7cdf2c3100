/*
 * Comment event handlers receive the comment and its event arguments.
 */
using SpaceBuilder.Common;

namespace SpaceBuilder.MicroBlog
{
    public delegate void MicroBlogCommentEventHandler(MicroBlogComment comment, GlobalEventArgs e);
}
