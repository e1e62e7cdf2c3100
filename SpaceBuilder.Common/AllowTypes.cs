#region Using
using System;

#endregion

namespace SpaceBuilder.Common
{
    /// <summary>
    /// 允许类型，
    /// NotSet没有设置任何规则  
    /// Allow允许  
    /// Refuse拒绝
    /// </summary>
    [Serializable]
    public enum AllowTypes
    {
        /// <summary>
        /// 未设置
        /// </summary>
        NotSet,

        /// <summary>
        /// 允许
        /// </summary>
        Allow,

        /// <summary>
        /// 拒绝
        /// </summary>
        Refuse
    }
}
