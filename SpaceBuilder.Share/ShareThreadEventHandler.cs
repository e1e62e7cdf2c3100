using SpaceBuilder.Common;

namespace SpaceBuilder.Share
{
    /// <summary>
    /// A handler of the ShareEventManager events about a site share.
    /// </summary>
    public delegate void ShareThreadEventHandler(ShareThread shareThread, GlobalEventArgs e);
}
