/*
 * Takes an album through creation, listing, update and deletion, read both through PhotoSections
 * and directly through the data provider. The section name is expected with its HTML tags removed.
 * Its PhotoCount and MostRecentThreadID reflect the stored photo. Deleting the album is expected
 * to delete its photos as well.
 */
using System.Linq;
using SpaceBuilder.Photo;
using Xunit;

namespace SpaceBuilder.Tests.Photo
{
    public class PhotoSectionsTests
    {
        [Fact]
        public void AnAlbumIsCreatedListedUpdatedAndDeletedWithItsPhotos()
        {
            Database.StoreUser(8001, "album8001");
            PhotoSections.Create(new PhotoSection { OwnerUserID = 8001, SectionName = "<b>Trips</b>", Description = "d" });
            PhotoThread photo = Photos.Store(8001, "beach");

            PhotoSection stored = PhotoDataProvider.Instance().GetSection(8001);
            Assert.Equal("Trips", stored.SectionName);
            Assert.Equal(1, stored.PhotoCount);
            Assert.Equal(photo.ThreadID, stored.MostRecentThreadID);
            Assert.Contains(PhotoSections.GetTopsSortBy(PhotoSectionsSortBy.CreateDate, 100), s => s.OwnerUserID == 8001);
            Assert.Contains(PhotoSections.GetPagingsSortBy(PhotoSectionsSortBy.PictureCount, 100, 1).Records, s => s.OwnerUserID == 8001);

            stored.Description = "holidays";
            // The update is read back through PhotoSections.Get and through the provider, so both
            // read paths must see the new description.
            PhotoSections.Update(stored);
            Assert.Equal("holidays", PhotoSections.Get(8001, true).Description);
            Assert.Equal("holidays", PhotoDataProvider.Instance().GetSection(8001).Description);

            PhotoSections.Delete(stored);
            Assert.Null(PhotoSections.Get(8001, true));
            Assert.Null(PhotoDataProvider.Instance().GetSection(8001));
            Assert.Null(PhotoDataProvider.Instance().GetPhoto(photo.ThreadID));
        }
    }
}
