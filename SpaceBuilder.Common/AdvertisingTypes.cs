#region Using

#endregion

namespace SpaceBuilder.Common
{
    /// <summary>
    /// 广告类型
    /// </summary>
    public enum AdvertisingTypes
    {
        /// <summary>
        /// 脚本
        /// </summary>
        Script,

        /// <summary>
        /// 图片
        /// </summary>
        Image,

        /// <summary>
        /// 动画
        /// </summary>
        Flash
    }
}
