/*
 * Stores a member's categories through UserCategoryManager in a table for the key "Test5", and
 * checks them as the manager and the provider each read them. The listings are ordered by
 * DisplayOrder. A privacy password is checked with ValidPrivacyPassword against the stored value.
 * Saving a category unchanged keeps the password, and setting a new one replaces it. A second key,
 * "Test5B", has its own table and its own ranking. At the end, UserCategory is shown to sort by
 * CategoryID.
 */
using System.Collections.Generic;
using System.Linq;
using SpaceBuilder.Common;
using Xunit;

namespace SpaceBuilder.Tests.Common
{
    /// <summary>
    /// A member's categories live in a table of the part whose items they hold; this test uses
    /// one of its own, for the key "Test5".
    /// </summary>
    public class UserCategoriesTests
    {
        [Fact]
        public void MemberCategoriesOfAnApplication()
        {
            // The table needs a value for PrivacyStatus and both dates, so creating a category
            // must supply them.
            Database.Execute("create table if not exists spb_Test5UserCategories (CategoryID int auto_increment primary key, UserID int not null, " +
                "CategoryName varchar(128) not null, Description varchar(512) not null default '', DisplayOrder int not null default 0, " +
                "ItemCount int not null default 0, PrivacyStatus int not null, MostRecentUpdateDate datetime(3) not null, DateCreated datetime(3) not null, " +
                "PropertyNames text null, PropertyValues text null)");
            // The manager is bound to one key, and every call on it below uses that key's table.
            UserCategoryManager manager = UserCategoryManager.Instance("Test5");
            UserCategory trip = new UserCategory { UserID = 5060, CategoryName = "trip", DisplayOrder = 1, Password = "secret" };
            UserCategory home = new UserCategory { UserID = 5060, CategoryName = "home", DisplayOrder = 2, PrivacyStatus = PrivacyStatuses.Privacy };
            manager.CreateUserCategory(trip);
            manager.CreateUserCategory(home);
            // Listed in DisplayOrder order: trip (1) before home (2).
            Assert.Equal(new[] { trip.CategoryID, home.CategoryID }, manager.GetUserCategories(5060, true).Select(c => c.CategoryID));

            UserCategory stored = UserCategoryDataProvider.Instance().GetUserCategory("spb", "Test5", trip.CategoryID);
            // The check uses the stored form of the password, read through the provider, and the
            // test shows it is case-sensitive.
            Assert.True(manager.ValidPrivacyPassword("secret", stored.Password));
            Assert.False(manager.ValidPrivacyPassword("Secret", stored.Password));

            home.DisplayOrder = 0;
            home.CategoryName = "house";
            // DisplayOrder 0 now puts the renamed "house" before trip. Both the manager's listing
            // and the provider's row show the new name.
            manager.UpdateUserCategory(home);
            Assert.Equal(new[] { "house", "trip" }, manager.GetUserCategories(5060, true).Select(c => c.CategoryName));
            Assert.Equal("house", UserCategoryDataProvider.Instance().GetUserCategory("spb", "Test5", home.CategoryID).CategoryName);
            // trip is saved as loaded, then with a new password.
            manager.UpdateUserCategory(manager.GetUserCategory(trip.CategoryID, true));
            Assert.True(manager.ValidPrivacyPassword("secret", UserCategoryDataProvider.Instance().GetUserCategory("spb", "Test5", trip.CategoryID).Password));
            manager.GetUserCategory(trip.CategoryID, true).Password = "other";
            manager.UpdateUserCategory(manager.GetUserCategory(trip.CategoryID, true));
            Assert.True(manager.ValidPrivacyPassword("other", UserCategoryDataProvider.Instance().GetUserCategory("spb", "Test5", trip.CategoryID).Password));

            // Sets the cached item count to 2, which the manager's next read of trip reflects.
            manager.UpdateCategoryItemCountCache(trip.CategoryID, 2);
            Assert.Equal(2, manager.GetUserCategory(trip.CategoryID, true).ItemCount);
            Assert.Contains(trip.CategoryID, manager.GetTopCategoriesSortBy(UserCategorySortBy.MostRecentUpdateDate, 100).Select(c => c.CategoryID));
            // home is private and holds no items, and it is absent from this paged listing by item
            // count.
            Assert.DoesNotContain(home.CategoryID, manager.GetUserCategories(UserCategorySortBy.PhotoCount, 100, 1).Records.Select(c => c.CategoryID));
            // The admin listing is filtered by user 5060 and the text "ho", which matches only
            // "house".
            Assert.Equal(new[] { home.CategoryID }, manager.GetUserCategoriesForAdmin(10, 1, 5060, "ho").Records.Select(c => c.CategoryID));
            // Another kind ranks its own categories: its private b1 takes the ID that trip has above.
            Database.Execute("create table if not exists spb_Test5BUserCategories like spb_Test5UserCategories");
            UserCategoryManager other = UserCategoryManager.Instance("Test5B");
            UserCategory hidden = new UserCategory { UserID = 5060, CategoryName = "b1", PrivacyStatus = PrivacyStatuses.Privacy }, shown = new UserCategory { UserID = 5060, CategoryName = "b2" };
            other.CreateUserCategory(hidden);
            other.CreateUserCategory(shown);
            // Only the public b2 is ranked. The private b1 is left out even though trip, in the
            // other table, has the same ID.
            Assert.Equal(new[] { shown.CategoryID }, other.GetTopCategoriesSortBy(UserCategorySortBy.MostRecentUpdateDate, 100).Select(c => c.CategoryID));

            // Removes all of the user's categories, from the manager's reads and from the
            // provider's ID list alike.
            manager.DeleteUserCategories(5060);
            Assert.Null(manager.GetUserCategory(trip.CategoryID, true));
            Assert.Empty(UserCategoryDataProvider.Instance().GetUserCategoryIDs("spb", "Test5", 5060));

            List<UserCategory> categories = new[] { 4, 1, 3, 2 }.Select(id => new UserCategory { CategoryID = id }).ToList();
            // List.Sort uses UserCategory's own comparison, which orders by CategoryID.
            categories.Sort();
            Assert.Equal(new[] { 1, 2, 3, 4 }, categories.Select(c => c.CategoryID));
        }
    }
}
