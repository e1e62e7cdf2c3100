using SpaceBuilder.Common;

namespace SpaceBuilder.Share
{
    /// <summary>
    /// A handler of the ShareEventManager events about the points of a site share.
    /// </summary>
    public delegate void PointChangeOfShareThreadHandler(ShareThread thread, GlobalEventArgs e, UserPointDirection userPointDirection);
}
