using SpaceBuilder.Common;

namespace SpaceBuilder.Share
{
    /// <summary>
    /// A handler of the ShareEventManager events about a member's share.
    /// </summary>
    public delegate void UserShareThreadEventHandler(UserShareThread userShareThread, GlobalEventArgs e);
}
