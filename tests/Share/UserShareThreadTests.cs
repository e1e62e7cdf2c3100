/*
 * Follows a member's share of a site share through create, read, update and delete. Along the way
 * it checks the password, tags, the parent's subject, the parent's user count and the
 * thread-to-share lookups. A second case checks that a member's consecutive shares link to each
 * other as previous and next.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using SpaceBuilder.Common;
using SpaceBuilder.Share;
using Xunit;

namespace SpaceBuilder.Tests.Share
{
    public class UserShareThreadTests
    {
        [Fact]
        public void AMembersShareIsCreatedReadUpdatedAndDeleted()
        {
            ShareThread thread = Shares.CreateThread("s9-own-1", 9010);
            UserShareThread userShare = new UserShareThread { ThreadID = thread.ThreadID, UserID = 9011, Author = "user9011", Body = "worth a look", PrivacyStatus = PrivacyStatuses.NeedPassword, UserHostAddress = "127.0.0.1" };
            // A NeedPassword share carries a password, which the read below expects back
            // unchanged.
            userShare.Password = "secret";
            ShareDataProvider.Instance().CreateUpdateUserShareThread(userShare, DataProviderAction.Create);
            // Tag rows go straight into the link table, with one parameter filling both rows'
            // ItemID.
            Database.Execute("insert into spb_UserShareThreadsInUserTags (ItemID, TagName) values (@ID, 'music'), (@ID, 'jazz')", new SqlParameter("@ID", userShare.UserThreadID));

            UserShareThread stored = UserShareThreads.GetThread(userShare.UserThreadID, true);
            Assert.Equal("worth a look", stored.Body);
            Assert.Equal(PrivacyStatuses.NeedPassword, stored.PrivacyStatus);
            Assert.Equal("secret", stored.Password);
            // Tags come back alphabetically, jazz before music, not in insertion order.
            Assert.Equal(new List<string> { "jazz", "music" }, stored.Tags);
            Assert.Equal("Subject s9-own-1", stored.SiteShareThread.Subject);
            // Creating the member's share raised the site share's UserCount from 0 to 1.
            Assert.Equal(1, ShareDataProvider.Instance().GetShareThread(thread.ThreadID).UserCount);
            Assert.Equal(new List<int> { userShare.UserThreadID }, ShareDataProvider.Instance().GetUserThreadIDsByThreadID(thread.ThreadID));
            // The dictionary maps each site thread the member shared to the member's own share of
            // it.
            Assert.Equal(userShare.UserThreadID, ShareDataProvider.Instance().GetThreadID2UserThreadIDDictionaryOfUser(9011)[thread.ThreadID]);

            userShare.Body = "changed my mind";
            userShare.PrivacyStatus = PrivacyStatuses.Public;
            ShareDataProvider.Instance().CreateUpdateUserShareThread(userShare, DataProviderAction.Update);
            stored = ShareDataProvider.Instance().GetUserShareThread(userShare.UserThreadID);
            Assert.Equal("changed my mind", stored.Body);
            Assert.Equal(PrivacyStatuses.Public, stored.PrivacyStatus);

            // The call takes the parent thread ID as well. Afterwards the share is gone, the
            // parent's UserCount is back to 0 and the share's tag rows are removed.
            ShareDataProvider.Instance().DeleteUserShareThread(thread.ThreadID, userShare.UserThreadID);
            Assert.Null(ShareDataProvider.Instance().GetUserShareThread(userShare.UserThreadID));
            Assert.Equal(0, ShareDataProvider.Instance().GetShareThread(thread.ThreadID).UserCount);
            // The count is compared as 0L because the boxed scalar must equal a boxed long.
            Assert.Equal(0L, Database.Scalar("select count(*) from spb_UserShareThreadsInUserTags where ItemID = @ID", new SqlParameter("@ID", userShare.UserThreadID)));
        }

        [Fact]
        public void AMembersSharesLinkToTheirNeighbours()
        {
            UserShareThread first = Shares.CreateUserShare(Shares.CreateThread("s9-nb-1", 9012), 9012);
            UserShareThread second = Shares.CreateUserShare(Shares.CreateThread("s9-nb-2", 9012), 9012);

            // first is the older of member 9012's two shares. It has no previous share (ID 0,
            // empty subject), and its next is second, whose subject comes from site share s9-nb-2.
            UserShareThread stored = UserShareThreads.GetThread(first.UserThreadID, true);
            Assert.Equal(0, stored.PrevUserThreadID);
            Assert.Equal(second.UserThreadID, stored.NextUserThreadID);
            Assert.Equal("Subject s9-nb-2", stored.NextUserThreadSubject);
            Assert.Equal(string.Empty, stored.PrevUserThreadSubject);
        }
    }
}
