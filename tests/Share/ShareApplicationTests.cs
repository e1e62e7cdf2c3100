/*
 * Checks the share application's per-member behaviour: the item count it reports for a present
 * area, what uninstalling it from a member's space deletes, and how a deleted member's shares and
 * comments are handed over or removed.
 */
using SpaceBuilder.Common;
using SpaceBuilder.Share;
using Xunit;

namespace SpaceBuilder.Tests.Share
{
    public class ShareApplicationTests
    {
        [Fact]
        public void UninstallingFromAMembersSpaceDeletesHisSharesAndTheirCount()
        {
            ShareThread thread = Shares.CreateThread("s9-app-1", 9090);
            UserShareThread userShare = Shares.CreateUserShare(thread, 9090);
            Shares.CreateUserShare(Shares.CreateThread("s9-app-2", 9090), 9090);
            Application application = Applications.GetApplication(ApplicationIDs.Instance().Share());
            int userDomain = PresentAreaIDs.Instance().UserDomain();

            Assert.IsType<ShareApplication>(application);
            // Two user shares by 9090 count in the member's space; the channel area counts none.
            Assert.Equal(2, application.GetItemCountValue(userDomain, 9090));
            Assert.Equal(0, application.GetItemCountValue(PresentAreaIDs.Instance().Channel(), 9090));

            // Uninstalling from the channel leaves the member's shares in place; only the user
            // domain removes them.
            application.UnInstallApplication(PresentAreaIDs.Instance().Channel(), 9090);
            Assert.NotNull(UserShareThreads.GetThread(userShare.UserThreadID, true));

            application.UnInstallApplication(userDomain, 9090);
            Assert.Null(UserShareThreads.GetThread(userShare.UserThreadID, true));
            Assert.Equal(0, application.GetItemCountValue(userDomain, 9090));
            // The shared thread survives; only the member's own user shares are deleted.
            Assert.NotNull(ShareThreads.GetThread(thread.ThreadID, true));
        }

        [Fact]
        public void DeletingAMemberReassignsTheSharesHeFirstPublished()
        {
            Database.StoreUser(9081, "s9heir");
            ShareThread thread = Shares.CreateThread("s9-del-1", 9080);
            UserShareThread his = Shares.CreateUserShare(thread, 9080);
            UserShareThread hers = Shares.CreateUserShare(thread, 9082);
            ShareComments.CreateComment(new ShareComment { ThreadID = thread.ThreadID, UserThreadID = hers.UserThreadID, OwnerUserID = 9082, UserID = 9080, Author = "user9080", Body = "mine" });
            ShareComments.CreateComment(new ShareComment { ThreadID = thread.ThreadID, UserThreadID = his.UserThreadID, OwnerUserID = 9080, UserID = 9082, Author = "user9082", Body = "on his" });

            // The heir is named by user name; 9081 was stored as s9heir, so the thread passes to
            // that ID.
            ShareDataProvider.Instance().DeleteUserAndReassignContent(9080, "s9heir");

            ShareThread stored = ShareDataProvider.Instance().GetShareThread(thread.ThreadID);
            Assert.Equal(9081, stored.UserID);
            Assert.Equal("s9heir", stored.Author);
            // Removing his user share leaves only hers, so UserCount drops from 2 to 1, and both
            // comments go, the one he wrote on hers and the one on his own share, leaving 0 on the
            // thread and on her share.
            Assert.Equal(1, stored.UserCount);
            Assert.Equal(0, stored.CommentCount);
            Assert.Null(ShareDataProvider.Instance().GetUserShareThread(his.UserThreadID));
            Assert.Equal(0, ShareDataProvider.Instance().GetUserShareThread(hers.UserThreadID).CommentCount);
        }
    }
}
