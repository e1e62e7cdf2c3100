namespace SpaceBuilder.Common
{
    /// <summary>
    /// Raises the events of ServiceEventManager.
    /// </summary>
    public static class ServiceEvents
    {
        #region GuestbookPost

        public static void BeforeGuestbookPostChange(GuestbookPost post, GlobalEventArgs e)
        {
            ServiceEventManager.Instance().ExecuteBeforeGuestbookPostChange(post, e);
        }

        public static void AfterGuestbookPostChange(GuestbookPost post, GlobalEventArgs e)
        {
            ServiceEventManager.Instance().ExecuteAfterGuestbookPostChange(post, e);
        }

        #endregion

        #region SiteCategory

        public static void AfterSiteCategoryChange(SiteCategory siteCategory, int applicationID, ObjectState state)
        {
            ServiceEventManager.Instance().ExecuteAfterSiteCategoryChange(siteCategory, applicationID, state);
        }

        public static void BeforeSiteCategoryMerge(SiteCategory fromSiteCategory, SiteCategory toSiteCategory)
        {
            ServiceEventManager.Instance().ExecuteBeforeSiteCategoryMerge(fromSiteCategory, toSiteCategory);
        }

        public static void BeforeSiteCategoryMove(SiteCategory fromSiteCategory, SiteCategory toSiteCategory)
        {
            ServiceEventManager.Instance().ExecuteBeforeSiteCategoryMove(fromSiteCategory, toSiteCategory);
        }

        #endregion

        #region PrivateMessage

        public static void NewPrivateMessage(PrivateMessage pm)
        {
            ServiceEventManager.Instance().ExecuteNewPrivateMessageEvents(pm);
        }

        public static void ReplyPrivateMessage(PrivateMessage pm, PrivateMessagePost privateMessagePost)
        {
            ServiceEventManager.Instance().ExecuteReplyPrivateMessageEvents(pm, privateMessagePost);
        }

        #endregion
    }
}
