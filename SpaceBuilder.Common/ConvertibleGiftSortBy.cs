#region Using
using System.Data.SqlClient;
#endregion

namespace SpaceBuilder.Common
{
    /// <summary>
    /// ConvertibleGift排序类型
    /// </summary>
    public enum ConvertibleGiftSortBy
    {
        /// <summary>
        /// 按价格
        /// </summary>
        Price,

        /// <summary>
        ///  按兑换次数
        /// </summary>
        ExchangedCount,

        /// <summary>
        /// 按更新时间
        /// </summary>
        LastModified, 
        
        /// <summary>
        /// 按创建时间
        /// </summary>
        DateCreated
    }
}
