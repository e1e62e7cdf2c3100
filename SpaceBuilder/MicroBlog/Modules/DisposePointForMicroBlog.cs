/*
 * Turns microblog thread and comment events into user point records. Init subscribes two handlers
 * to the MicroBlogEventManager; each ignores states other than Create and Delete, stops if the
 * author cannot be loaded, then picks a point item role by the point direction and a localized
 * record title by the state. The role's item name uses the language from
 * Globals.GetCurrentUserLanguage, while the title uses the author's language. Records are built by
 * Points.PopulateUserPointRecords and saved by Points.CreateUserPointRecords.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using SpaceBuilder.Common;
using SpaceBuilder.MicroBlog;
using SpaceBuilder.Utils;


namespace SpaceBuilder.MicroBlog.Modules
{
    public class DisposePointForMicroBlog : IMicroBlogModule
    {
        #region IMicroBlogModule Members

        public void Init(MicroBlogEventManager em, XElement node)
        {
            em.AfterPointChangeOfMicroBlogComent += new PointChangeOfMicroBlogCommentHandler(em_AfterPointChangeOfMicroBlogComent);
            em.AfterPointChangeOfMicroBlogThread += new PointChangeOfMicroBlogThreadHandler(em_AfterPointChangeOfMicroBlogThread);
        }

        void em_AfterPointChangeOfMicroBlogThread(MicroBlogThread thread, GlobalEventArgs e, UserPointDirection userPointDirection)
        {
            if (e.State == ObjectState.Create || e.State == ObjectState.Delete)
            {
                UserPointItemRole userPointItemRole = null;
                string recordTitle = string.Empty;

                User user = Users.GetUser(thread.UserID, false);
                if (user == null) return;
                // Direction picks the role and state picks the title: Increase with Create is a
                // new thread, Increase with Delete gets the auditing-success title, Decrease with
                // Delete is a deletion and Decrease with Create gets the auditing-fail title.
                // Every title quotes the thread body passed through HtmlUtils.TrimHtml with 14.
                if (userPointDirection == UserPointDirection.Increase)
                {
                    userPointItemRole = Points.GetUserPointItemRole(UserPointItemKeys.Instance().CreateMicroBlogThread());
                    if (e.State == ObjectState.Create)
                        recordTitle = string.Format(ResourceManager.GetString("Title_Pattern_Point_CreateMicroBlogThread", user.Language, e.ApplicationID),
                                HtmlUtils.TrimHtml(thread.Body, 14));
                    else
                        recordTitle = string.Format(ResourceManager.GetString("Title_Pattern_Point_MicroBlogThreadAuditingSuccess", user.Language, e.ApplicationID),
                            HtmlUtils.TrimHtml(thread.Body, 14));

                }
                else
                {
                    userPointItemRole = Points.GetUserPointItemRole(UserPointItemKeys.Instance().DeleteMicroBlogThread());
                    if (e.State == ObjectState.Delete)
                        recordTitle = string.Format(ResourceManager.GetString("Title_Pattern_Point_DeleteMicroBlogThread", user.Language, e.ApplicationID),
                                HtmlUtils.TrimHtml(thread.Body, 14));
                    else
                        recordTitle = string.Format(ResourceManager.GetString("Title_Pattern_Point_MicroBlogThreadAuditingFail", user.Language, e.ApplicationID),
                                HtmlUtils.TrimHtml(thread.Body, 14));
                }

                // If GetUserPointItemRole returns null, no records are created and the title built
                // above is dropped.
                if (userPointItemRole == null) return;
                // Points go to thread.OwnerUserID, while the user whose language formats the title
                // is thread.UserID.
                List<UserPointRecord> userPointRecords = Points.PopulateUserPointRecords(userPointItemRole, thread.OwnerUserID, userPointItemRole.GetMultilingualItemName(Globals.GetCurrentUserLanguage()), recordTitle);
                Points.CreateUserPointRecords(userPointRecords);
            }
        }

        /// <summary>
        /// Uses the same direction and state table as the thread handler, keyed on the comment
        /// point items; here the points always go to comment.UserID.
        /// </summary>
        void em_AfterPointChangeOfMicroBlogComent(MicroBlogComment comment, GlobalEventArgs e, UserPointDirection userPointDirection)
        {
            if (e.State == ObjectState.Create || e.State == ObjectState.Delete)
            {
                UserPointItemRole userPointItemRole = null;

                User user = Users.GetUser(comment.UserID, false);
                if (user == null) return;
                string recordTitle = string.Empty;
                // The parent thread is loaded only for titles: Increase titles quote the thread's
                // trimmed body, Decrease titles quote the comment's own body.
                MicroBlogThread thread = MicroBlogThreads.GetThread(comment.ThreadID, false);

                if (userPointDirection == UserPointDirection.Increase)
                {
                    userPointItemRole = Points.GetUserPointItemRole(UserPointItemKeys.Instance().CreateMicroBlogComment());
                    if (e.State == ObjectState.Create)
                        recordTitle = string.Format(ResourceManager.GetString("Title_Pattern_Point_CreateMicroBlogComment", user.Language, e.ApplicationID), HtmlUtils.TrimHtml(thread.Body, 14));
                    else
                        recordTitle = string.Format(ResourceManager.GetString("Title_Pattern_Point_MicroBlogCommentAuditingSuccess", user.Language, e.ApplicationID), HtmlUtils.TrimHtml(thread.Body, 14));

                }
                else
                {
                    userPointItemRole = Points.GetUserPointItemRole(UserPointItemKeys.Instance().DeleteMicroBlogComment());
                    if (e.State == ObjectState.Delete)
                        recordTitle = string.Format(ResourceManager.GetString("Title_Pattern_Point_DeleteMicroBlogComment", user.Language, e.ApplicationID), HtmlUtils.TrimHtml(comment.Body, 14));
                    else
                        recordTitle = string.Format(ResourceManager.GetString("Title_Pattern_Point_MicroBlogCommentAuditingFail", user.Language, e.ApplicationID), HtmlUtils.TrimHtml(comment.Body, 14));
                }

                if (userPointItemRole == null) return;
                List<UserPointRecord> userPointRecords = Points.PopulateUserPointRecords(userPointItemRole, comment.UserID, userPointItemRole.GetMultilingualItemName(Globals.GetCurrentUserLanguage()), recordTitle);
                Points.CreateUserPointRecords(userPointRecords);
            }
        }
        #endregion
    }
}
