#region Using
using System.Data.SqlClient;
#endregion

namespace SpaceBuilder.Common
{
    /// <summary>
    /// 申请状态
    /// </summary>
    public enum ConvertibleGiftExchangeApplyStatuses
    {
        /// <summary>
        /// 未处理
        /// </summary>
        Unsettled,

        /// <summary>
        ///  已同意
        /// </summary>
        Accept,

        /// <summary>
        ///  已拒绝
        /// </summary>
        Refuse,

        /// <summary>
        /// 已取消
        /// </summary>
        Canceled
    }
}
