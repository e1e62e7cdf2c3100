/*
 * Exercises two tag providers against tables that the constructor creates for the key "Test5".
 * Every call passes "spb" and "Test5", and the tables are named from those two parts. Application
 * tags keep their item links, and each tag's ItemCount follows those links as items are retagged,
 * untagged and deleted. User tags are kept per user, and the site tags derived from them count
 * items and users across all users. The last block of the first test checks that a bad connection
 * string is reported without its text.
 */
using System.Collections.Generic;
using System.Linq;
using SpaceBuilder.Common;
using Xunit;

namespace SpaceBuilder.Tests.Common
{
    /// <summary>
    /// The tag tables belong to the parts whose items are tagged; these tests use tables of
    /// their own, named from the key "Test5".
    /// </summary>
    public class TagsTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one; "if not
        /// exists" lets it run again without error.
        /// </summary>
        public TagsTests()
        {
            Database.Execute("create table if not exists spb_Test5Tags (TagName varchar(64) primary key, UserID int, Author varchar(64), OwnerID int, " +
                "ItemCount int not null default 0, LastModified datetime(3))");
            Database.Execute("create table if not exists spb_ItemsInTest5Tags (ItemID int, TagName varchar(64), primary key (ItemID, TagName))");
            Database.Execute("create table if not exists spb_Test5UserTags (UserID int, TagName varchar(64), DateCreated datetime(3), primary key (UserID, TagName))");
            Database.Execute("create table if not exists spb_Test5SiteTags (TagName varchar(64) primary key, ItemCount int not null default 0, " +
                "UserCount int not null default 0, LastModified datetime(3))");
            Database.Execute("create table if not exists spb_Test5sInUserTags (ItemID int, TagName varchar(64), primary key (ItemID, TagName))");
        }

        [Fact]
        public void ApplicationTagsOfItems()
        {
            ApplicationTagDataProvider tags = ApplicationTagDataProvider.Instance();
            Assert.True(tags.CreateApplicationTag("spb", "Test5", new ApplicationTag { TagName = "lake", UserID = 5040, Author = "a5040", OwnerID = 7 }));
            Assert.False(tags.CreateApplicationTag("spb", "Test5", new ApplicationTag { TagName = "lake", UserID = 5041, Author = "a5041", OwnerID = 7 }));
            tags.UpdateApplicationTagsOfItem("spb", "Test5", 1, new List<string> { "lake", "hill" });
            tags.UpdateApplicationTagsOfItem("spb", "Test5", 2, new List<string> { "lake" });
            tags.UpdateApplicationTagsOfItem("spb", "Test5", 1, new List<string> { "hill" });

            Assert.Equal(new[] { "hill" }, tags.GetApplicationTagsOfItem("spb", "Test5", 1));
            Assert.Equal(new[] { 2 }, tags.GetItemIDsByTagName("spb", "Test5", "lake", 10).GetAll());
            ApplicationTag lake = tags.GetApplicationTag("spb", "Test5", "lake");
            Assert.Equal(1, lake.ItemCount);
            Assert.Equal("a5040", lake.Author);
            // The "la" filter leaves only "lake" of the two tags.
            Assert.Equal(new[] { "lake" }, tags.GetApplicationTagNames("spb", "Test5", 10, 10, 1, 7, "la").GetAll().Select(t => t.TagName));
            // The NameRank sort returns the names alphabetically, "hill" before "lake".
            Assert.Equal(new[] { "hill", "lake" }, tags.GetApplicationTagNamesSortBy("spb", "Test5", ApplicationTagsSortBy.NameRank, 10, null, null).Select(t => t.TagName));
            // A name filter is Unicode text, four-byte characters too, in either listing.
            tags.CreateApplicationTag("spb", "Test5", new ApplicationTag { TagName = "湖😀", UserID = 5040, Author = "a5040", OwnerID = 7 });
            Assert.Equal(new[] { "湖😀" }, tags.GetApplicationTagNames("spb", "Test5", 10, 10, 1, 7, "湖😀").GetAll().Select(t => t.TagName));
            Assert.Equal(new[] { "湖😀" }, tags.GetApplicationTagNamesSortBy("spb", "Test5", ApplicationTagsSortBy.NameRank, 10, 7, "湖😀").Select(t => t.TagName));

            // Removing item 2's links brings lake's ItemCount to 0, but the tag row itself stays.
            tags.DeleteInApplicationTagsOfItem("spb", "Test5", 2);
            Assert.Equal(0, tags.GetApplicationTag("spb", "Test5", "lake").ItemCount);
            // Deleting a tag also drops its item links, so item 1, which had only "hill", ends up
            // with no tags.
            tags.DeleteApplicationTag("spb", "Test5", "hill");
            Assert.Null(tags.GetApplicationTag("spb", "Test5", "hill"));
            Assert.Empty(tags.GetApplicationTagsOfItem("spb", "Test5", 1));

            // A malformed connection string is reported without its text (nor the password in it).
            SPBException error = Assert.Throws<SPBException>(() => new SqlApplicationTagDataProvider("dbo", "Password=s3cret;Bogus=1", "Password=s3cret;Bogus=1").GetApplicationTag("spb", "Test5", "lake"));
            Assert.DoesNotContain("s3cret", error.Message);
        }

