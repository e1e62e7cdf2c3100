#region Using
#endregion

namespace SpaceBuilder.Common
{
    /// <summary>
    /// 加收藏数方向
    /// </summary>
    public enum FavirateCountDirection
    {
        /// <summary>
        /// 增加
        /// </summary>
        Add,
        /// <summary>
        /// 减少
        /// </summary>
        Sub
    }
}
