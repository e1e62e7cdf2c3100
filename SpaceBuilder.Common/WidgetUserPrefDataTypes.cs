using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Widget用户自定义项的数据类型
    /// </summary>
    public enum WidgetUserPrefDataTypes
    {
        /// <summary>
        /// 字符型
        /// <para>用户自定义类型-默认选项</para>
        /// </summary>
        String = 0, 
        /// <summary>
        /// 布尔类型
        /// </summary>
        Bool = 1, 
        /// <summary>
        /// 枚举类型
        /// <para>DisplayStyle="DropDown"--下拉列表</para>
        /// <para>DisplayStyle="RadioButtonList"--单选按钮集合</para>
        /// </summary>
        Enum = 2, 
        /// <summary>
        /// 隐藏
        /// </summary>
        Hidden = 3
    }
}
