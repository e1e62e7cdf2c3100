namespace SpaceBuilder.Photo.Controllers
{
    /// <summary>
    /// PhotoUserDomain 功能列表
    /// </summary>
    public enum PhotoUserDomainSubMenus
    {
        /// <summary>
        /// 我的發表分類
        /// </summary>
        myPhotoCategory = 1,

        /// <summary>
        /// 最新發表
        /// </summary>
        latestPhoto = 5,

        /// <summary>
        /// 好友發表分類
        /// </summary>
        friendPhotoCategory = 10,
        /// <summary>
        /// 站台發表列表
        /// </summary>
        sitePhotoCategory = 20,

        /// <summary>
        /// 標籤發表分類
        /// </summary>
        taggedPhotoCategory = 30
    }
}
