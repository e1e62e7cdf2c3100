namespace SpaceBuilder.Common
{
    #region 事件委托

    /// <summary>
    /// 推荐项事件委托
    /// </summary>
    /// <param name="commendedItem"></param>
    /// <param name="e"></param>
    public delegate void RecommendedItemEventHandler(RecommendedItem commendedItem, GlobalEventArgs e); 
    #endregion  
}
