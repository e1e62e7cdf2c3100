/*
 * Covers how the photo module reacts to events raised elsewhere in the site: member deletion with
 * and without an heir, site-category merges, and text formatting before a photo is stored. It also
 * covers activities and notices after photos, comments and marks, and the listing of friends'
 * albums. PictureOf looks up a photo's picture in the storage provider used for photo attachments,
 * under the relative path built for the given owner. A null result therefore means no file sits
 * under that owner.
 */
using System.Linq;
using System.Text.RegularExpressions;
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

            // With an heir, the photo is expected to move to heir8051 under that author name and
            // keep an attachment file. No file stays under the old owner's path, and the old album
            // row is gone. Without an heir, the photo row and its picture are both removed.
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
            // The merge is expected to move the photo only when the categories carry ApplicationID
            // 112. With ApplicationID 1 the photo stays in 9101.
            PhotoDataProvider.Instance().UpdatePhotosSiteCategory(new System.Collections.Generic.List<int> { photo.ThreadID }, 9101);

            ServiceEvents.BeforeSiteCategoryMerge(new SiteCategory { CategoryID = 9101, ApplicationID = 1 }, new SiteCategory { CategoryID = 9102, ApplicationID = 1 });
            Assert.Equal(9101, PhotoDataProvider.Instance().GetPhoto(photo.ThreadID).SiteCategoryID);
            ServiceEvents.BeforeSiteCategoryMerge(new SiteCategory { CategoryID = 9101, ApplicationID = 112 }, new SiteCategory { CategoryID = 9102, ApplicationID = 112 });
            Assert.Equal(9102, PhotoDataProvider.Instance().GetPhoto(photo.ThreadID).SiteCategoryID);
        }

        [Fact]
        public void APhotosTextIsFormattedBeforeItIsStored()
        {
            // The subject is expected HTML-escaped, with the newline turned into a space and the
            // outer spaces kept. The body keeps the p tag but loses the onclick attribute and the
            // whole script element.
            PhotoThread photo = new PhotoThread { Subject = " <b>Sea</b>\nview ", BodyForDataTransmission = "<p onclick=\"x()\">hi</p><script>bad()</script>" };
            PhotoEvents.BeforePhotoThreadChange(photo, ObjectState.Create);
            Assert.Equal(" &lt;b&gt;Sea&lt;/b&gt; view ", photo.Subject);
            Assert.Equal("<p>hi</p>", photo.BodyForDataTransmission);
        }

        [Fact]
        public void NewPhotosCommentsAndMarksGoToTheActorsActivities()
        {
            Database.StoreUser(8080, "actor8080");
            Database.StoreUser(8081, "marked8081");
            UserCategory album = new UserCategory { UserID = 8080, CategoryName = "album" };
            UserCategoryManager.Instance(UserCategoryItemKeys.Instance().Photo()).CreateUserCategory(album);
            PhotoThread photo = Photos.Store(8080, "activity");
            // The photo is put into a user album so that the upload activity can name the album.
            photo.UserCategoryID = album.CategoryID;
            PhotoDataProvider.Instance().UpdatePhoto(photo);

            PhotoEvents.AfterPhotoThreadChange(photo, ObjectState.Create);
            PhotoEvents.AfterTagUserInPhotoChange(new TagUserInPhoto { UserID = 8081, ThreadID = photo.ThreadID, OperatorUserID = 8080 }, ObjectState.Create);
            PhotoComments.Create(new PhotoComment { ThreadID = photo.ThreadID, OwnerUserID = 8080, UserID = 8081, Author = "marked", Body = "hello", IsApproved = true });

            // The actor is expected to have two activities for this photo, from the upload and the
            // mark, and the commenter one. The subjects are compared with tags stripped by the
            // non-greedy pattern, the actor's records first and then the commenter's, in the order
            // the query returns them.
            Assert.Equal(2, Activities.GetUserActivities(8080, ApplicationIDs.Instance().Photo(), null, 1, true).Records.Count(a => a.RelativeItemID == photo.ThreadID));
            Assert.Single(Activities.GetUserActivities(8081, ApplicationIDs.Instance().Photo(), null, 1, true).Records);
            Assert.Equal(new[] { "actor8080 在照片 activity 中圈出了 marked8081", "actor8080 在相册 album 中上传了照片：activity", "marked8081 评论了 actor8080 的照片：activity" },
                Activities.GetUserActivities(8080, ApplicationIDs.Instance().Photo(), null, 1, true).Records.Concat(Activities.GetUserActivities(8081, ApplicationIDs.Instance().Photo(), null, 1, true).Records)
                    .Select(a => Regex.Replace(a.Subject, "<.*?>", "")));
        }

        [Fact]
        public void CommentsAndMarksNotifyTheOwnerAndTheMarkedMember()
        {
            Database.StoreUser(8085, "owner8085");
            Database.StoreUser(8086, "visitor8086");
            PhotoThread photo = Photos.Store(8085, "notice");

            // A comment by the visitor should notify the owner, with the visitor as leading actor.
            // A mark made by the owner should notify the marked visitor, with the owner as leading
            // actor. The owner's notice subject is checked exactly once its tags are stripped.
            PhotoComments.Create(new PhotoComment { ThreadID = photo.ThreadID, OwnerUserID = 8085, UserID = 8086, Author = "visitor", Body = "wow", IsApproved = true });
            PhotoEvents.AfterTagUserInPhotoChange(new TagUserInPhoto { UserID = 8086, ThreadID = photo.ThreadID, OperatorUserID = 8085 }, ObjectState.Create);

            Assert.Contains(InstationNotices.GetInstationNoticeRecords(1, 8085).Records, n => n.RelativeItemID == photo.ThreadID && n.LeadingActorUserID == 8086);
            Assert.Contains(InstationNotices.GetInstationNoticeRecords(1, 8086).Records, n => n.RelativeItemID == photo.ThreadID && n.LeadingActorUserID == 8085);
            Assert.Equal("visitor 评论了照片：notice", Regex.Replace(InstationNotices.GetInstationNoticeRecords(1, 8085).Records.Single(n => n.RelativeItemID == photo.ThreadID).Subject, "<.*?>", ""));
        }

        [Fact]
        public void AMembersFriendsAlbumsAreListed()
        {
            Database.StoreUser(8090, "member8090");
            Database.StoreUser(8091, "friend8091");
            PhotoSections.Create(new PhotoSection { OwnerUserID = 8091, SectionName = "friend's" });
            Photos.Store(8091, "shared");
            Friends.CreateFriend(8090, 8091);

            // Exactly one album, the friend's, is expected back for member 8090.
            PagingDataSet<PhotoSection> albums = PhotoSections.GetFriendRecentPhotos(8090, 1, 10);
            Assert.Equal(8091, Assert.Single(albums.Records).OwnerUserID);
        }
    }
}
