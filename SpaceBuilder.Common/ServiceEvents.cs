/*
 * Static entry points that pass site events to the object returned by
 * ServiceEventManager.Instance(): guestbook post changes, category changes, merges and moves,
 * ratings, recommended items and private messages. Each method hands its arguments unchanged to
 * the matching Execute method and does nothing else, so which handlers run, and in what order, is
 * decided there.
 */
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
            // Instance() is asked for on every call rather than kept in a field here.
            ServiceEventManager.Instance().ExecuteBeforeGuestbookPostChange(post, e);
        }

        public static void AfterGuestbookPostChange(GuestbookPost post, GlobalEventArgs e)
        {
            ServiceEventManager.Instance().ExecuteAfterGuestbookPostChange(post, e);
        }

        #endregion

        #region SiteCategory

        /// <summary>
        /// The application ID and the kind of change travel with the category, so one handler can
        /// serve every application's category trees.
        /// </summary>
        public static void AfterSiteCategoryChange(SiteCategory siteCategory, int applicationID, ObjectState state)
        {
            ServiceEventManager.Instance().ExecuteAfterSiteCategoryChange(siteCategory, applicationID, state);
        }

        /// <summary>
        /// Both the category being merged away and the target are passed.
        /// </summary>
        public static void BeforeSiteCategoryMerge(SiteCategory fromSiteCategory, SiteCategory toSiteCategory)
        {
            ServiceEventManager.Instance().ExecuteBeforeSiteCategoryMerge(fromSiteCategory, toSiteCategory);
        }

        /// <summary>
        /// As with a merge, the handlers receive the source and the target category together.
        /// </summary>
        public static void BeforeSiteCategoryMove(SiteCategory fromSiteCategory, SiteCategory toSiteCategory)
        {
            ServiceEventManager.Instance().ExecuteBeforeSiteCategoryMove(fromSiteCategory, toSiteCategory);
        }

        #endregion

        #region Rate and recommendation

        /// <summary>
        /// A member rated an item of the application.
        /// </summary>
        public static void Rate(Rating rating, int applicationID)
        {
            // The rating goes with the ID of the application whose item was rated.
            ServiceEventManager.Instance().ExecuteRateEvents(rating, applicationID);
        }

        public static void RecommendedItemChange(RecommendedItem recommendedItem, ObjectState state)
        {
            // The change kind in state goes with the item unchanged.
            ServiceEventManager.Instance().ExecuteRecommendedItemChange(recommendedItem, state);
        }

        #endregion

        #region PrivateMessage

        public static void NewPrivateMessage(PrivateMessage pm)
        {
            ServiceEventManager.Instance().ExecuteNewPrivateMessageEvents(pm);
        }

        public static void ReplyPrivateMessage(PrivateMessage pm, PrivateMessagePost privateMessagePost)
        {
            // The message and the reply post are passed together.
            ServiceEventManager.Instance().ExecuteReplyPrivateMessageEvents(pm, privateMessagePost);
        }

        #endregion
    }
}
