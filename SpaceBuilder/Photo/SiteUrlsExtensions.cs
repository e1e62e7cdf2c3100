using SpaceBuilder.Common;
using SpaceBuilder.Utils;
using SpaceBuilder.Web;

namespace SpaceBuilder.Photo
{
    /// <summary>
    /// The URLs of the photo pages and pictures.
    /// </summary>
    public static class SiteUrlsExtensions
    {
        public static string ShowPicture(this SiteUrls siteUrls, string userDomainName, int threadID)
        {
            return SPBUrlHelper.Action("ShowPicture", "Photo", new { userDomainName = userDomainName, threadID = threadID });
        }

        /// <summary>
        /// The photo's page at one of its comments.
        /// </summary>
        public static string ShowPicture(this SiteUrls siteUrls, string userDomainName, int threadID, int postID)
        {
            return SPBUrlHelper.Action("ShowPicture", "Photo", new { userDomainName = userDomainName, threadID = threadID, postID = postID });
        }

        public static string ShowPhotoCategory(this SiteUrls siteUrls, string userDomainName, int categoryID)
        {
            return SPBUrlHelper.Action("ListPhotos", "Photo", new { userDomainName = userDomainName, categoryID = categoryID });
        }

        /// <summary>
        /// The picture at the image type's size, as ShowPhotoHandler serves it.
        /// </summary>
        public static string PictureUrl(this SiteUrls siteUrls, int threadID, PhotoImageType imageType)
        {
            return WebUtils.ResolveUrl(string.Format("~/Services/Photo/ShowPhoto.ashx?threadID={0}&imageType={1}", threadID, (int)imageType));
        }
    }
}
