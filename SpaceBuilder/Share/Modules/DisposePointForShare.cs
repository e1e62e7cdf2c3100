/*
 * Turns share activity into user point records by subscribing three handlers to the share event
 * manager, so Init must be called with that manager before any points are recorded. The thread and
 * comment handlers pick a point item role from the point direction and a localized description
 * from the object state, then create records for the owner of the item. Together, direction and
 * state tell creation, deletion and the two moderation outcomes apart. The user-share handler adds
 * or removes points when a user adds or removes a share. On removal, it also removes the
 * thread-deletion points when that user first published the shared thread.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using SpaceBuilder.Common;
using SpaceBuilder.Share;

namespace SpaceBuilder.Share.Modules
{
    /// <summary>
    /// 积分处理
    /// </summary>
    public class DisposePointForShare : IShareModule
    {
        public void Init(ShareEventManager em, XElement xElement)
        {
            // Handlers stay attached to the manager for as long as it lives; each Init call adds
            // another set.
            em.AfterUserShareThreadChange += new UserShareThreadEventHandler(em_AfterUserShareThreadChange);
            em.AfterPointChangeOfShareThread += new PointChangeOfShareThreadHandler(em_AfterPointChangeOfShareThread);
            em.AfterPointChangeOfShareComment += new PointChangeOfShareCommentHandler(em_AfterPointChangeOfShareComment);
        }

        void em_AfterPointChangeOfShareComment(ShareComment comment, GlobalEventArgs e, UserPointDirection userPointDirection)
        {
            // Any other state, such as an update, records no points.
            if (e.State == ObjectState.Create || e.State == ObjectState.Delete)
            {
                UserPointItemRole uipIR = null;
                string itemDescription = string.Empty;

                // The thread is only needed for its subject in the description; if it cannot be
                // found, nothing is recorded.
                ShareThread thread = ShareThreads.GetThread(comment.ThreadID, false);
                if (thread == null)
                    return;

                // Increase with a Delete state means the comment passed moderation, so the
                // approval text is used.
                if (userPointDirection == UserPointDirection.Increase)
                {
                    // Increase always uses the create-comment role, whatever the state.
                    uipIR = Points.GetUserPointItemRole(UserPointItemKeys.Instance().CreateShareComment());

                    if(e.State == ObjectState.Create)
                        itemDescription = string.Format(ResourceManager.GetString("Title_Pattern_Point_CreateShareComment", Globals.GetCurrentUserLanguage(), e.ApplicationID), thread.Subject);
                    else
                        itemDescription = string.Format(ResourceManager.GetString("Title_Pattern_Point_ShareCommentAuditingSuccess", Globals.GetCurrentUserLanguage(), e.ApplicationID), thread.Subject);

                }
                else
                {
                    // For example, a Decrease with a Delete state uses this role with the deletion
                    // text and the comment body, passed through HtmlUtils.TrimHtml with a limit of
                    // 128.
                    uipIR = Points.GetUserPointItemRole(UserPointItemKeys.Instance().DeleteShareComment());

                    // Decrease with a non-Delete state means moderation rejected the comment.
                    if (e.State == ObjectState.Delete)
                        itemDescription = string.Format(ResourceManager.GetString("Title_Pattern_Point_DeleteShareComment", Globals.GetCurrentUserLanguage(), e.ApplicationID), SpaceBuilder.Utils.HtmlUtils.TrimHtml(comment.Body, 128));
                    else
                        itemDescription = string.Format(ResourceManager.GetString("Title_Pattern_Point_ShareCommentAuditingFail", Globals.GetCurrentUserLanguage(), e.ApplicationID), SpaceBuilder.Utils.HtmlUtils.TrimHtml(comment.Body, 128));
                }

                // A role can be missing for a key, and then no record is made.
                if (uipIR == null)
                    return;

                // Points go to the comment's author, not the thread's owner, and the item name
                // uses the current user's language.
                List<UserPointRecord> lstUPR = Points.PopulateUserPointRecords(uipIR, comment.UserID, uipIR.GetMultilingualItemName(Globals.GetCurrentUserLanguage()), itemDescription);
                Points.CreateUserPointRecords(lstUPR);
            }

        }

        /// <summary>
        /// This mirrors the comment handler, but every description uses the thread subject and
        /// points go to the thread's owner.
        /// </summary>
        private void em_AfterPointChangeOfShareThread(ShareThread thread, GlobalEventArgs e, UserPointDirection userPointDirection)
        {
            if (e.State == ObjectState.Create || e.State == ObjectState.Delete)
            {
                UserPointItemRole uipIR = null;
                string itemDescription = string.Empty;

                if (userPointDirection == UserPointDirection.Increase)
                {
                    uipIR = Points.GetUserPointItemRole(UserPointItemKeys.Instance().CreateShareThread());

                    // With Increase, a Delete state stands for passing moderation rather than
                    // creation.
                    if (e.State == ObjectState.Create)
                        itemDescription = string.Format(ResourceManager.GetString("Title_Pattern_Point_CreateShareThread", Globals.GetCurrentUserLanguage(), e.ApplicationID), thread.Subject);
                    else
                        itemDescription = string.Format(ResourceManager.GetString("Title_Pattern_Point_ShareThreadAuditingSuccess", Globals.GetCurrentUserLanguage(), e.ApplicationID), thread.Subject);
                }
                else
                {
                    // Decrease always uses the delete-thread role; state only picks between
                    // deletion and failed moderation text.
                    uipIR = Points.GetUserPointItemRole(UserPointItemKeys.Instance().DeleteShareThread());

                    if (e.State == ObjectState.Delete)
                        itemDescription = string.Format(ResourceManager.GetString("Title_Pattern_Point_DeleteUserShareThread", Globals.GetCurrentUserLanguage(), e.ApplicationID), thread.Subject);
                    else
                        itemDescription = string.Format(ResourceManager.GetString("Title_Pattern_Point_ShareThreadAuditingFail", Globals.GetCurrentUserLanguage(), e.ApplicationID), thread.Subject);
                }

                if (uipIR == null)
                    return;

                List<UserPointRecord> lstUPR = Points.PopulateUserPointRecords(uipIR, thread.UserID, uipIR.GetMultilingualItemName(Globals.GetCurrentUserLanguage()), itemDescription);
                Points.CreateUserPointRecords(lstUPR);
            }
        }

        void em_AfterUserShareThreadChange(UserShareThread usharethread, GlobalEventArgs e)
        {
            List<UserPointRecord> lstUPR = new List<UserPointRecord>();
            UserPointItemRole uipIR = null;
            string itemDescription = string.Empty;

            // The user's own language is used for the descriptions below, so a missing user stops
            // the handler before any record is made.
            User user = Users.GetUser(usharethread.UserID, false);
            if (user == null)
                return;

            // Only Create and Delete change points; any other state (such as an edit) is ignored.
            if (e.State == ObjectState.Create)
            {

                uipIR = Points.GetUserPointItemRole(UserPointItemKeys.Instance().CreateUserShareThread());
                // The description is the localized message, a full-width colon and the subject of
                // the site thread being shared.
                itemDescription = ResourceManager.GetString("Message_AddUserShare", user.Language, ApplicationIDs.Instance().Share()) + "："+ usharethread.SiteShareThread.Subject;

            }
            else if (e.State == ObjectState.Delete)
            {
                uipIR = Points.GetUserPointItemRole(UserPointItemKeys.Instance().DeleteUserShareThread());
                itemDescription = ResourceManager.GetString("Message_DeleteUserShare", user.Language, ApplicationIDs.Instance().Share()) + "："+ usharethread.SiteShareThread.Subject;
            
            }

            // This is null for states other than Create and Delete, or when no role is configured
            // for the key.
            if (uipIR == null)
                return;

            lstUPR = Points.PopulateUserPointRecords(uipIR, usharethread.UserID, uipIR.GetMultilingualItemName(Globals.GetCurrentUserLanguage()), itemDescription);

            Points.CreateUserPointRecords(lstUPR);
            // When the person removing the share is the one who first published the site thread, a
            // second deduction follows, under the thread-deletion role.
            if (e.State == ObjectState.Delete && usharethread.SiteShareThread.UserID == usharethread.UserID)
            {
                uipIR = Points.GetUserPointItemRole(UserPointItemKeys.Instance().DeleteShareThread());
                // If that role is missing, only the first deduction, already saved, remains.
                if (uipIR == null)
                    return;
                // The description is three parts joined: a localized prefix, a colon with the
                // subject, and a localized deleted suffix.
                itemDescription =  ResourceManager.GetString("首次发布的分享", user.Language, ApplicationIDs.Instance().Share()) +"："+ usharethread.SiteShareThread.Subject + ResourceManager.GetString("Message_Deleted", user.Language, ApplicationIDs.Instance().Share());

                lstUPR = Points.PopulateUserPointRecords(uipIR, usharethread.UserID, uipIR.GetMultilingualItemName(Globals.GetCurrentUserLanguage()), itemDescription);
                Points.CreateUserPointRecords(lstUPR);

            }
        }


    }
}
