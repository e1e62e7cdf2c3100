/*
 * Marks a member in a photo through PhotoDataProvider, then moves the mark, reads it back and
 * deletes it.
 */
using System.Collections.Generic;
using SpaceBuilder.Common;
using SpaceBuilder.Photo;
using Xunit;

namespace SpaceBuilder.Tests.Photo
{
    public class TagUserInPhotoTests
    {
        [Fact]
        public void AMemberIsMarkedInAPhotoMovedAndUnmarked()
        {
            Database.StoreUser(8040, "owner8040");
            Database.StoreUser(8041, "friend8041");
            PhotoThread photo = Photos.Store(8040, "party");
            PhotoDataProvider provider = PhotoDataProvider.Instance();

            TagUserInPhoto mark = provider.CreateUpdateTagUserInPhoto(new TagUserInPhoto { UserID = 8041, DisplayName = "friend", ThreadID = photo.ThreadID, OperatorUserID = 8040, AreaX = 10, AreaY = 20, AreaWidth = 30, AreaHeight = 40 }, DataProviderAction.Create);
            Assert.True(mark.ID > 0);
            // With owner 0, photos are picked by the marked member 8041 alone.
            Assert.Equal(new List<int> { photo.ThreadID }, provider.GetPhotoIDs(0, 8041, null, null, null, null, false, 100, 10, 1).GetAll());

            mark.AreaX = 15;
            // Update writes the changed AreaX and keeps the other area fields and the operator as
            // they were created.
            provider.CreateUpdateTagUserInPhoto(mark, DataProviderAction.Update);
            TagUserInPhoto stored = Assert.Single(provider.GetTagUserInPhotos(photo.ThreadID));
            Assert.Equal(15, stored.AreaX);
            Assert.Equal(40, stored.AreaHeight);
            Assert.Equal(8040, stored.OperatorUserID);

            // Deleting by the mark's ID leaves the photo with no marks.
            provider.DeleteTagUserInPhoto(mark.ID);
            Assert.Empty(provider.GetTagUserInPhotos(photo.ThreadID));
        }
    }
}
