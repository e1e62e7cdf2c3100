namespace SpaceBuilder.Common
{
    /// <summary>
    /// Values rise in steps of ten from Privacy (0) to Public (30).
    /// </summary>
    public enum PrivacyStatuses
    {
        //隐私
        Privacy = 0,

        NeedPassword = 10,

        /// <summary>
        /// 仅朋友可见（需要登录验证)
        /// </summary>
        OnlyFriend=20,

        /// <summary>
        /// 公开/允许匿名访问
        /// </summary>
        Public=30,

    }

    public enum PrivacyStatusesForDisplay
    {
        //隐私
        Privacy = 0,

        /// <summary>
        /// 9 and 19 sit one below NeedPassword and OnlyFriend, and PrivacyStatuses has neither
        /// value.
        /// </summary>
        NeedPassword_GreaterThanOrEqual = 9,
        NeedPassword = 10,

        /// <summary>
        /// 仅朋友可见（需要登录验证)
        /// </summary>
        OnlyFriend_GreaterThanOrEqual = 19,

        OnlyFriend = 20,

        /// <summary>
        /// 公开/允许匿名访问
        /// </summary>
        Public = 30,

    }
}
