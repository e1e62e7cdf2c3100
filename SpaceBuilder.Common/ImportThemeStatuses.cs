namespace SpaceBuilder.Common
{
    /// <summary>
    /// 导入主题的状态
    /// </summary>
    public enum ImportThemeStatuses
    {
        Success = 1,//成功
        Duplicate = 2,//重复（已导入已有）
        InvalidConfiguration = 3,//配置无效
        /// <summary>
        /// UnknownFailure is 9, leaving a gap after the codes 1 to 3.
        /// </summary>
        UnknownFailure = 9//未知错误
    }
}
