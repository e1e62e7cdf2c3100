/*
 * Drives share comments through ShareComments and ShareDataProvider. Creating sets an auditing
 * status that depends on the author, comments are listed per thread, per share owner and for
 * moderation, and approving and deleting are checked through both readers and against the comment
 * counts kept on the thread and on the user share. The second test measures moderation counts as
 * the change from a snapshot taken first.
 */
using System.Collections.Generic;
using System.Linq;
using SpaceBuilder.Common;
using SpaceBuilder.Share;
using Xunit;

namespace SpaceBuilder.Tests.Share
{
    public class ShareCommentTests
    {
        private static ShareComment Comment(UserShareThread userShare, int userID, string body)
        {
            // Thread, user share and owner are copied from the user share, so the comment lands on
            // that member's share.
            ShareComment comment = new ShareComment { ThreadID = userShare.ThreadID, UserThreadID = userShare.UserThreadID, OwnerUserID = userShare.UserID, UserID = userID, Author = "user" + userID, Body = body };
            return ShareComments.CreateComment(comment);
        }

        [Fact]
        public void CommentsAreAuditedListedApprovedAndDeleted()
        {
            Database.StoreUser(9051, "s9admin");
            // 9051 is made a content administrator, and his comment is created
            // UnAudited_PublicAccessible while 9052's waits as Unaudited.
            Database.Execute("update spb_Users set IsContentAdministrator = 1 where UserID = 9051");
            UserShareThread userShare = Shares.CreateUserShare(Shares.CreateThread("s9-cmt-1", 9050), 9050);

            ShareComment pending = Comment(userShare, 9052, "first!");
            ShareComment approved = Comment(userShare, 9051, "a fine find");
            Assert.Equal(AuditingStatuses.Unaudited, pending.AuditingStatus);
            Assert.Equal(AuditingStatuses.UnAudited_PublicAccessible, approved.AuditingStatus);
            Assert.Equal("first!", ShareComments.GetComment(pending.CommentID, true).Body);

            // Newest first: approved was created second, so it leads both in the thread's list and
            // in 9050's list of comments on his shares.
            List<int> expected = new List<int> { approved.CommentID, pending.CommentID };
            Assert.Equal(expected, ShareComments.GetCommentsOfThread(userShare.ThreadID, userShare.UserThreadID, 1, true).Records.Select(c => c.CommentID));
            PagingDataSet<ShareComment> mine = ShareComments.GetMyShareComments(9050, 1);
            Assert.Equal(expected, mine.Records.Select(c => c.CommentID));
            Assert.Equal(2, mine.TotalRecords);
            // The moderation list is narrowed to waiting comments by 9052 whose text matches
            // first.
            Assert.Equal(new[] { pending.CommentID }, ShareComments.GetCommentsForAdmin(10, 1, AuditingStatusesForDisplay.Waiting, 9052, "first").Records.Select(c => c.CommentID));

            ShareComments.UpdateAuditingStatus(new List<int> { pending.CommentID }, AuditingStatuses.UnAudited_PublicAccessible);
            Assert.Equal(AuditingStatuses.UnAudited_PublicAccessible, ShareComments.GetComment(pending.CommentID, true).AuditingStatus);
            // The new status is read both through ShareComments and straight from the provider,
            // and both must agree.
            Assert.Equal(AuditingStatuses.UnAudited_PublicAccessible, ShareDataProvider.Instance().GetShareComment(pending.CommentID).AuditingStatus);

            ShareComments.DeleteComment(approved.CommentID);
            Assert.Null(ShareComments.GetComment(approved.CommentID, true));
            Assert.Null(ShareDataProvider.Instance().GetShareComment(approved.CommentID));
            // Deleting one of two comments brings the count on the thread and on the user share
            // from 2 to 1.
            Assert.Equal(1, ShareDataProvider.Instance().GetShareThread(userShare.ThreadID).CommentCount);
            Assert.Equal(1, ShareDataProvider.Instance().GetUserShareThread(userShare.UserThreadID).CommentCount);
        }

        [Fact]
        public void ModerationListsWhatWaitsAndCountsIt()
        {
            ShareDataProvider provider = ShareDataProvider.Instance();
            // Counts are compared as differences from this snapshot, because other tests' rows
            // share the same tables.
            Dictionary<ShareManageableCounts, int> before = provider.GetManageableCounts();
            ShareThread thread = Shares.CreateThread("s9-mod-1", 9060);
            ShareThread again = Shares.CreateThread("s9-mod-2", 9060);
            provider.UpdateShareThreadAuditingStatus(new List<int> { thread.ThreadID }, AuditingStatuses.Unaudited);
            provider.UpdateShareThreadAuditingStatus(new List<int> { again.ThreadID }, AuditingStatuses.Again);
            Comment(Shares.CreateUserShare(thread, 9060), 9061, "waiting");

            // Waiting lists only the Unaudited thread; WaitingOrApproved also takes the Again one,
            // newest first.
            Assert.Equal(new List<int> { thread.ThreadID }, provider.GetThreadIDsForAdmin(100, 10, 1, AuditingStatusesForDisplay.Waiting, 9060, "s9-mod").GetAll());
            Assert.Equal(new List<int> { again.ThreadID, thread.ThreadID }, provider.GetThreadIDsForAdmin(100, 10, 1, AuditingStatusesForDisplay.WaitingOrApproved, 9060, string.Empty).GetAll());
            Assert.Equal(1, provider.GetShareCommentIDsForAdmin(100, 10, 1, AuditingStatusesForDisplay.Waiting, 9061, string.Empty).TotalRecords);

            Dictionary<ShareManageableCounts, int> after = provider.GetManageableCounts();
            Assert.Equal(1, after[ShareManageableCounts.PendingThreadCount] - before[ShareManageableCounts.PendingThreadCount]);
            Assert.Equal(1, after[ShareManageableCounts.AgainThreadCount] - before[ShareManageableCounts.AgainThreadCount]);
            Assert.Equal(1, after[ShareManageableCounts.PendingCommentCount] - before[ShareManageableCounts.PendingCommentCount]);
        }
    }
}
