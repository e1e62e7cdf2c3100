/*
 * Explicit values 26101 to 26104 fix each entry's number, so reordering the members does not
 * change it.
 */
namespace SpaceBuilder.Share.Controllers
{
    /// <summary>
    /// 分享管理菜单
    /// </summary>
    public enum ShareSubMenu
    {
        ManageShare = 26101,
        ManageShareComment = 26102,	
        ManageSiteTags = 26103,
        ManageSiteCategories = 26104,
    }
}
