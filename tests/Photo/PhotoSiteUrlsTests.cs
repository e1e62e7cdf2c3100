/*
 * Checks the paths that SiteUrls builds for a picture page, an album list and the image service,
 * and the search path held by the photo search settings.
 */
using SpaceBuilder.Common;
using SpaceBuilder.LuceneSearch;
using SpaceBuilder.Photo;
using SpaceBuilder.Tests.MicroBlog;
using Xunit;

namespace SpaceBuilder.Tests.Photo
{
    public class PhotoSiteUrlsTests
    {
        [Fact]
        public void PhotoUrlsAreBuiltByTheSiteRoutes()
        {
            MicroBlogSite.Start();
            SiteUrls urls = SiteUrls.Instance();
            Assert.Equal("/Photo/ShowPicture?userDomainName=p8&threadID=3", urls.ShowPicture("p8", 3));
            Assert.Equal("/Photo/ListPhotos?userDomainName=p8&categoryID=4", urls.ShowPhotoCategory("p8", 4));
            // The image type goes into the query string as its integer value.
            Assert.Equal("/Services/Photo/ShowPhoto.ashx?threadID=3&imageType=" + (int)PhotoImageType.Thumbnail, urls.PictureUrl(3, PhotoImageType.Thumbnail));
            Assert.Equal("/ChannelPhoto/Search", new PhotoSearchTypeSettings().SearchAtionUrl);
        }
    }
}
