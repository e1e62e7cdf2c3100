/*
 * Turns newly created personal shares and share comments into user activities, plus friend
 * activities when privacy and the acting user's sending settings allow. Init wires both handlers
 * to the ShareEventManager, so it must run before those events fire. Each handler resolves the
 * activity item by key, then the users and threads involved, and returns silently as soon as any
 * piece is missing, before anything is written. Subjects are filled from localized patterns using
 * HTML links built by the two private helpers, which share the static target attribute read from
 * site settings when the type is first used.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Web;
using SpaceBuilder.Common;
using SpaceBuilder.Web;

namespace SpaceBuilder.Share.Modules
{
    /// <summary>
    /// Posts activity-feed entries when a personal share is created or a share gets a comment; only
    /// the Create state is handled, so edits and deletions post nothing.
    /// </summary>
    public class DisposeActivityForShare : IShareModule
    {
        /// <summary>
        /// Hyperlink的target属性，只有开启了在新窗口中显示UserActivity时该值为target="_blank"。
        /// 需要获得site settings菜单中的配置
        /// </summary>
        private static readonly string HyperlinkTargetOfUserActivity = SiteSettingsManager.GetSiteSettings().OpenNewWindowInUserActivity ? @"target=""_blank""" : String.Empty;

        /// <summary>
        /// Each call adds another subscription, so calling Init twice on the same manager would
        /// post every activity twice.
        /// </summary>
        public void Init(ShareEventManager em, XElement xElement)
        {
            em.AfterShareCommentChange += new ShareCommentEventHandler(em_AfterShareCommentChange);
            em.AfterUserShareThreadChange += new UserShareThreadEventHandler(em_AfterUserShareThreadChange);
        }

        /// <summary>
        /// 新个人分享事件
        /// </summary>
        void em_AfterUserShareThreadChange(UserShareThread userShareThread, GlobalEventArgs e)
        {
            if (e.State == ObjectState.Create)
            {
                // The key selects the configured activity item, and with no item for the key
                // nothing is posted.
                string activityItemKey = ActivityItemKeys.Instance().NewUserShareThread();
                ActivityItem item = Activities.GetActivityItem(activityItemKey);
                if (item == null)
                    return;

                // The share's owner is the leading actor, and if the owner cannot be found no
                // activity is written.
                User user = Users.GetUser(userShareThread.UserID, false);
                if (user == null)
                    return;

                UserActivity activity = new UserActivity();
                activity.ApplicationID = item.ApplicationID;
                activity.ActivityItemID = item.ItemID;
                activity.LeadingActorUserID = user.UserID;
                activity.LeadingActor = user.DisplayName;
                // Format arguments are, in order, the owner's name link, the share type name in
                // the owner's language, and the linked, HTML-encoded share subject.
                activity.Subject = string.Format(
                    ResourceManager.GetString("Title_Pattern_Activity_NewUserShareThread", user.Language, e.ApplicationID),
                    SPBHtmlHelper.Instance().UserDisplayNameLink(user, true),
                     userShareThread.SiteShareThread.GetMultilingualShareTypeName(user.Language),
                    GetUserShareNameWithHyperlink(userShareThread)
                    );
                // Non-public shares still get a user activity, only flagged as not public.
                activity.IsPublic = userShareThread.PrivacyStatus == PrivacyStatuses.Public;
                activity.RelativeItemID = userShareThread.ThreadID;
                activity.RelativeItemName = userShareThread.SiteShareThread.Subject;

                Activities.CreateUserActivity(activity);

                // Friend activity needs exactly Public here, unlike the comment handler, which
                // accepts any status other than Privacy.
                if (userShareThread.PrivacyStatus == PrivacyStatuses.Public)
                {
                    UserActivitySettings settings = Activities.GetUserActivitySettings(user.UserID, false);
                    // The owner's own sending settings for this item key decide whether friends
                    // are notified.
                    if (settings.IsAllowedInActivityItemsOfSending(activityItemKey))
                    {
                        FriendActivity friendActivity = new FriendActivity();
                        friendActivity.ApplicationID = item.ApplicationID;
                        friendActivity.ActivityItemID = item.ItemID;
                        friendActivity.LeadingActorUserID = user.UserID;
                        friendActivity.LeadingActor = user.DisplayName;
                        // Reuses the formatted subject so both feeds show the same HTML.
                        friendActivity.Subject = activity.Subject;
                        friendActivity.RelativeItemID = userShareThread.ThreadID;
                        friendActivity.RelativeItemName = userShareThread.SiteShareThread.Subject;
                        // Receivers are derived from the owner's friends for this item key.
                        List<int> receivUserIDs = Activities.GetFriendActivityReceiverUserIDsFromFriends(user, activityItemKey);

                        Activities.CreateFriendActivity(friendActivity, receivUserIDs);
                    }
                }
            }
        }


        /// <summary>
        /// 分享新分享评论事件
        /// </summary>
        void em_AfterShareCommentChange(ShareComment shareComment, GlobalEventArgs e)
        {
            if (e.State == ObjectState.Create)
            {
                // Same item lookup as for new shares, but with the comment key, so the two
                // activity types can be configured separately.
                string activityItemKey = ActivityItemKeys.Instance().NewShareComment();
                ActivityItem item = Activities.GetActivityItem(activityItemKey);
                if (item == null)
                    return;
                //评论者
                User user = Users.GetUser(shareComment.UserID, false);
                if (user == null)
                    return;
                // Stays null unless the comment belongs to a personal share.
                User shareUser = null;
                //获取分享
                ShareThread shareThread = ShareThreads.GetThread(shareComment.ThreadID, false);
                // A missing site share aborts even for comments on a personal share, because
                // RelativeItemID and RelativeItemName always come from the site share.
                if (shareThread == null)
                    return;
                UserShareThread userShareThread = null;
                //个人分享
                if (shareComment.UserThreadID > 0)
                {
                    // UserThreadID above 0 marks a comment on a personal share, and 0 or less
                    // means a comment on the site share alone. A personal share that cannot be
                    // found aborts rather than falling back to a site-share activity.
                    userShareThread = UserShareThreads.GetThread(shareComment.UserThreadID, false);

                    if (userShareThread == null)
                        return;

                    shareUser = Users.GetUser(userShareThread.UserID, false);
                }

                // Only a personal share whose owner is missing stops here; comments on a site share
                // with no personal share take the else branch below.
                if (userShareThread != null && shareUser == null)
                {
                    return;
                }




                UserActivity activity = new UserActivity();
                activity.ApplicationID = item.ApplicationID;
                activity.ActivityItemID = item.ItemID;
                activity.LeadingActorUserID = user.UserID;
                activity.LeadingActor = user.DisplayName;
                // Both are set only when UserThreadID > 0 led to a found share and owner, and this
                // branch uses a three-argument pattern: commenter link, owner link, linked
                // personal share.
                if (shareUser != null && userShareThread != null)
                {
                    activity.Subject = string.Format(
                        ResourceManager.GetString("Title_Pattern_Activity_NewUserShareComment", user.Language, e.ApplicationID),
                        SPBHtmlHelper.Instance().UserDisplayNameLink(user, true),
                        SPBHtmlHelper.Instance().UserDisplayNameLink(shareUser, true),
                        GetUserShareNameWithHyperlink(userShareThread)
                        );
                    if (userShareThread != null)
                        activity.IsPublic = userShareThread.PrivacyStatus == PrivacyStatuses.Public;
                    else
                        activity.IsPublic = true;
                }
                else
                {
                    // Site-share comments use a two-argument pattern, commenter link and linked
                    // site share, and are always marked public.
                    activity.Subject = string.Format(
                     ResourceManager.GetString("Title_Pattern_Activity_NewShareComment", user.Language, e.ApplicationID),
                     SPBHtmlHelper.Instance().UserDisplayNameLink(user, true),
                     GetShareNameWithHyperlink(shareThread)
                     );
                    activity.IsPublic = true;
                }
                // Even for personal-share comments this records the site share, so RelativeItemID
                // is the ShareThread ID rather than the UserShareThread ID.
                activity.RelativeItemID = shareThread.ThreadID;
                activity.RelativeItemName = shareThread.Subject;

                Activities.CreateUserActivity(activity);

                //个人分享不为私有时才发出好友动态
                if (userShareThread != null && userShareThread.PrivacyStatus != PrivacyStatuses.Privacy)
                {
                    // Site-share comments never reach friends, because userShareThread is null for
                    // them.
                    UserActivitySettings settings = Activities.GetUserActivitySettings(user.UserID, false);
                    // 评论者的好友级环境事件允许此活动项产生活动时才产生活动
                    if (settings.IsAllowedInActivityItemsOfSending(activityItemKey))
                    {
                        //产生好友动态
                        FriendActivity friendActivity = new FriendActivity();
                        friendActivity.ApplicationID = item.ApplicationID;
                        friendActivity.ActivityItemID = item.ItemID;
                        friendActivity.LeadingActorUserID = user.UserID;
                        friendActivity.LeadingActor = user.DisplayName;
                        friendActivity.Subject = activity.Subject;
                        // Receivers come from the commenter's friends, not from the share owner's.
                        List<int> receivUserIDs = Activities.GetFriendActivityReceiverUserIDsFromFriends(user, activityItemKey);

                        Activities.CreateFriendActivity(friendActivity, receivUserIDs);
                    }
                }
            }
        }

        /// <summary>
        /// Builds an anchor to the personal share page from the owner's user name, looked up by ID.
        /// Only the subject is HTML-encoded, and the URL and target are inserted as they are. With
        /// new-window display on, the result is &lt;a target="_blank"
        /// href="url"&gt;subject&lt;/a&gt;, and with it off the target is empty, giving &lt;a
        /// href="url"&gt;subject&lt;/a&gt;.
        /// </summary>
        private static string GetUserShareNameWithHyperlink(UserShareThread userShareThread)
        {
            string shareUrl = SiteUrls.Instance().ShowUserShareThread(UserID2UserNameDictionary.GetUserName(userShareThread.UserID), userShareThread);
            return string.Format("<a {0} href=\"{1}\">{2}</a>", HyperlinkTargetOfUserActivity, shareUrl, HttpUtility.HtmlEncode(userShareThread.SiteShareThread.Subject));
        }

        /// <summary>
        /// Same anchor format, but it links the site share page by thread ID and shows the site
        /// share's own subject.
        /// </summary>
        private static string GetShareNameWithHyperlink(ShareThread shareThread)
        {
            string shareUrl = SiteUrls.Instance().ShowShareThread(shareThread.ThreadID);
            return string.Format("<a {0} href=\"{1}\">{2}</a>", HyperlinkTargetOfUserActivity, shareUrl, HttpUtility.HtmlEncode(shareThread.Subject));
        }

    }
}
