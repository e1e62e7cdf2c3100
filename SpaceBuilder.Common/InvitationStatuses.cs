namespace SpaceBuilder.Common
{
    public enum InvitationStatuses
    {
        /// <summary>
        /// Unsettled is 0, so a default status means the invitation is still unhandled.
        /// </summary>
        Unsettled=0,//未处理
        Accept=1,//接受
        Refuse=2//拒绝
    }
}
