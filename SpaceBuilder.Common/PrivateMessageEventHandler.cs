namespace SpaceBuilder.Common
{
    #region 事件委托
    /// <summary>
    /// 发短消息（某些状态改变）事件委托
    /// </summary>
    /// <param name="pm"></param>
    /// <param name="privateMessagePost"></param>
    /// <param name="e"></param>
    public delegate void PrivateMessageEventHandler(PrivateMessage pm, PrivateMessagePost privateMessagePost, GlobalEventArgs e); 
    #endregion  
}
