/*
 * Exercises PhotoDataProvider and PhotoThreads against the test database. Photos are stored
 * through the Photos helper, changed through the provider's bulk update methods, and read back
 * either as single rows or as ID lists filtered by owner, tag, category, privacy and auditing
 * status. Albums are written as raw rows, and each test uses its own user IDs so the rows it
 * checks are its own.
 */
using System.Collections.Generic;
using SpaceBuilder.Common;
using SpaceBuilder.Photo;
using Xunit;

namespace SpaceBuilder.Tests.Photo
{
    public class PhotoThreadsTests
    {
        private static PhotoDataProvider Provider
        {
            get { return PhotoDataProvider.Instance(); }
        }

        /// <summary>
        /// Inserts an album row and takes the largest CategoryID as its ID, which holds only while
        /// no other insert into the table lands between the two statements.
        /// </summary>
        private static int StoreCategory(int userID, PrivacyStatuses privacyStatus)
        {
            Database.Execute("insert into spb_PhotoUserCategories (UserID, CategoryName, PrivacyStatus) values (" + userID + ", 'album', " + (int)privacyStatus + ")");
            return System.Convert.ToInt32(Database.Scalar("select max(CategoryID) from spb_PhotoUserCategories"));
        }

        [Fact]
        public void APhotoIsStoredReadUpdatedAndDeleted()
        {
            Database.StoreUser(8010, "photos8010");
            PhotoThread photo = Photos.Store(8010, "lake", "<p>calm</p>");

            PhotoThread read = PhotoThreads.GetThread(photo.ThreadID, null, true);
            Assert.Equal("lake", read.Subject);
            Assert.Equal(photo.FileName, read.FileName);
            Assert.Equal("<p>calm</p>", read.GetBody());

            photo.Subject = "lake at dawn";
            // An empty body on update leaves the stored body as it was, so the body still reads
            // <p>calm</p> afterwards.
            photo.BodyForDataTransmission = string.Empty;
            Provider.UpdatePhoto(photo);
            Assert.Equal("lake at dawn", Provider.GetPhoto(photo.ThreadID).Subject);
            Assert.Equal("<p>calm</p>", Provider.GetThreadBody(photo.ThreadID));

            Provider.DeletePhoto(photo.ThreadID);
            Assert.Null(Provider.GetPhoto(photo.ThreadID));
        }

        [Fact]
        public void ModerationPrivacyCategoriesStickyAndEssentialAreStored()
        {
            Database.StoreUser(8011, "photos8011");
            int category = StoreCategory(8011, PrivacyStatuses.Public);
            int a = Photos.Store(8011, "a").ThreadID, b = Photos.Store(8011, "b").ThreadID;
            List<int> both = new List<int> { a, b };

            // Only a is set to Unaudited, which is what raises the pending count checked below;
            // privacy, site category and album go to both photos.
            Provider.UpdateThreadAuditingStatus(new List<int> { a }, AuditingStatuses.Unaudited);
            Provider.UpdateThreadPrivacyStatus(both, PrivacyStatuses.OnlyFriend);
            Provider.UpdatePhotosSiteCategory(both, 5);
            Provider.UpdatePhotosUserCategory(both, category);
            Provider.SetSticky(new List<int> { a }, 3);
            Provider.SetEssential(new List<int> { b }, true);

            PhotoThread photoA = Provider.GetPhoto(a), photoB = Provider.GetPhoto(b);
            Assert.Equal(AuditingStatuses.Unaudited, photoA.AuditingStatus);
            Assert.Equal(PrivacyStatuses.OnlyFriend, photoB.PrivacyStatus);
            Assert.Equal(5, photoA.SiteCategoryID);
            Assert.Equal(category, photoB.UserCategoryID);
            // Moving both photos into the album leaves its ItemCount at 2.
            Assert.Equal(2, System.Convert.ToInt32(Database.Scalar("select ItemCount from spb_PhotoUserCategories where CategoryID = " + category)));
            Assert.Equal(3, photoA.SpecialOrder);
            Assert.True(photoB.IsEssential);
            // b was stored right after a, so it is a's next thread.
            Assert.Equal(b, photoA.NextThreadID);
            // Checked with >= because rows from other tests may also be pending.
            Assert.True(Provider.GetManageableCounts()[PhotoManageableCounts.PendingThreadCount] >= 1);

            // With SpecialOrder 3, a sorts ahead of b even though b was stored later.
            List<int> sticky = Provider.GetPhotoIDsSortBy(PhotoSortBy.StickyAndMostRecent, null, null, 1000, null, null).GetAll();
            Assert.True(sticky.IndexOf(a) < sticky.IndexOf(b));
        }

        [Fact]
        public void ListsPickPhotosByOwnerTagCategoryPrivacyAndAuditingStatus()
        {
            Database.StoreUser(8012, "photos8012");
            // One album is public and one private; p2 goes into the private one and p3 is stored
            // unaudited, so each filter below drops a different photo.
            int open = StoreCategory(8012, PrivacyStatuses.Public), closed = StoreCategory(8012, PrivacyStatuses.Privacy);
            PhotoThread p1 = Photos.Store(8012, "sunset one"), p2 = Photos.Store(8012, "sunset two"), p3 = Photos.Store(8012, "dusk", auditingStatus: AuditingStatuses.Unaudited);
            Provider.UpdatePhotosUserCategory(new List<int> { p1.ThreadID, p3.ThreadID }, open);
            Provider.UpdatePhotosUserCategory(new List<int> { p2.ThreadID }, closed);
            Database.Execute("insert into spb_PhotosInUserTags (ItemID, TagName) values (" + p2.ThreadID + ", 'tag8012')");

            Assert.Equal(new List<int> { p1.ThreadID }, Provider.GetPhotoIDs(8012, null, null, null, PrivacyStatusesForDisplay.Public, AuditingStatusesForDisplay.AgainOrApproved, true, 100, 10, 1).GetAll());
            // With owner 0, photos are picked by the tag alone, and only p2 carries tag8012.
            Assert.Equal(new List<int> { p2.ThreadID }, Provider.GetPhotoIDs(0, null, "tag8012", null, null, null, false, 100, 10, 1).GetAll());
            // With no privacy or auditing filter the album lists both its photos, newest first:
            // p3, then p1.
            Assert.Equal(new List<int> { p3.ThreadID, p1.ThreadID }, Provider.GetPhotoIDs(8012, null, null, open, null, null, false, 100, 10, 1).GetAll());
            Assert.Equal(new List<int> { p3.ThreadID }, Provider.GetPhotoIDsForAdmin(100, 10, 1, AuditingStatusesForDisplay.Waiting, 8012, null).GetAll());

            // Both sunsets match the keyword, so TotalRecords is 2, while the page returned holds
            // only p1.
            PagingDataSet<PhotoThread> sunsets = PhotoThreads.GetThreadsForAdmin(1, 2, AuditingStatusesForDisplay.AgainOrApproved, 8012, "sunset");
            Assert.Equal(2, sunsets.TotalRecords);
            Assert.Equal(p1.ThreadID, Assert.Single(sunsets.Records).ThreadID);
            // An unaudited photo is not returned when the read asks for AgainOrApproved.
            Assert.Null(PhotoThreads.GetThread(p3.ThreadID, AuditingStatusesForDisplay.AgainOrApproved, true));
        }
    }
}
