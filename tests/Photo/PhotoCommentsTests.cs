/*
 * Takes photo comments through creation, auditing, approval, listing and deletion against the
 * database. Comment creates an approved comment on a stored photo, owned by the photo's owner. A
 * comment by an ordinary member is expected to start Unaudited, and one by a content administrator
 * to start UnAudited_PublicAccessible. Only the latter is listed on the photo, yet both count in
 * CommentCount. Deleting removes the record and lowers the count to 1.
 */
using System.Collections.Generic;
using System.Linq;
using SpaceBuilder.Common;
using SpaceBuilder.Photo;
using Xunit;

namespace SpaceBuilder.Tests.Photo
{
    public class PhotoCommentsTests
    {
        private static PhotoComment Comment(PhotoThread photo, int userID, string body)
        {
            return PhotoComments.Create(new PhotoComment { ThreadID = photo.ThreadID, OwnerUserID = photo.OwnerUserID, UserID = userID, Author = "u" + userID, Body = body, IsApproved = true });
        }

        [Fact]
        public void CommentsAreAuditedApprovedListedAndDeleted()
        {
            Database.StoreUser(8020, "owner8020");
            Database.StoreUser(8021, "member8021");
            Database.StoreUser(8022, "admin8022");
            // Making 8022 a content administrator is what makes its comment start publicly
            // accessible.
            Database.Execute("update spb_Users set IsContentAdministrator = 1 where UserID = 8022");
            PhotoThread photo = Photos.Store(8020, "cat");

            PhotoComment audited = Comment(photo, 8021, "nice"), passed = Comment(photo, 8022, "<i>cute</i>");
            Assert.Equal(AuditingStatuses.Unaudited, audited.AuditingStatus);
            Assert.Equal(AuditingStatuses.UnAudited_PublicAccessible, passed.AuditingStatus);
            Assert.Equal(new[] { passed.PostID }, PhotoComments.GetCommentsOfThread(photo.ThreadID, 1).Records.Select(c => c.PostID));
            Assert.Equal(2, PhotoDataProvider.Instance().GetPhoto(photo.ThreadID).CommentCount);

            // After a re-audit, Approve with false leaves the status at Again, and Get with true,
            // true then returns null. The owner's unapproved list and the admin list still find
            // the comment. The admin list is filtered by Again, member 8021 and the keyword "ic",
            // which occurs in "nice".
            PhotoComments.UpdateAuditingStatus(new List<int> { audited.PostID }, AuditingStatuses.Again);
            PhotoComments.Approve(8020, new List<int> { audited.PostID }, false);
            Assert.Equal(AuditingStatuses.Again, PhotoDataProvider.Instance().GetComment(audited.PostID).AuditingStatus);
            Assert.Null(PhotoComments.Get(audited.PostID, true, true));
            Assert.Equal(new[] { audited.PostID }, PhotoComments.GetMyComments(8020, ApprovalStatuses.UnApproved, 1).Records.Select(c => c.PostID));
            Assert.Equal(new[] { audited.PostID }, PhotoComments.GetCommentsForAdmin(10, 1, AuditingStatusesForDisplay.Again, 8021, "ic").Records.Select(c => c.PostID));

            PhotoComments.Delete(passed.PostID);
            Assert.Null(PhotoComments.Get(passed.PostID, null, true));
            Assert.Null(PhotoDataProvider.Instance().GetComment(passed.PostID));
            Assert.Equal(1, PhotoDataProvider.Instance().GetPhoto(photo.ThreadID).CommentCount);
        }
    }
}
