namespace SpaceBuilder.Common
{
    #region 事件委托

    /// <summary>
    /// 留言事件委托
    /// </summary>
    /// <param name="post"></param>
    /// <param name="e"></param>
    public delegate void GuestbookPostEventHandler(GuestbookPost post, GlobalEventArgs e); 
    #endregion  
}
