/*
 * Requests pictures over HTTP from the running site and checks the size, content type and status
 * code of each response, then calls the handler's view check directly for a member's friend.
 * StoreOnSite writes the picture both through the attachment manager and into the site's upload
 * folder, Get turns error statuses into responses, and SizeOf decodes a response and disposes it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Security.Principal;
using System.Threading;
using SpaceBuilder.Common;
using SpaceBuilder.Photo;
using SpaceBuilder.Photo.Handlers;
using Xunit;

namespace SpaceBuilder.Tests.Photo
{
    /// <summary>
    /// Pictures served by the running site, at the address scripts/test.sh gives in SITE_URL; it
    /// reads the same database and keeps its uploads under web/.
    /// </summary>
    public class ShowPhotoHandlerTests
    {
        /// <summary>
        /// Two folders above the test binaries; the site's web/Uploads folder is resolved from
        /// here.
        /// </summary>
        private static readonly string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));

        /// <summary>
        /// The photo with its picture also where the site keeps it.
        /// </summary>
        private static PhotoThread StoreOnSite(int ownerUserID, string subject, byte[] picture)
        {
            PhotoThread photo = Photos.Store(ownerUserID, subject, picture: picture);
            FileStorageProvider storage = FileStorageProvider.Instance(PhotoAttachmentManager.Instance().StorageProviderName);
            // The folder repeats the storage provider's relative path for the owner, so the
            // handler finds the file where the site itself would put it.
            string folder = Path.Combine(root, "web", "Uploads", "Photo", AttachmentManager.GetStorageRelativePath(storage, ownerUserID));
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, photo.FileName), picture);
            return photo;
        }

        private static HttpWebResponse Get(int threadID, PhotoImageType imageType, DateTime? ifModifiedSince = null)
        {
            // SITE_URL is used as a prefix with no separator added, so it has to end with a slash.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("{0}Services/Photo/ShowPhoto.ashx?threadID={1}&imageType={2}", Environment.GetEnvironmentVariable("SITE_URL"), threadID, (int)imageType));
            if (ifModifiedSince.HasValue)
                request.IfModifiedSince = ifModifiedSince.Value;
            // A 304 or 404 arrives as a WebException; its response is returned so tests can read
            // the status, while failures that carry no response still throw.
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                return (HttpWebResponse)ex.Response;
            }
        }

        /// <summary>
        /// Disposes the response once the image is decoded, so callers can pass a fresh request
        /// straight in.
        /// </summary>
        private static Size SizeOf(HttpWebResponse response)
        {
            using (response)
            using (Image image = Image.FromStream(response.GetResponseStream()))
                return image.Size;
        }

        [Fact]
        public void EachImageTypeIsServedAtItsSizeWith304And404AsTheHandlerCodesThem()
        {
            Database.StoreUser(8070, "pictures8070");
            PhotoThread open = StoreOnSite(8070, "open", Photos.Jpeg(1000, 500));
            PhotoThread friendsOnly = StoreOnSite(8070, "friends", Photos.Jpeg(300, 300));
            PhotoDataProvider.Instance().UpdateThreadPrivacyStatus(new List<int> { friendsOnly.ThreadID }, PrivacyStatuses.OnlyFriend);

            // From a 1000x500 original, Icon comes back as a 75x75 square and ChannelSlideshow as
            // 320x240, while every other type keeps the 2:1 shape, for example Thumbnail at 100x50
            // and Large at 800x400.
            Assert.Equal(new Size(75, 75), SizeOf(Get(open.ThreadID, PhotoImageType.Icon)));
            Assert.Equal(new Size(100, 50), SizeOf(Get(open.ThreadID, PhotoImageType.Thumbnail)));
            Assert.Equal(new Size(240, 120), SizeOf(Get(open.ThreadID, PhotoImageType.SecondaryThumbnail)));
            Assert.Equal(new Size(500, 250), SizeOf(Get(open.ThreadID, PhotoImageType.Slideshow)));
            Assert.Equal(new Size(500, 250), SizeOf(Get(open.ThreadID, PhotoImageType.Details)));
            Assert.Equal(new Size(800, 400), SizeOf(Get(open.ThreadID, PhotoImageType.Large)));
            Assert.Equal(new Size(1000, 500), SizeOf(Get(open.ThreadID, PhotoImageType.Original)));
            Assert.Equal(new Size(320, 240), SizeOf(Get(open.ThreadID, PhotoImageType.ChannelSlideshow)));

            DateTime lastModified;
            // The Last-Modified of a first answer, sent back as If-Modified-Since, makes the
            // handler reply 304.
            using (HttpWebResponse response = Get(open.ThreadID, PhotoImageType.Thumbnail))
            {
                Assert.Equal("image/jpeg", response.ContentType);
                lastModified = response.LastModified;
            }
            using (HttpWebResponse response = Get(open.ThreadID, PhotoImageType.Thumbnail, lastModified))
                Assert.Equal(HttpStatusCode.NotModified, response.StatusCode);

            // A friends-only photo still serves its thumbnail to a caller with no signed-in
            // member: 300x300 gives 100x100.
            Assert.Equal(new Size(100, 100), SizeOf(Get(friendsOnly.ThreadID, PhotoImageType.Thumbnail)));
            // The friends-only original, an image type that does not exist, a negative ID and an
            // ID with no row all answer 404; the four requests are made before the loop and each
            // is disposed inside it.
            foreach (HttpWebResponse response in new[] { Get(friendsOnly.ThreadID, PhotoImageType.Original), Get(open.ThreadID, (PhotoImageType)99), Get(-5, PhotoImageType.Icon), Get(int.MaxValue, PhotoImageType.Icon) })
                using (response)
                    Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        }

        /// <summary>
        /// The site signs no member in over HTTP, so the member asking is the thread's principal,
        /// which Globals.GetCurrentUser reads outside ASP.NET.
        /// </summary>
        [Fact]
        public void AnOwnersFriendGetsTheOriginalOfAFriendsOnlyPhotoButNotOfAPrivateOne()
        {
            Database.StoreUser(23000, "owner23000");
            Database.StoreUser(23001, "friend23001");
            Friends.CreateFriend(23000, 23001);
            // Rows alone are enough here, since UserCanView is called with no picture file
            // involved.
            PhotoThread secret = Photos.Store(23000, "secret"), friendsOnly = Photos.Store(23000, "friends");
            PhotoDataProvider.Instance().UpdateThreadPrivacyStatus(new List<int> { secret.ThreadID }, PrivacyStatuses.Privacy);
            PhotoDataProvider.Instance().UpdateThreadPrivacyStatus(new List<int> { friendsOnly.ThreadID }, PrivacyStatuses.OnlyFriend);

            // The previous principal is kept and put back in finally, so later tests on this
            // thread do not run as the friend.
            IPrincipal anonymous = Thread.CurrentPrincipal;
            Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("friend23001"), new string[0]);
            try
            {
                Assert.True(ShowPhotoHandler.UserCanView(PhotoDataProvider.Instance().GetPhoto(friendsOnly.ThreadID), PhotoImageType.Original));
                Assert.False(ShowPhotoHandler.UserCanView(PhotoDataProvider.Instance().GetPhoto(secret.ThreadID), PhotoImageType.Original));
            }
            finally
            {
                Thread.CurrentPrincipal = anonymous;
            }
        }
    }
}
