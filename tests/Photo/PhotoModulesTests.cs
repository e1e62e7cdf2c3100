using SpaceBuilder.Common;
using SpaceBuilder.Photo;
using Xunit;

namespace SpaceBuilder.Tests.Photo
{
    public class PhotoModulesTests
    {
        private static IFile PictureOf(int ownerUserID, PhotoThread photo)
        {
            FileStorageProvider storage = FileStorageProvider.Instance(PhotoAttachmentManager.Instance().StorageProviderName);
            return storage.GetFile(AttachmentManager.GetStorageRelativePath(storage, ownerUserID), photo.FileName);
        }

        [Fact]
        public void ADeletedMembersPhotosGoToTheHeirOrAreDeletedWithTheirPictures()
        {
            Database.StoreUser(8050, "leaving8050");
            Database.StoreUser(8051, "heir8051");
            Database.StoreUser(8052, "leaving8052");
            PhotoSections.Create(new PhotoSection { OwnerUserID = 8050, SectionName = "old" });
            PhotoThread kept = Photos.Store(8050, "kept", picture: Photos.Jpeg(20, 10));
            PhotoThread dropped = Photos.Store(8052, "dropped", picture: Photos.Jpeg(20, 10));

            GlobalEventManager.Instance().ExecuteUserDeleteAndReassignContent(Users.GetUser(8050, true), "heir8051");
            GlobalEventManager.Instance().ExecuteUserDelete(Users.GetUser(8052, true));

            PhotoThread inherited = PhotoThreads.GetThread(kept.ThreadID, null, true);
            Assert.Equal(8051, inherited.OwnerUserID);
            Assert.Equal("heir8051", inherited.Author);
            Assert.NotNull(inherited.Attachment.File);
            Assert.Null(PictureOf(8050, kept));
            Assert.Null(PhotoDataProvider.Instance().GetSection(8050));
            Assert.Null(PhotoDataProvider.Instance().GetPhoto(dropped.ThreadID));
            Assert.Null(PictureOf(8052, dropped));
        }

        [Fact]
        public void MergingPhotoSiteCategoriesMovesTheirPhotos()
        {
            Database.StoreUser(8055, "merge8055");
            PhotoThread photo = Photos.Store(8055, "merged");
            PhotoDataProvider.Instance().UpdatePhotosSiteCategory(new System.Collections.Generic.List<int> { photo.ThreadID }, 9101);

            ServiceEvents.BeforeSiteCategoryMerge(new SiteCategory { CategoryID = 9101, ApplicationID = 1 }, new SiteCategory { CategoryID = 9102, ApplicationID = 1 });
            Assert.Equal(9101, PhotoDataProvider.Instance().GetPhoto(photo.ThreadID).SiteCategoryID);
            ServiceEvents.BeforeSiteCategoryMerge(new SiteCategory { CategoryID = 9101, ApplicationID = 112 }, new SiteCategory { CategoryID = 9102, ApplicationID = 112 });
            Assert.Equal(9102, PhotoDataProvider.Instance().GetPhoto(photo.ThreadID).SiteCategoryID);
        }
    }
}
