#region Using
using System.Data.SqlClient;
#endregion
namespace SpaceBuilder.Common
{
     /// <summary>
        /// 兑换申请事件类型
        /// </summary>
        /// <param name="apply">申请信息</param>
        /// <param name="e">事件参数</param>
      public delegate void ConvertibleGiftExchangeApplyEventHandler(ConvertibleGiftExchangeApply apply,GlobalEventArgs e);
}
