/*
 * Fills the database with photos, rebuilds the photo full-text index from it, and checks searches
 * by keyword, member, site category, tag, author, privacy, paging and site-category descendants.
 * Find runs a query and keeps the thread IDs in result order. Each test calls InitializeIndex only
 * after all its rows are written, so the searches can see them.
 */
using System.Collections.Generic;
using System.Linq;
using SpaceBuilder.Common;
using SpaceBuilder.LuceneSearch;
using SpaceBuilder.Photo;
using Xunit;

namespace SpaceBuilder.Tests.Photo
{
    public class PhotoSearchManagerTests
    {
        private static List<int> Find(PhotoFullTextQuery query)
        {
            return PhotoSearchManager.Instance().Search(query).Records.Select(p => p.ThreadID).ToList();
        }

        [Fact]
        public void TheIndexFindsPhotosByKeywordMemberCategoryTagAuthorAndPrivacy()
        {
            Database.StoreUser(8060, "search8060");
            Database.StoreUser(8061, "search8061");
            PhotoThread lake = Photos.Store(8060, "Zebrafjord lake", "<p>green <b>quartzwater</b></p>");
            PhotoThread night = Photos.Store(8060, "Zebrafjord night");
            PhotoThread road = Photos.Store(8061, "Zebrafjord road");
            // The unaudited photo carries the keyword but is expected to be left out, so the
            // keyword result holds three photos.
            Photos.Store(8061, "Zebrafjord waiting", auditingStatus: AuditingStatuses.Unaudited);
            Database.StoreUser(23002, "search23002");
            PhotoThread harbour = Photos.Store(23002, "harbour", author: "Ann Lee23002");
            PhotoDataProvider.Instance().UpdateThreadPrivacyStatus(new List<int> { night.ThreadID }, PrivacyStatuses.Privacy);
            PhotoDataProvider.Instance().UpdatePhotosSiteCategory(new List<int> { lake.ThreadID }, 9201);
            Database.Execute("insert into spb_PhotosInUserTags (ItemID, TagName) values (" + road.ThreadID + ", 'Hiking8061')");

            PhotoSearchManager.Instance().InitializeIndex(PhotoSearchManager.Instance().PhysicalIndexDirectory);

            // Sorted by DateCreated, the results come in the reverse of the order the photos were
            // stored: road, night, lake. The keyword matches regardless of case. QuartzWater is
            // found inside the body even though it sits within HTML tags there.
            Assert.Equal(new List<int> { road.ThreadID, night.ThreadID, lake.ThreadID }, Find(new PhotoFullTextQuery { Keyword = "zebrafjord", SortBy = FullTextQueryPhotosSortBy.DateCreated }));
            Assert.Equal(new List<int> { lake.ThreadID }, Find(new PhotoFullTextQuery { Keyword = "QuartzWater" }));
            // The member scope includes the private photo. Only IsPublicFilter drops it.
            Assert.Equal(new List<int> { night.ThreadID, lake.ThreadID }, Find(new PhotoFullTextQuery { SearchScopeUserID = 8060, SortBy = FullTextQueryPhotosSortBy.DateCreated }));
            Assert.Equal(new List<int> { lake.ThreadID }, Find(new PhotoFullTextQuery { SiteCategoryID = 9201 }));
            // The tag was inserted as Hiking8061 and is found with the lower-case hiking8061.
            Assert.Equal(new List<int> { road.ThreadID }, Find(new PhotoFullTextQuery { TagName = "hiking8061" }));
            // Author8061 is expected to match road, stored for member 8061 without an author
            // argument. The two-word author with a space is matched as a whole.
            Assert.Equal(new List<int> { road.ThreadID }, Find(new PhotoFullTextQuery { Author = "Author8061" }));
            Assert.Equal(new List<int> { harbour.ThreadID }, Find(new PhotoFullTextQuery { Author = "Ann Lee23002" }));
            Assert.DoesNotContain(night.ThreadID, Find(new PhotoFullTextQuery { Keyword = "zebrafjord", IsPublicFilter = true }));

            // Page 2 with a page size of 2 holds only the third of three results, lake, while
            // TotalRecords still counts all 3.
            SearchResultDataSet<PhotoThread> page = PhotoSearchManager.Instance().Search(new PhotoFullTextQuery { Keyword = "zebrafjord", PageSize = 2, PageIndex = 2, SortBy = FullTextQueryPhotosSortBy.DateCreated });
            Assert.Equal(3, page.TotalRecords);
            Assert.Equal(lake.ThreadID, Assert.Single(page.Records).ThreadID);
        }

        [Fact]
        public void ASiteCategoryTakesItsChildrensPhotosAlong()
        {
            Database.StoreUser(8062, "search8062");
            SiteCategories categories = SiteCategories.Instance(ApplicationIDs.Instance().Photo());
            SiteCategory parent = categories.Create(new SiteCategory { ApplicationID = categories.ApplicationID, CategoryName = "nature8062" });
            SiteCategory child = categories.Create(new SiteCategory { ApplicationID = categories.ApplicationID, CategoryName = "birds8062", ParentID = parent.CategoryID });
            PhotoThread inParent = Photos.Store(8062, "Yakbird one"), inChild = Photos.Store(8062, "Yakbird two");
            PhotoDataProvider.Instance().UpdatePhotosSiteCategory(new List<int> { inParent.ThreadID }, parent.CategoryID);
            PhotoDataProvider.Instance().UpdatePhotosSiteCategory(new List<int> { inChild.ThreadID }, child.CategoryID);

            PhotoSearchManager.Instance().InitializeIndex(PhotoSearchManager.Instance().PhysicalIndexDirectory);

            // Without IncludeSiteCategoryDescendant only the parent's own photo is found. With it,
            // the child's photo joins and comes first. GetPhotoIDsSortBy on the parent category is
            // expected to give the same two IDs in the same order from the database.
            Assert.Equal(new List<int> { inParent.ThreadID }, Find(new PhotoFullTextQuery { SiteCategoryID = parent.CategoryID }));
            Assert.Equal(new List<int> { inChild.ThreadID, inParent.ThreadID }, Find(new PhotoFullTextQuery { SiteCategoryID = parent.CategoryID, IncludeSiteCategoryDescendant = true, SortBy = FullTextQueryPhotosSortBy.DateCreated }));
            Assert.Equal(new List<int> { inChild.ThreadID, inParent.ThreadID }, PhotoDataProvider.Instance().GetPhotoIDsSortBy(PhotoSortBy.MostRecent, parent.CategoryID, null, 100, null, null).GetAll());
        }
    }
}