        [Fact]
        public void UserTagsAndSiteTags()
        {
            UserTagDataProvider tags = UserTagDataProvider.Instance();
            // User tags are unique per user and name: "Sea" for 5042 and "sea" for 5043 are both
            // new, while a repeat for 5043 returns false.
            Assert.True(tags.CreateUserTag("spb", "Test5", new UserTag { UserID = 5042, TagName = "Sea" }));
            Assert.True(tags.CreateUserTag("spb", "Test5", new UserTag { UserID = 5043, TagName = "sea" }));
            Assert.False(tags.CreateUserTag("spb", "Test5", new UserTag { UserID = 5043, TagName = "sea" }));
            Assert.True(tags.CreateUserTag("spb", "Test5", new UserTag { UserID = 5043, TagName = "sand" }));
            Assert.Equal(new[] { "sand", "sea" }, tags.GetUserTags("spb", "Test5", 5043).Keys.OrderBy(k => k));

            tags.UpdateUserTagsOfItem("spb", "Test5", 11, new List<string> { "sea", "sand" });
            tags.UpdateUserTagsOfItem("spb", "Test5", 12, new List<string> { "sea" });
            Assert.Equal(new[] { "sand", "sea" }, tags.GetUserTagsOfItem("spb", "Test5", 11));
            // The top site tag by item count is "sea", linked from items 11 and 12. Its UserCount
            // of 2 counts 5042's "Sea" and 5043's "sea" as one site tag.
            SiteTag sea = tags.GetSiteTagsSortBy("spb", "Test5", 1, SiteTagsSortBy.ItemCount, null).Single();
            Assert.Equal(2, sea.ItemCount);
            Assert.Equal(2, sea.UserCount);
            // The admin listing is filtered by "an", which matches only "sand".
            BlockPagingData<SiteTag> page = tags.GetSiteTagsForAdmin("spb", "Test5", "an", SiteTagsSortBy.NameRank, 100, 10, 1);
            Assert.Equal(new[] { "sand" }, page.GetAll().Select(t => t.TagName));

            tags.DeleteInUserTagsOfItem("spb", "Test5", 12);
            // After item 12's links are removed, "sea" is counted for item 11 only.
            Assert.Equal(1, tags.GetSiteTagsSortBy("spb", "Test5", 10, SiteTagsSortBy.NameRank, "se").Single().ItemCount);
            tags.DeleteUserTag("spb", "Test5", "sand");
            Assert.Equal(new[] { "sea" }, tags.GetUserTags("spb", "Test5", 5043).Keys);
            // Deleting the site tag also removes every user's "sea" tag, including 5042's "Sea",
            // and item 11's link to it.
            tags.DeleteSiteTag("spb", "Test5", "sea");
            Assert.Empty(tags.GetUserTags("spb", "Test5", 5042));
            Assert.Equal(new[] { "sand" }, tags.GetUserTagsOfItem("spb", "Test5", 11));
        }
    }
}
