namespace SpaceBuilder.Common
{
    #region 事件委托

    /// <summary>
    /// 邀请简历事件委托
    /// </summary>
    /// <param name="invitation"></param>
    /// <param name="e"></param>
    public delegate void InvitationEventHandler(Invitation invitation, GlobalEventArgs e); 
    #endregion  
}
