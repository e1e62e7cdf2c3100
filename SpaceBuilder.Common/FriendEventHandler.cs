namespace SpaceBuilder.Common
{
    #region 事件委托

    /// <summary>
    /// 朋友事件委托
    /// </summary>
    /// <param name="friend"></param>
    /// <param name="e"></param>
    public delegate void FriendEventHandler(Friend friend, GlobalEventArgs e); 
    #endregion  
}
