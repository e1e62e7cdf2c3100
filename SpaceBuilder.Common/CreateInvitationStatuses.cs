#region Using
#endregion

namespace SpaceBuilder.Common
{
    /// <summary>
    /// 创建邀请返回值,但带来带的有创建状态
    /// </summary>
    public enum CreateInvitationStatuses
    {
        /// <summary>
        /// 成功
        /// </summary>
        Success = 1,

        /// <summary>
        /// 已存在
        /// </summary>
        Duplicate = 6
    }
}
