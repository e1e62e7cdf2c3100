using SpaceBuilder.Common;

namespace SpaceBuilder.Share
{
    /// <summary>
    /// ApplicationIDs 类型的扩充方法。
    /// </summary>
    public static class ApplicationIDsExtensions
    {
        /// <summary>
        /// 获取用户分享应用程序的编号。
        /// </summary>
        /// <param name="applicationIDs">原始类型的当前实例。</param>
        /// <returns>返回资源分享应用程序的编号</returns>
        public static int Share(this ApplicationIDs applicationIDs)
        {
            // This is a fixed constant, and the ApplicationIDs instance is never read.
            return 261;
        }
    }
}
