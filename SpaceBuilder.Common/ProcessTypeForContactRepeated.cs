namespace SpaceBuilder.Common
{
    /// <summary>
    /// 发父对通讯录中与自己联系人重复时的处理方式
    /// </summary>
    public enum ProcessTypeForContactRepeated
    {
        /// <summary>
        /// Starts at 1, so a value of 0 picks no handling mode.
        /// </summary>
        AllowRepeat = 1,//允许重复记录
        NoImportRepeat = 2,//不导入重复记录
        UpdateRepeat = 3//以最新数据更新重复记录
    }
}
