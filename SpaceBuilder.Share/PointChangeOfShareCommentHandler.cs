using SpaceBuilder.Common;

namespace SpaceBuilder.Share
{
    /// <summary>
    /// A handler of the ShareEventManager events about the points of a share comment.
    /// </summary>
    public delegate void PointChangeOfShareCommentHandler(ShareComment comment, GlobalEventArgs e, UserPointDirection userPointDirection);
}
