/*
 * Turns photo events into activity-feed entries. Init hooks three photo events. When a photo, a
 * photo comment or a user tag is created, the matching handler looks up the ActivityItem for its
 * key and writes a UserActivity for the acting user. When privacy allows and the actor's settings
 * permit sending that item, it also writes a FriendActivity for the actor's friends. Deleting a
 * photo asks Activities to drop the photo's user and friend activities, and the static helpers
 * build the link and thumbnail HTML used in subjects and bodies.
 */
using System;
using System.Web;
using System.Xml.Linq;
using SpaceBuilder.Common;
using SpaceBuilder.Utils;
using SpaceBuilder.Web;

namespace SpaceBuilder.Photo.Modules
{
    public class DisposeActivityForPhotoSection : IPhotoModule
    {
        /// <summary>
        /// Holds either a target="_blank" attribute or an empty string. Because it is static
        /// readonly, it is computed once when the type is initialized, so a later change to
        /// OpenNewWindowInUserActivity does not reach links built in the same process.
        /// </summary>
        private static readonly string HyperlinkTargetOfUserActivity = SiteSettingsManager.GetSiteSettings().OpenNewWindowInUserActivity ? "target=\"_blank\"" : string.Empty;
        /// <summary>
        /// Only wires up handlers; the XElement configuration node is not read.
        /// </summary>
        public void Init(PhotoEventManager pem, XElement node)
        {
            pem.AfterPhotoCommentChange += new PhotoPostEventHandler(pem_AfterPhotoCommentChange);
            pem.AfterPhotoThreadChange += new PhotoThreadEventHandler(pem_AfterPhotoThreadChange);
            pem.AfterTagUserInPhotoChange += new TagUserInPhotoEventHandler(pem_AfterTagUserInPhotoChange);
        }

        /// <summary>
        /// Acts only when a tag is created. The operator who placed the tag is the leading actor,
        /// and the tagged user appears only inside the subject text.
        /// </summary>
        private void pem_AfterTagUserInPhotoChange(TagUserInPhoto tagUserInPhoto, GlobalEventArgs e)
        {
            if (e.State == ObjectState.Create)
            {
                User operatorUser = Users.GetUser(tagUserInPhoto.OperatorUserID, false);
                User taggedUser = Users.GetUser(tagUserInPhoto.UserID, false);
                // If either user cannot be loaded, nothing is written at all, not even the user
                // activity.
                if (operatorUser == null || taggedUser == null)
                    return;

                string activityItemKey = ActivityItemKeys.Instance().NewTagUserInPhoto();
                ActivityItem activityItem = Activities.GetActivityItem(activityItemKey);
                // Without an activity item definition for this key, this kind of activity is
                // switched off entirely.
                if (activityItem == null) return;

                PhotoThread photo = PhotoThreads.GetThread(tagUserInPhoto.ThreadID, null, false);

                UserActivity ua = new UserActivity();
                ua.ApplicationID = activityItem.ApplicationID;
                ua.ActivityItemID = activityItem.ItemID;
                ua.LeadingActorUserID = operatorUser.UserID;
                ua.LeadingActor = operatorUser.DisplayName;
                // The resource pattern is resolved in the operator's language and receives three
                // links: {0} operator, {1} photo, {2} tagged user.
                ua.Subject = string.Format(ResourceManager.GetString("Title_Pattern_Activity_NewTagUserInPhoto", operatorUser.Language, e.ApplicationID),
                    SPBHtmlHelper.Instance().UserDisplayNameLink(operatorUser, true),
                    GetPhotoNameWithHyperlink(photo),
                    SPBHtmlHelper.Instance().UserDisplayNameLink(taggedUser, true));
                ua.Body = GetImageHtml(photo);
                // Anything other than Privacy counts as public for the actor's own entry, so an
                // OnlyFriend photo still yields IsPublic true.
                ua.IsPublic = photo.PrivacyStatus != PrivacyStatuses.Privacy;
                ua.RelativeItemID = photo.ThreadID;
                ua.RelativeItemName = photo.Subject;
                Activities.CreateUserActivity(ua);

                // Friend entries are sent only for Public or OnlyFriend photos. Any other status
                // stops after the user activity.
                if (photo.PrivacyStatus == PrivacyStatuses.Public || photo.PrivacyStatus == PrivacyStatuses.OnlyFriend)
                {
                    UserActivitySettings settings = Activities.GetUserActivitySettings(operatorUser.UserID, false);
                    // The operator's own activity settings decide whether this item type is pushed
                    // to friends.
                    if (settings.IsAllowedInActivityItemsOfSending(activityItemKey))
                    {
                        FriendActivity fa = new FriendActivity();
                        fa.ApplicationID = activityItem.ApplicationID;
                        fa.ActivityItemID = activityItem.ItemID;
                        fa.LeadingActorUserID = operatorUser.UserID;
                        fa.LeadingActor = operatorUser.DisplayName;
                        // Reuses the subject already formatted in the operator's language, so
                        // friends see it in that language as well.
                        fa.Subject = ua.Subject;
                        fa.Body = GetImageHtml(photo);
                        fa.RelativeItemID = photo.ThreadID;
                        fa.RelativeItemName = photo.Subject;
                        // The receiver list is the operator's friends, filtered for this item key.
                        // It is edited in place on the next line before being sent.
                        System.Collections.Generic.List<int> userIDs = Activities.GetFriendActivityReceiverUserIDsFromFriends(operatorUser, activityItemKey);
                        userIDs.Remove(taggedUser.UserID);   //去掉被圈者
                        // If the tagged user was not among the receivers, Remove changes nothing
                        // and the rest still get the entry.
                        Activities.CreateFriendActivity(fa, userIDs);
                    }
                }
            }
        }

