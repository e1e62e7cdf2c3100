/*
 * Runs vote comments through auditing, listing, moderation and deletion while capturing the
 * point-change event raised for each comment. Per the site's configuration, a content
 * administrator's comment is shown at once and other comments wait for audit. The handler is
 * attached through the event manager and removed in finally, so later tests do not feed the list.
 * The recorded events show which comments gained or lost points and in what order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SpaceBuilder.Common;
using SpaceBuilder.Vote;
using Xunit;

namespace SpaceBuilder.Tests.Vote
{
    public class VoteCommentsTests
    {
        [Fact]
        public void CommentsAreAuditedListedModeratedAndDeletedWithTheirPointEvents()
        {
            // The site audits vote comments (configuration), except those of content administrators.
            Database.StoreUser(10031, "vote_admin");
            // The flag is set directly in the users table so that member 10031 counts as a content
            // administrator.
            Database.Execute("update spb_Users set IsContentAdministrator = 1 where UserID = 10031");
            Database.StoreUser(10032, "vote_member");
            int threadID = Votes.Create(10030, 10030, "Comments?", "yes").ThreadID;

            List<string> points = new List<string>();
            // Filtering on threadID keeps events from other tests' comments out of the list.
            PointChangeOfVoteCommentHandler handler = (c, e, direction) => { if (c.ThreadID == threadID) points.Add(c.Body + " " + direction); };
            // Instance is not public, so reflection fetches the manager the event lives on.
            VoteEventManager events = (VoteEventManager)typeof(VoteEventManager).GetMethod("Instance", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            events.AfterPointChangeOfVoteComment += handler;
            try
            {
                VoteComment shown = VoteComments.CreateComment(new VoteComment { ThreadID = threadID, ThreadOwnerID = 10030, PresentAreaID = Votes.AreaID, UserID = 10031, Author = "vote_admin", Body = "first" });
                VoteComment waiting = VoteComments.CreateComment(new VoteComment { ThreadID = threadID, ThreadOwnerID = 10030, PresentAreaID = Votes.AreaID, UserID = 10032, Author = "vote_member", Body = "second" });
                Assert.Equal(AuditingStatuses.UnAudited_PublicAccessible, shown.AuditingStatus);
                // The waiting comment's status is read back fresh rather than taken from the
                // returned object.
                Assert.Equal(AuditingStatuses.Unaudited, VoteComments.GetComment(waiting.CommentID, true).AuditingStatus);

                // The public lists hold the shown comment only; the admin's list the waiting one.
                PagingDataSet<VoteComment> page = VoteComments.GetCommentsOfThread(threadID, 1, true);
                Assert.Equal(new[] { "first" }, page.Records.Select(c => c.Body));
                Assert.Equal(1, page.TotalRecords);
                Assert.Equal(new[] { "first" }, VoteComments.GetComments(10030, 1).Records.Select(c => c.Body));
                Assert.Equal(new[] { "first" }, VoteComments.GetTopRecentComments(10030, 5).Select(c => c.Body));
                // The keyword "sec" and the Waiting filter find only the unaudited comment in the
                // admin list.
                Assert.Equal(new[] { "second" }, VoteComments.GetCommentsForAdmin(Votes.AreaID, 10030, 0, "sec", AuditingStatusesForDisplay.Waiting, 10, 1).Records.Select(c => c.Body));

                // Approving the waiting comment raises its points; deleting the shown one below
                // takes its points back.
                VoteComments.UpdateAuditingStatus(new List<int> { waiting.CommentID }, AuditingStatuses.UnAudited_PublicAccessible);
                Assert.Equal(AuditingStatuses.UnAudited_PublicAccessible, VoteComments.GetComment(waiting.CommentID, true).AuditingStatus);
                VoteComments.DeleteComment(shown.CommentID);
                Assert.Null(VoteComments.GetComment(shown.CommentID, true));
                Assert.Null(VoteDataProvider.Instance().GetVoteComment(shown.CommentID));
            }
            finally
            {
                events.AfterPointChangeOfVoteComment -= handler;
            }
            // The expected order is: first gains points on creation, second gains them on
            // approval, and first loses them on deletion.
            Assert.Equal(new[] { "first Increase", "second Increase", "first Decrease" }, points);
        }
    }
}
