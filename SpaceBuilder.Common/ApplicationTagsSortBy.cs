#region Using
#endregion

namespace SpaceBuilder.Common
{
    /// <summary>
    /// ApplicationTag排序类型
    /// </summary>
    public enum ApplicationTagsSortBy
    {

        /// <summary>
        /// 最后更新时间
        /// </summary>
        LastModified,
        
        /// <summary>
        /// 条目数
        /// </summary>
        ItemCount,


        /// <summary>
        /// 名称和级别 越小越好
        /// </summary>
        NameRank

    }
}