        /// <summary>
        /// Creation publishes a NewPhoto activity and deletion removes activities keyed by the
        /// photo application and ThreadID. Any other state does nothing.
        /// </summary>
        private void pem_AfterPhotoThreadChange(PhotoThread photo, GlobalEventArgs e)
        {
            if (e.State == ObjectState.Create)
            {
                User user = Users.GetUser(photo.OwnerUserID, false);
                if (user == null) return;

                string activityItemKey = ActivityItemKeys.Instance().NewPhoto();
                ActivityItem activityItem = Activities.GetActivityItem(activityItemKey);
                if (activityItem == null) return;

                // The category is loaded because its privacy also gates friend delivery below,
                // alongside the photo's own privacy.
                UserCategory category = UserCategoryManager.Instance(UserCategoryItemKeys.Instance().Photo()).GetUserCategory(photo.UserCategoryID, true);

                UserActivity ua = new UserActivity();
                ua.ApplicationID = activityItem.ApplicationID;
                ua.ActivityItemID = activityItem.ItemID;
                ua.LeadingActorUserID = user.UserID;
                ua.LeadingActor = user.DisplayName;
                // Pattern arguments in the owner's language: {0} owner link, {1} category link,
                // {2} photo link.
                ua.Subject = string.Format(ResourceManager.GetString("Title_Pattern_Activity_NewPhoto", user.Language, e.ApplicationID),
                    SPBHtmlHelper.Instance().UserDisplayNameLink(user, true),
                    GetCategoryNameWithHyperlink(photo),
                    GetPhotoNameWithHyperlink(photo));
                ua.Body = GetImageHtml(photo);
                ua.IsPublic = photo.PrivacyStatus != PrivacyStatuses.Privacy;
                ua.RelativeItemID = photo.ThreadID;
                ua.RelativeItemName = photo.Subject;
                Activities.CreateUserActivity(ua);

                // Both the photo and its category must be Public or OnlyFriend. For example, a
                // Public photo in a Privacy category still gets the owner's UserActivity with
                // IsPublic true, but no FriendActivity.
                if ((photo.PrivacyStatus == PrivacyStatuses.Public || photo.PrivacyStatus == PrivacyStatuses.OnlyFriend) &&
                    (category.PrivacyStatus == PrivacyStatuses.Public || category.PrivacyStatus == PrivacyStatuses.OnlyFriend))
                {
                    UserActivitySettings settings = Activities.GetUserActivitySettings(user.UserID, false);
                    if (settings.IsAllowedInActivityItemsOfSending(activityItemKey))
                    {
                        FriendActivity fa = new FriendActivity();
                        fa.ApplicationID = activityItem.ApplicationID;
                        fa.ActivityItemID = activityItem.ItemID;
                        fa.LeadingActorUserID = user.UserID;
                        fa.LeadingActor = user.DisplayName;
                        fa.Subject = ua.Subject;
                        fa.Body = GetImageHtml(photo);
                        fa.RelativeItemID = photo.ThreadID;
                        fa.RelativeItemName = photo.Subject;
                        System.Collections.Generic.List<int> userIDs = Activities.GetFriendActivityReceiverUserIDsFromFriends(user, activityItemKey);
                        Activities.CreateFriendActivity(fa, userIDs);
                    }
                }
            }
            else if (e.State == ObjectState.Delete)
            {
                // Uses ThreadID, matching the RelativeItemID written for photo and tag activities
                // when they were created.
                Activities.DeleteUserAndFriendActivities(ApplicationIDs.Instance().Photo(), photo.ThreadID);
            }
        }

