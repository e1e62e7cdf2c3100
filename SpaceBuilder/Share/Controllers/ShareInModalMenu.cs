/*
 * Three entries numbered 0 to 2 in declaration order, as none sets a value.
 */
namespace SpaceBuilder.Share.Controllers
{
    /// <summary>
    /// 在分享激发的Modal里的菜单
    /// </summary>
    public enum ShareInModalMenu
    {
        ShareToMyShare,
        ShareToMyFriends,
        shareToMyClubs
    }
}
