namespace SpaceBuilder.Common
{
    #region 事件委托

    /// <summary>
    /// 分类变更事件委托
    /// </summary>
    /// <param name="siteCategory"></param>
    /// <param name="e"></param>
    public delegate void SiteCategoryChangeEventHandler(SiteCategory siteCategory, GlobalEventArgs e);

    /// <summary>
    /// 分类移动或合并事件委托
    /// </summary>
    /// <param name="fromSiteCategory"></param>
    /// <param name="toSiteCategory"></param>
    public delegate void SiteCategoryMoveOrMergeEventHandler(SiteCategory fromSiteCategory, SiteCategory toSiteCategory); 
    #endregion  
}
