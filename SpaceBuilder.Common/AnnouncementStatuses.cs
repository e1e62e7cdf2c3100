#region Using
#endregion

namespace SpaceBuilder.Common
{
    /// <summary>
    /// 公告状态
    /// </summary>
    public enum AnnouncementStatuses
    {
        /// <summary>
        /// 未发布
        /// </summary>
        Unpublished,
        /// <summary>
        ///  已发布
        /// </summary>
        Published,
        /// <summary>
        ///  已过期
        /// </summary>
        Expired
    }
}
