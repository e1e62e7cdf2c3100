/*
 * Two entries with default numbering: home is 0 and rank is 1.
 */
namespace SpaceBuilder.Share.Controllers
{
    /// <summary>
    /// 分享频道里的子菜单
    /// </summary>
    public enum ShareChannelSubMenu
    {
        home,
        rank
    }
}
