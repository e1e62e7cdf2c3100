/*
 * Tests favorite users and friend groups. Favorites stored under "spb"/"Users" land in
 * spb_UsersFavorites, keep extended attributes, and can be split by friendship and batch-deleted
 * by item. A friend can belong to several categories at once, and each category's ItemCount
 * follows the assignments.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using SpaceBuilder.Common;
using Xunit;

namespace SpaceBuilder.Tests.Common
{
    public class FavoritesTests
    {
        [Fact]
        public void FavoriteUsersAreStoredInTheKeywordTableAndSplitByFriendship()
        {
            Database.StoreUser(6041, "fav-a");
            Database.StoreUser(6042, "fav-b");
            Database.StoreUser(6043, "fav-c");
            Friends.CreateFriend(6041, 6042);
            FavoriteDataProvider provider = FavoriteDataProvider.Instance();
            Favorite friend = new Favorite { UserID = 6041, ItemID = 6042, DisplayName = "fav-b" };
            Favorite other = new Favorite { UserID = 6041, ItemID = 6043, DisplayName = "fav-c" };
            other.SetExtendedAttribute("Note", "met once");
            provider.CreateUpdateFavorite("spb", "Users", friend, DataProviderAction.Create);
            provider.CreateUpdateFavorite("spb", "Users", other, DataProviderAction.Create);

            Assert.Equal(6043, Convert.ToInt32(Database.Scalar("select ItemID from spb_UsersFavorites where FavoriteID = @ID", new SqlParameter("@ID", other.FavoriteID))));
            Assert.Equal("met once", provider.GetFavorite("spb", "Users", other.FavoriteID).GetString("Note", null));
            // A null filter returns every favorite user, newest first.
            Assert.Equal(new[] { other.FavoriteID, friend.FavoriteID }, Friends.GetFavoriteUsers(6041, null).Select(f => f.FavoriteID));
            Assert.Equal(6042, Friends.GetFavoriteUsers(6041, true).Single().ItemID);
            Assert.Equal(6043, Friends.GetFavoriteUsers(6041, false).Single().ItemID);
            // The map goes from the favorited item ID to the favorite's own ID.
            Assert.Equal(other.FavoriteID, provider.GetItemIDFavoriteIDsOfUserID("spb", "Users", 6041)[6043]);

            // The delete takes the item ID (6043), so it removes the favorite that points at 6043;
            // the other favorite remains.
            provider.BatchDeleteFavorites("spb", "Users", 6043);
            Assert.Null(provider.GetFavorite("spb", "Users", other.FavoriteID));
            Assert.Equal(1, provider.GetFavorites("spb", "Users", 100, 10, 1, 6041, null, null).TotalRecords);
        }

        [Fact]
        public void FriendGroupsHoldFriendsSeveralAtATime()
        {
            Database.StoreUser(6051, "grp-a");
            Database.StoreUser(6052, "grp-b");
            Friend friend = new Friend { UserID = 6051, FriendUserID = 6052 };
            FriendDataProvider.Instance().CreateUpdateDeleteFriend(friend, DataProviderAction.Create);
            // The categories are inserted with DisplayOrder 2 for Work and 1 for School.
            Database.Execute("insert into spb_FriendUserCategories (CategoryID, UserID, CategoryName, DisplayOrder) values (6051, 6051, 'Work', 2), (6052, 6051, 'School', 1)");
            MultiUserCategoryDataProvider provider = MultiUserCategoryDataProvider.Instance();

            provider.UpdateUserCategoriesOfItem("spb", "Friend", friend.FriendID, new List<int> { 6051, 6052 });

            // The categories come back by DisplayOrder, so School comes before Work.
            Assert.Equal(new[] { "School", "Work" }, Friends.GetFriend(friend.FriendID, true).Categories.Select(c => c.CategoryName));
            // The friend sits in both categories, and each has ItemCount 1, which makes a sum of
            // 2.
            Assert.Equal(2, Convert.ToInt32(Database.Scalar("select sum(ItemCount) from spb_FriendUserCategories where UserID = 6051")));
            Assert.Equal(friend.FriendID, Friends.GetMyFriends(6051, 6052, null, 1).Records.Single().FriendID);
            Assert.Equal(friend.FriendID, Friends.GetAllSimpleFriends(6051, 6051, true).Single().FriendID);

            // Replacing the list with one category removes the other assignment, and the ItemCount
            // total falls from 2 to 1.
            provider.UpdateUserCategoriesOfItem("spb", "Friend", friend.FriendID, new List<int> { 6051 });
            Assert.Equal(new[] { 6051 }, provider.GetUserCategoriesOfItem("spb", "Friend", friend.FriendID));
            Assert.Equal(1, Convert.ToInt32(Database.Scalar("select sum(ItemCount) from spb_FriendUserCategories where UserID = 6051")));
        }
    }
}