        /// <summary>
        /// Acts on comment creation only. Unlike the other handlers, here the commenter's own entry
        /// is private unless the photo is visible and the comment is approved.
        /// </summary>
        private void pem_AfterPhotoCommentChange(PhotoComment photoComment, GlobalEventArgs e)
        {
            if (e.State == ObjectState.Create)
            {
                User user = Users.GetUser(photoComment.UserID, false);
                if (user == null)
                    return;
                // Stays false unless the privacy and approval check below passes.
                bool isPublic = false;

                PhotoThread photo = PhotoThreads.GetThread(photoComment.ThreadID, null, false);
                // A missing photo or photo owner stops the handler before any activity is built.
                if (photo == null)
                    return;
                User photoOwner = Users.GetUser(photo.OwnerUserID, false);
                if (photoOwner == null)
                    return;

                string activityItemKey = ActivityItemKeys.Instance().NewPhotoComment();
                ActivityItem activityItem = Activities.GetActivityItem(activityItemKey);
                if (activityItem == null) return;

                // Example: an unapproved comment on a Public photo leaves isPublic false, so the
                // commenter's entry is private and no friend entry is sent.
                if ((photo.PrivacyStatus == PrivacyStatuses.OnlyFriend || photo.PrivacyStatus == PrivacyStatuses.Public) && photoComment.IsApproved)
                    isPublic = true;

                UserActivity ua = new UserActivity();
                ua.ApplicationID = activityItem.ApplicationID;
                ua.ActivityItemID = activityItem.ItemID;
                ua.LeadingActorUserID = user.UserID;
                ua.LeadingActor = user.DisplayName;
                // Pattern arguments in the commenter's language: {0} commenter link, {1} photo
                // owner link, {2} photo link.
                ua.Subject = string.Format(ResourceManager.GetString("Title_Pattern_Activity_NewPhotoComment", user.Language, e.ApplicationID),
                    SPBHtmlHelper.Instance().UserDisplayNameLink(user, true),
                    SPBHtmlHelper.Instance().UserDisplayNameLink(photoOwner, true),
                    GetPhotoNameWithHyperlink(photo));
                // The comment body is shortened by HtmlUtils.TrimHtml with a limit of 250.
                ua.Body = HtmlUtils.TrimHtml(photoComment.Body, 250);
                ua.IsPublic = isPublic;
                // RelativeItemID is the comment's PostID rather than the thread ID, and
                // RelativeItemName is left unset.
                ua.RelativeItemID = photoComment.PostID;
                Activities.CreateUserActivity(ua);

                if (isPublic)
                {
                    UserActivitySettings settings = Activities.GetUserActivitySettings(user.UserID, false);
                    if (settings.IsAllowedInActivityItemsOfSending(activityItemKey))
                    {
                        FriendActivity fa = new FriendActivity();
                        fa.ApplicationID = activityItem.ApplicationID;
                        fa.ActivityItemID = activityItem.ItemID;
                        fa.LeadingActorUserID = user.UserID;
                        fa.LeadingActor = user.DisplayName;
                        fa.Subject = ua.Subject;
                        fa.Body = HtmlUtils.TrimHtml(photoComment.Body, 250);
                        fa.RelativeItemID = photoComment.PostID;
                        System.Collections.Generic.List<int> userIDs = Activities.GetFriendActivityReceiverUserIDsFromFriends(user, activityItemKey);
                        Activities.CreateFriendActivity(fa, userIDs);
                    }
                }
            }

        }

        /// <summary>
        /// The title attribute carries the full encoded subject. The visible text is the subject
        /// cut by StringUtils.Trim to 9 with an empty suffix argument, then encoded.
        /// </summary>
        private static string GetPhotoNameWithHyperlink(PhotoThread photo)
        {
            return string.Format("<a {0} href=\"{1}\" title=\"{2}\">{3}</a>",
                HyperlinkTargetOfUserActivity,
                SiteUrls.Instance().ShowPicture(UserID2UserNameDictionary.GetUserName(photo.OwnerUserID), photo.ThreadID),
                HttpUtility.HtmlEncode(photo.Subject),
                HttpUtility.HtmlEncode(StringUtils.Trim(photo.Subject, 9, string.Empty)));
        }

        /// <summary>
        /// The URL always uses UserCategoryID. The link text is empty when photo.UserCategory is
        /// null, which gives an anchor with no visible text.
        /// </summary>
        private static string GetCategoryNameWithHyperlink(PhotoThread photo)
        {
            return string.Format("<a {0} href=\"{1}\">{2}</a>",
                 HyperlinkTargetOfUserActivity,
                 SiteUrls.Instance().ShowPhotoCategory(UserID2UserNameDictionary.GetUserName(photo.OwnerUserID), photo.UserCategoryID),
                 photo.UserCategory == null ? string.Empty : HttpUtility.HtmlEncode(photo.UserCategory.CategoryName));
        }

        /// <summary>
        /// Wraps the thumbnail in a link to the picture page. The format placeholders are not in
        /// argument order: {2} target, {3} page URL, {0} thumbnail URL, {1} encoded subject used as
        /// alt text.
        /// </summary>
        public static string GetImageHtml(PhotoThread photo)
        {
            return string.Format("<a {2} href=\"{3}\"><img src=\"{0}\" border=\"0\" alt=\"{1}\" /></a>",
                SiteUrls.Instance().PictureUrl(photo.ThreadID, PhotoImageType.Thumbnail),
                HttpUtility.HtmlEncode(photo.Subject),
                HyperlinkTargetOfUserActivity,
                SiteUrls.Instance().ShowPicture(UserID2UserNameDictionary.GetUserName(photo.OwnerUserID), photo.ThreadID));
        }
    }
}
