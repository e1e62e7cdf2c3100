using SpaceBuilder.Common;

namespace SpaceBuilder.Share
{
    /// <summary>
    /// A handler of the ShareEventManager events about a share comment.
    /// </summary>
    public delegate void ShareCommentEventHandler(ShareComment shareComment, GlobalEventArgs e);
}
