/*
 * Sends notices, rather than feed entries, when a photo comment or a user tag is created. Each
 * handler first works out who receives the notice and looks up the NoticeItem for its key. It then
 * fills a NoticeRecord with the receiver, the actor, the related photo and an HTML subject, and
 * passes it to the notice processor. A missing photo, user, receiver or notice item ends the
 * handler without a notice.
 */
using System.Web;
using System.Xml.Linq;
using SpaceBuilder.Common;
using SpaceBuilder.Web;

namespace SpaceBuilder.Photo.Modules
{
    public class DisposeNoticeForPhotoSection : IPhotoModule
    {
        /// <summary>
        /// Same site-settings-derived target attribute as in the activity module, kept here as a
        /// separate static copy.
        /// </summary>
        private static readonly string HyperlinkTargetOfUserActivity = SiteSettingsManager.GetSiteSettings().OpenNewWindowInUserActivity ? "target=\"_blank\"" : string.Empty;
        public void Init(PhotoEventManager pem, XElement node)
        {
            pem.AfterPhotoCommentChange += new PhotoPostEventHandler(pem_AfterPhotoCommentChange);
            pem.AfterTagUserInPhotoChange += new TagUserInPhotoEventHandler(pem_AfterTagUserInPhotoChange);
           
        }

        private void pem_AfterPhotoCommentChange(PhotoComment photoComment, GlobalEventArgs e)
        {
            if (e.State == ObjectState.Create)
            {
                PhotoThread photo = PhotoThreads.GetThread(photoComment.ThreadID, null, false);
                // Comments written by the photo owner never notify anyone. Example: an owner
                // replying on their own photo sends no notice, even when the reply is to someone
                // else's comment.
                if (photo == null || photoComment.UserID == photo.OwnerUserID)
                    return;

                string noticeItemKey = NoticeItemKeys.Instance().NewPhotoComment();
                NoticeItem noticeItem = NoticeSettingsManager.GetNoticeItem(noticeItemKey);
                if (noticeItem == null) return;

                User receiver = null;
                // A reply (ParentID > 0) notifies the author of the parent comment, while a
                // top-level comment notifies the photo owner. If the parent comment cannot be
                // loaded, receiver stays null and nothing is sent.
                if (photoComment.ParentID > 0)
                {
                    PhotoComment parentComment = PhotoComments.Get(photoComment.ParentID, null, false);
                    if (parentComment != null)
                        receiver = Users.GetUser(parentComment.UserID, false);
                }
                else
                    receiver = Users.GetUser(photo.OwnerUserID, false);

                if (receiver == null)
                    return;

                NoticeRecord nr = new NoticeRecord();
                nr.UserID = receiver.UserID;
                nr.Receiver = receiver.DisplayName;
                nr.ApplicationID = ApplicationIDs.Instance().Photo();
                nr.NoticeItemID = noticeItem.ItemID;
                nr.NoticeItemKey = noticeItem.ItemKey;
                nr.LeadingActorUserID = photoComment.UserID;
                // The actor name comes from the comment's stored Author, with no user lookup for
                // the commenter.
                nr.LeadingActor = photoComment.Author;
                nr.LeadingActorUrl = SiteUrls.Instance().UserChannelHome(nr.LeadingActorUserID, ApplicationIDs.Instance().Photo());
                nr.RelativeItemID = photo.ThreadID;
                nr.RelativeItemName = photo.Subject;
                // Pattern arguments in the receiver's language: {0} commenter link, {1} photo link
                // that includes the comment's PostID.
                nr.Subject = string.Format(ResourceManager.GetString("Title_Pattern_Notice_NewPhotoComment", receiver.Language, e.ApplicationID),
                    SPBHtmlHelper.Instance().UserDisplayNameLink(photoComment.UserID, photoComment.Author, true),
                    GetPhotoNameWithHyperlink(photo, photoComment));
                // This URL omits the comment ID, unlike the link inside the subject.
                nr.RelativeItemUrl = SiteUrls.Instance().ShowPicture(UserID2UserNameDictionary.GetUserName(photo.OwnerUserID),photo.ThreadID);
                NoticeProcessorFactory.Instance().ProcessNotice(nr);
            }

        }
        /// <summary>
        /// Notifies the tagged user when a tag is created. All three lookups run before the null
        /// check, so one failure is enough to skip the notice.
        /// </summary>
        private void pem_AfterTagUserInPhotoChange(TagUserInPhoto tagUserInPhoto, GlobalEventArgs e)
        {
            if (e.State == ObjectState.Create)
            {
                User operatorUser = Users.GetUser(tagUserInPhoto.OperatorUserID, false);
                User taggedUser = Users.GetUser(tagUserInPhoto.UserID, false);
                PhotoThread photo = PhotoThreads.GetThread(tagUserInPhoto.ThreadID, null, false);
                if (operatorUser == null || taggedUser == null || photo == null)
                    return;

                string noticeItemKey = NoticeItemKeys.Instance().NewTagUserInPhoto();
                NoticeItem noticeItem = NoticeSettingsManager.GetNoticeItem(noticeItemKey);
                if (noticeItem == null) return;

                NoticeRecord nr = new NoticeRecord();
                nr.UserID = tagUserInPhoto.UserID;
                nr.Receiver = taggedUser.DisplayName;
                nr.ApplicationID = ApplicationIDs.Instance().Photo();
                nr.NoticeItemID = noticeItem.ItemID;
                nr.NoticeItemKey = noticeItem.ItemKey;
                nr.LeadingActorUserID = tagUserInPhoto.OperatorUserID;
                nr.LeadingActor = operatorUser.DisplayName;
                nr.LeadingActorUrl = SiteUrls.Instance().UserChannelHome(nr.LeadingActorUserID, ApplicationIDs.Instance().Photo());
                nr.RelativeItemID = tagUserInPhoto.ThreadID;
                nr.RelativeItemName = photo.Subject;
                // Built from a fixed format string rather than a language resource: {0} operator
                // link, {1} picture URL, {2} encoded subject. This link carries no target
                // attribute.
                nr.Subject = string.Format("{0}在照片<a href=\"{1}\">{2}</a>中把您圈了出来！",
                    SPBHtmlHelper.Instance().UserDisplayNameLink(operatorUser, true),
                    SiteUrls.Instance().ShowPicture(UserID2UserNameDictionary.GetUserName(photo.OwnerUserID), photo.ThreadID),
                    HttpUtility.HtmlEncode(photo.Subject));
                nr.RelativeItemUrl = SiteUrls.Instance().ShowPicture(UserID2UserNameDictionary.GetUserName(photo.OwnerUserID), photo.ThreadID);
                NoticeProcessorFactory.Instance().ProcessNotice(nr);
            }
        }

        /// <summary>
        /// Passes the comment's PostID as a third argument to ShowPicture. The link text is the
        /// full encoded subject, with no truncation or title.
        /// </summary>
        private static string GetPhotoNameWithHyperlink(PhotoThread photo, PhotoComment comment)
        {
            return string.Format("<a {0} href=\"{1}\">{2}</a>",
                HyperlinkTargetOfUserActivity,
                SiteUrls.Instance().ShowPicture(UserID2UserNameDictionary.GetUserName(photo.OwnerUserID), photo.ThreadID, comment.PostID),
                HttpUtility.HtmlEncode(photo.Subject));
        }
    }
}
