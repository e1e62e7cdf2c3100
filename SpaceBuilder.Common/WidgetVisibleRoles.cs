namespace SpaceBuilder.Common
{
    /// <summary>
    /// Widget对角色可见级别枚举
    /// </summary>
    public enum WidgetVisibleRoles
    {
        /// <summary>
        /// 所有角色
        /// </summary>
        All = 0,
        /// <summary>
        /// 拥有者
        /// </summary>
        Owner = 1,
        /// <summary>
        /// 匿名
        /// </summary>
        Other = 2,
        /// <summary>
        /// 已注册
        /// </summary>
        RegisteredUsers = 3,
        /// <summary>
        /// 匿名
        /// </summary>
        Anonymous = 4
    }
}
