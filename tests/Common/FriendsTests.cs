/*
 * Tests the Friends API against the store: creating, updating and deleting friendships, and the
 * lists and graph queries built on them, such as mutual friends, online friends, friendliness
 * degrees and connect paths. Each test stores users with ids of its own. Several tests read a
 * friend list before a change, so the asserts after the change also check that lists read earlier
 * follow it. Friend events are observed by attaching handlers to the FriendEventManager instance
 * for the length of the create calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SpaceBuilder.Common;
using Xunit;

namespace SpaceBuilder.Tests.Common
{
    public class FriendsTests
    {
        [Fact]
        public void CreateFriendWritesBothDirectionsAndRaisesTheEvents()
        {
            Database.StoreUser(6001, "f-ann");
            Database.StoreUser(6002, "f-ben");
            // ben's list is cached before the friendship.
            Assert.Equal(0, Friends.GetMyFriends(6002, null, null, 1).TotalRecords);
            List<string> raised = new List<string>();
            // Instance is a non-public static method, so it is reached by reflection and invoked
            // with a null target.
            FriendEventManager manager = (FriendEventManager)typeof(FriendEventManager)
                .GetMethod("Instance", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            // Only this test's friendship counts.
            FriendEventHandler before = (f, e) => { if (f.UserID == 6001) raised.Add("before " + e.State + " " + f.FriendUserID); };
            FriendEventHandler after = (f, e) => { if (f.UserID == 6001) raised.Add("after " + e.State + " " + f.FriendID); };
            manager.BeforeFriendChange += before;
            manager.AfterFriendChange += after;
            try
            {
                Friends.CreateFriend(6001, 6002);
                Friends.CreateFriend(6001, 6002);
            }
            finally
            {
                // Detaching in finally removes the handlers even if CreateFriend throws.
                manager.BeforeFriendChange -= before;
                manager.AfterFriendChange -= after;
            }

            Friend friend = Friends.GetFriend(6001, 6002);
            Friend reverse = Friends.GetFriend(6002, 6001);
            Assert.Equal(new[] { "before Create 6002", "after Create " + friend.FriendID }, raised);
            // One CreateFriend call gives rows in both directions.
            Assert.True(Friends.IsFriend(6001, 6002) && Friends.IsFriend(6002, 6001));
            Assert.Equal(Friendliness.Friend, reverse.Friendliness);
            Assert.Equal(friend.FriendID, Friends.GetFriend(friend.FriendID, true).FriendID);
            Assert.Equal("f-ben", Friends.GetAllSimpleFriends(6001, null, true).Single().UserName);
            Assert.Equal(new[] { 6001 }, Friends.GetFriendUserIDs(6002));
            Assert.Equal(new[] { reverse.FriendID }, Friends.GetMyFriends(6002, null, null, 1).Records.Select(f => f.FriendID));
        }

        [Fact]
        public void UpdateFriendChangesOneDirectionAndTheFilteredLists()
        {
            Database.StoreUser(6011, "f-cat");
            Database.StoreUser(6012, "f-dan");
            Database.StoreUser(6013, "f-eve");
            Friends.CreateFriend(6011, 6012);
            Friends.CreateFriend(6011, 6013);
            // Both new friendships start at Friendliness.Friend, so filtering by Friend counts 2.
            Assert.Equal(2, Friends.GetMyFriends(6011, null, Friendliness.Friend, 1).TotalRecords);

            Friend friend = Friends.GetFriend(6011, 6012);
            friend.Friendliness = Friendliness.BosomFriend;
            friend.NoteName = "Danny";
            friend.IsHidden = true;
            // The second argument is the friendliness the row had before the edit.
            Friends.UpdateFriend(friend, Friendliness.Friend);

            Assert.Equal(Friendliness.BosomFriend, FriendDataProvider.Instance().GetFriend(friend.FriendID).Friendliness);
            // Only the 6011 to 6012 row changes; the reverse row keeps Friend.
            Assert.Equal(Friendliness.Friend, Friends.GetFriend(6012, 6011).Friendliness);
            Assert.Equal(new[] { friend.FriendID }, Friends.GetMyFriends(6011, null, Friendliness.BosomFriend, 1).Records.Select(f => f.FriendID));
            // The lower-case keyword "danny" finds the row through its note name "Danny".
            Assert.Equal(new[] { friend.FriendID }, Friends.GetMyFriends("danny", 6011, null, null, 1, 10).Records.Select(f => f.FriendID));
            // The hidden row is left out of GetFriends, which leaves only 6013.
            Assert.Equal(6013, Friends.GetFriends(6011, 1).Records.Single().FriendUserID);
            // Called with true, GetTopFriends returns both rows, the hidden one included.
            Assert.Equal(2, Friends.GetTopFriends(6011, true, 5).Count);
            Assert.Equal(Friendliness.BosomFriend, Friends.GetFriendliness(6011, 6012));
        }

        [Fact]
        public void DeleteFriendRemovesBothDirections()
        {
            Database.StoreUser(6021, "f-fay");
            Database.StoreUser(6022, "f-gus");
            Database.StoreUser(6023, "f-hal");
            Friends.CreateFriend(6021, 6022);
            Friends.CreateFriend(6022, 6023);
            Friend friend = Friends.GetFriend(6021, 6022);
            // The lists of both sides are cached before the delete.
            Friend reverse = Friends.GetFriend(6022, 6021);
            Assert.Equal(1, Friends.GetMyFriends(6021, null, null, 1).TotalRecords);
            Assert.Equal(2, Friends.GetMyFriends(6022, null, null, 1).TotalRecords);
            // gus keeps fay in a group of his own, as a bosom friend.
            UserCategory close = new UserCategory { UserID = 6022, CategoryName = "close" };
            MultiUserCategoryManager.Instance("Friend").CreateUserCategory(close);
            // Puts gus's row for fay into his "close" category under the "spb" and "Friend" keys.
            MultiUserCategoryDataProvider.Instance().UpdateUserCategoriesOfItem("spb", "Friend", reverse.FriendID, new List<int> { close.CategoryID });
            reverse.Friendliness = Friendliness.BosomFriend;
            Friends.UpdateFriend(reverse, Friendliness.Friend);
            // Filtering by category and friendliness together finds that one row.
            Assert.Equal(1, Friends.GetMyFriends(6022, close.CategoryID, Friendliness.BosomFriend, 1).TotalRecords);

            Friends.DeleteFriend(friend.FriendID);

            Assert.False(Friends.IsFriend(6021, 6022));
            Assert.False(Friends.IsFriend(6022, 6021));
            Assert.Null(Friends.GetFriend(friend.FriendID, true));
            Assert.Null(Friends.GetFriend(6022, 6021));
            Assert.Null(Friends.GetFriend(reverse.FriendID, true));
            Assert.Equal(0, Friends.GetMyFriends(6021, null, null, 1).TotalRecords);
            Assert.Equal(new[] { 6023 }, Friends.GetMyFriends(6022, null, null, 1).Records.Select(f => f.FriendUserID));
            Assert.Equal(0, Friends.GetMyFriends(6022, close.CategoryID, Friendliness.BosomFriend, 1).TotalRecords);
            // GetFriendID returns 0 when no row links the pair.
            Assert.Equal(0, FriendDataProvider.Instance().GetFriendID(6022, 6021));
        }

        [Fact]
        public void MutualOnlineFriendlinessAndConnectPathsFollowTheFriendships()
        {
            // 6031 - 6032 - 6033 - 6034, and 6031 - 6035 - 6033
            foreach (int id in new[] { 6031, 6032, 6033, 6034, 6035 })
                Database.StoreUser(id, "f-" + id);
            // Only 6035 is online, so 6031's online friends are 6035 alone, not 6032.
            Database.Execute("update spb_Users set IsOnline = 1 where UserID = 6035");
            Friends.CreateFriend(6031, 6032);
            Friends.CreateFriend(6032, 6033);
            Friends.CreateFriend(6033, 6034);
            Friends.CreateFriend(6031, 6035);
            Friends.CreateFriend(6035, 6033);

            // The two users linking 6031 and 6033 are both returned.
            Assert.Equal(new[] { 6032, 6035 }, Friends.GetMutualFriends(6031, 6033).Select(u => u.UserID).OrderBy(i => i));
            Assert.Equal(6035, Friends.GetOnlineFriends(6031).Single().UserID);
            Assert.Equal(Friendliness.Friend, Friends.GetFriendliness(6031, 6032));
            // 6033 is two hops from 6031 and 6034 is three hops from it; 6099 was never linked to
            // anyone and gives Degree31.
            Assert.Equal(Friendliness.Degree2, Friends.GetFriendliness(6031, 6033));
            Assert.Equal(Friendliness.Degree3, Friends.GetFriendliness(6031, 6034));
            Assert.Equal(Friendliness.Degree31, Friends.GetFriendliness(6034, 6099));
            // Two routes of two hops lead from 6031 to 6033, and the path returned runs through
            // 6032.
            FriendConnectPath path = Friends.GetConnectPath(6031, 6033);
            Assert.Equal(2, path.Degree);
            Assert.Equal(4, path.Distance);
            Assert.Equal("6031,6032,6033", path.ConnectPath);
            // No single path is returned for 6034, which is three hops away.
            Assert.Null(Friends.GetConnectPath(6031, 6034));
            int total;
            // With 3, GetConnectPaths returns only 6034, the one user three hops from 6031.
            Assert.Equal(new[] { 6034 }, Friends.GetConnectPaths(6031, 3, true, 1, 10, out total).Select(p => p.ToUserID));
        }
    }
}
