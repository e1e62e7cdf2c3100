/*
 * Drives UserGuestbookManager through a guestbook's life: reading a member's guestbook, posting,
 * changing approval and auditing status, deleting singly and in batches, and purging posts by age.
 * Manager results are compared with the data provider's rows, which checks that guestbooks and
 * post counts read earlier follow each change. GetGuestbook returns an active guestbook even for
 * an owner who has no stored one.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using SpaceBuilder.Common;
using Xunit;

namespace SpaceBuilder.Tests.Common
{
    public class GuestbookTests
    {
        /// <summary>
        /// Builds an unsaved post; Create sets its PostID, and the asserts use that id afterwards.
        /// </summary>
        private static GuestbookPost NewPost(int guestbookID, int userID, string subject)
        {
            return new GuestbookPost { GuestbookID = guestbookID, UserID = userID, Author = "guest", Subject = subject, Body = "<p>hello</p>", UserHostAddress = "127.0.0.1" };
        }

        [Fact]
        public void GuestbookPostsAreAuditedApprovedListedAndDeleted()
        {
            int owner = Database.StoreUser(5030, "owner5030"), guest = Database.StoreUser(5031, "guest5031");
            UserGuestbookManager manager = UserGuestbookManager.Instance();
            Guestbook guestbook = manager.GetGuestbook(owner, true);
            Assert.True(guestbook.IsActive);
            guestbook.EnableAnonymousPosting = true;
            manager.UpdateGuestBook(guestbook);
            Assert.True(UserGuestbookDataProvider.Instance().GetGuestbook(owner).EnableAnonymousPosting);

            GuestbookPost first = NewPost(owner, guest, "first"), second = NewPost(owner, guest, "second");
            first.ParentAuthor = "owner5030";
            manager.Create(first);
            manager.Create(second);
            GuestbookPost stored = UserGuestbookDataProvider.Instance().GetGuestbookPost(first.PostID);
            // A new post is stored with UnAudited_PublicAccessible.
            Assert.Equal(AuditingStatuses.UnAudited_PublicAccessible, stored.AuditingStatus);
            Assert.Equal("owner5030", stored.ParentAuthor);
            // Posts are listed newest first.
            Assert.Equal(new[] { second.PostID, first.PostID }, manager.GetGuestbookPosts(1, owner, null, true).Records.Select(p => p.PostID));
            Assert.Equal(2, UserGuestbookDataProvider.Instance().GetGuestbook(owner).PostCount);
            Assert.Equal(2, manager.GetGuestbook(owner, true).PostCount);
            // Guestbook 5032 has no stored guestbook, yet posting to it still counts one post.
            manager.Create(NewPost(5032, guest, "first of a guestbook not yet stored"));
            Assert.Equal(1, manager.GetGuestbook(5032, true).PostCount);
            GuestbookPost hidden = NewPost(20041, Database.StoreUser(20042, "guest20042"), "not approved");
            hidden.IsApproved = false;
            manager.GetGuestbookPosts(1, 20041, ApprovalStatuses.Approved, true);
            manager.Create(hidden);
            Assert.Empty(manager.GetGuestbookPosts(1, 20041, ApprovalStatuses.Approved, true).Records);

            Assert.Equal(new[] { second.PostID, first.PostID }, manager.GetGuestbookPosts(1, owner, ApprovalStatuses.Approved, true).Records.Select(p => p.PostID));
            // Setting approval to false takes first out of the approved list.
            manager.UpdateApproveStatus(owner, new List<int> { first.PostID }, false);
            Assert.Equal(new[] { second.PostID }, manager.GetGuestbookPosts(1, owner, ApprovalStatuses.Approved, true).Records.Select(p => p.PostID));
            manager.UpdatePostAuditingStatus(new List<int> { second.PostID }, AuditingStatuses.Unaudited);
            Assert.Equal(AuditingStatuses.Unaudited, UserGuestbookDataProvider.Instance().GetGuestbookPost(second.PostID).AuditingStatus);
            // The admin list filtered by Waiting and by the guest's id includes the post set to
            // Unaudited.
            Assert.Equal(new[] { second.PostID }, manager.GetGuestbookPostsForAdmin(20, 1, AuditingStatusesForDisplay.Waiting, guest).Records.Select(p => p.PostID));

            manager.Delete(first.PostID);
            Assert.Null(manager.GetGuestbookPost(first.PostID, true));
            Assert.Equal(1, manager.GetGuestbook(owner, false).PostCount);
            // The unknown id 999999 in the batch does not stop second from being deleted.
            manager.Delete(new List<int> { second.PostID, 999999 });
            Assert.Null(UserGuestbookDataProvider.Instance().GetGuestbookPost(second.PostID));
            Assert.Equal(0, UserGuestbookDataProvider.Instance().GetGuestbook(owner).PostCount);
            Assert.Equal(0, manager.GetGuestbook(owner, false).PostCount);

            GuestbookPost old = NewPost(owner, guest, "old"), recent = NewPost(owner, guest, "recent");
            manager.Create(old);
            manager.Create(recent);
            // Backdates old by 40 days, so a purge of posts older than 30 days catches it and
            // leaves recent.
            Database.Execute("update spb_UserGuestbookPosts set PostDate = now(3) - interval 40 day where PostID = @ID", new SqlParameter("@ID", old.PostID));
            // The count is checked with >= because posts outside this test may qualify as well.
            Assert.True(manager.BatchDeleteGuestbookPosts(30) >= 1);
            Assert.Null(UserGuestbookDataProvider.Instance().GetGuestbookPost(old.PostID));
            Assert.NotNull(UserGuestbookDataProvider.Instance().GetGuestbookPost(recent.PostID));
        }
    }
}
