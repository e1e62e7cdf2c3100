using System;

namespace SpaceBuilder.Common
{   
    /// <summary>
    /// Widget基类的类型
    /// </summary>
    public enum WidgetTypes
    {
        /// <summary>
        /// 操作类Widget
        /// </summary>
        Action = 0,
        /// <summary>
        /// 展示类Widget
        /// </summary>
        Html = 1,
        /// <summary>
        /// OpenSocial应用
        /// </summary>
        OpenSocialGadget = 2       
    }
}
