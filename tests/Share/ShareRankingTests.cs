/*
 * Checks that the share provider's ID queries rank site shares by category, media type and
 * auditing status, and find them through the tags members put on their own shares. A category's
 * results include the shares of its child categories. Category rows, shares and tag rows are
 * stored first. The rankings are then read back through the provider and compared as ordered ID
 * lists.
 */
using System.Collections.Generic;
using SpaceBuilder.Common;
using SpaceBuilder.Share;
using Xunit;

namespace SpaceBuilder.Tests.Share
{
    public class ShareRankingTests
    {
        [Fact]
        public void SharesAreRankedByCategoryWithItsChildrenAndByTag()
        {
            // Category 9041 is a child of 9040 at depth 1, while 9042 is a separate root. A query
            // for 9040 is therefore expected to include 9041's share but never 9042's.
            Database.Execute("insert into spb_SiteCategories (CategoryID, ParentID, ApplicationID, CategoryName, Depth) values (9040, 0, 261, 'films', 0), (9041, 9040, 261, 'shorts', 1), (9042, 0, 261, 'books', 0)");
            ShareThread parent = Shares.CreateThread("s9-rank-1", 9030, siteCategoryID: 9040);
            ShareThread child = Shares.CreateThread("s9-rank-2", 9030, siteCategoryID: 9041);
            ShareThread other = Shares.CreateThread("s9-rank-3", 9030, siteCategoryID: 9042);
            // Only the parent gets backers, five of them, saved with an update so the BackerCount
            // ranking has a difference to sort on.
            parent.BackerCount = 5;
            ShareDataProvider.Instance().CreateUpdateShareThread(parent, DataProviderAction.Update);
            ShareDataProvider provider = ShareDataProvider.Instance();

            // By creation date the child, stored after the parent, comes first.
            Assert.Equal(new List<int> { child.ThreadID, parent.ThreadID }, provider.GetThreadIDsSortBy(ShareThreadSortBy.DateCreated, 9040, null, null, 100, null).GetAll());
            // By backer count the parent (5) leads the child (0). Shares.CreateThread stores
            // Website shares as UnAudited_PublicAccessible, and both are expected to pass the
            // Approved filter.
            Assert.Equal(new List<int> { parent.ThreadID, child.ThreadID }, provider.GetThreadIDsSortBy(ShareThreadSortBy.BackerCount, 9040, MediaTypes.Website, null, 100, AuditingStatusesForDisplay.Approved).GetAll());
            Assert.Equal(new List<int> { child.ThreadID }, provider.GetThreadIDsSortBy(ShareThreadSortBy.HitTimes, 9041, null, null, 100, null).GetAll());
            // The only share in 9042 is publicly accessible, so the Waiting filter leaves the list
            // empty.
            Assert.Empty(provider.GetThreadIDsSortBy(ShareThreadSortBy.HitTimes, 9042, null, null, 100, AuditingStatusesForDisplay.Waiting).GetAll());

            UserShareThread first = Shares.CreateUserShare(parent, 9031);
            UserShareThread second = Shares.CreateUserShare(parent, 9032);
            // The child thread's only member share is friends-only; the two shares of the parent
            // are public.
            UserShareThread third = Shares.CreateUserShare(child, 9031, PrivacyStatuses.OnlyFriend);
            Database.Execute(string.Format("insert into spb_UserShareThreadsInUserTags (ItemID, TagName) values ({0}, 's9tag'), ({1}, 's9tag'), ({2}, 's9tag')", first.UserThreadID, second.UserThreadID, third.UserThreadID));

            // With no privacy or auditing filter, both threads are found through the tag, child
            // first.
            Assert.Equal(new List<int> { child.ThreadID, parent.ThreadID }, provider.GetThreadIDsByTagName("s9tag", 100, null, null).GetAll());
            // The Public filter drops the child, because its one tagged share is OnlyFriend.
            Assert.Equal(new List<int> { parent.ThreadID }, provider.GetThreadIDsByTagName("s9tag", 100, PrivacyStatusesForDisplay.Public, AuditingStatusesForDisplay.WaitingOrApproved).GetAll());
        }
    }
}
