namespace SpaceBuilder.Common
{
    #region 事件委托
    /// <summary>
    /// 评价事件委托
    /// </summary>
    /// <param name="rating"></param>
    /// <param name="e"></param>
    public delegate void RateEventHandler(Rating rating, GlobalEventArgs e); 
    #endregion


}
