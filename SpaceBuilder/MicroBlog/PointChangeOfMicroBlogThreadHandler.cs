/*
 * Post point handlers receive the post, event arguments and point direction.
 */
using SpaceBuilder.Common;

namespace SpaceBuilder.MicroBlog
{
    public delegate void PointChangeOfMicroBlogThreadHandler(MicroBlogThread thread, GlobalEventArgs e, UserPointDirection userPointDirection);
}
