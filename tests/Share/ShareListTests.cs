/*
 * Lists a member's user shares and his friends' shares through ShareDataProvider, filtered by
 * media type, tag, privacy and auditing status and paged, with the tag and friendship rows
 * inserted straight into the tables.
 */
using System.Collections.Generic;
using SpaceBuilder.Common;
using SpaceBuilder.Share;
using Xunit;

namespace SpaceBuilder.Tests.Share
{
    public class ShareListTests
    {
        [Fact]
        public void MySharesAndMyFriendsSharesAreListedByMediaTypeAndTag()
        {
            UserShareThread video = Shares.CreateUserShare(Shares.CreateThread("s9-my-v", 9020, MediaTypes.Video), 9020);
            UserShareThread music = Shares.CreateUserShare(Shares.CreateThread("s9-my-m", 9020, MediaTypes.Music), 9020);
            UserShareThread hidden = Shares.CreateUserShare(Shares.CreateThread("s9-my-p", 9020, MediaTypes.Music), 9020, PrivacyStatuses.Privacy);
            Database.Execute("insert into spb_UserShareThreadsInUserTags (ItemID, TagName) values (" + video.UserThreadID + ", 'rock')");
            // One friendship row, 9020 to 9021, is enough for 9021 to see 9020's shares.
            Database.Execute("insert into spb_Friends (UserID, FriendUserID) values (9020, 9021)");
            ShareDataProvider provider = ShareDataProvider.Instance();

            BlockPagingID all = provider.GetUserThreadIDs(9020, null, null, string.Empty, null, null, true, 100, 10, 1);
            // The member's own list includes the private share and runs newest first.
            Assert.Equal(new List<int> { hidden.UserThreadID, music.UserThreadID, video.UserThreadID }, all.GetAll());
            Assert.Equal(3, all.TotalRecords);
            Assert.Equal(new List<int> { hidden.UserThreadID, music.UserThreadID }, provider.GetUserThreadIDs(9020, MediaTypes.Music, null, null, null, null, false, 100, 10, 1).GetAll());
            Assert.Equal(new List<int> { video.UserThreadID }, provider.GetUserThreadIDs(9020, null, null, "rock", null, null, false, 100, 10, 1).GetAll());
            // Public and Approved drop the private share.
            Assert.Equal(new List<int> { music.UserThreadID, video.UserThreadID }, provider.GetUserThreadIDs(9020, null, null, null, PrivacyStatusesForDisplay.Public, AuditingStatusesForDisplay.Approved, false, 100, 10, 1).GetAll());
            // With 1 and 2 as the last two arguments, only the second newest share, music, is
            // returned.
            Assert.Equal(new List<int> { music.UserThreadID }, provider.GetUserThreadIDs(9020, null, null, null, null, null, false, 100, 1, 2).GetAll());

            // The private share is left out of the friend's list even with no filters.
            Assert.Equal(new List<int> { music.UserThreadID, video.UserThreadID }, provider.GetFriendShareThreadIDs(9021, null, null, null, 100, 10, 1).GetAll());
            Assert.Equal(new List<int> { video.UserThreadID }, provider.GetFriendShareThreadIDs(9021, MediaTypes.Video, null, AuditingStatusesForDisplay.WaitingOrApproved, 100, 10, 1).GetAll());
            // 9021 has no shares, so 9020's list of friends' shares is empty.
            Assert.Empty(provider.GetFriendShareThreadIDs(9020, null, null, null, 100, 10, 1).GetAll());
        }
    }
}
