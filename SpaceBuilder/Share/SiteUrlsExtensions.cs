using SpaceBuilder.Common;
using SpaceBuilder.Utils;

namespace SpaceBuilder.Share
{
    /// <summary>
    /// The URLs of the share pages.
    /// </summary>
    public static class SiteUrlsExtensions
    {
        /// <summary>
        /// A member's share, in the member's space.
        /// </summary>
        public static string ShowUserShareThread(this SiteUrls siteUrls, string userName, UserShareThread userShareThread)
        {
            return WebUtils.ResolveUrl(string.Format("~/{0}/Share/ShowUserShareThread/{1}", userName, userShareThread.UserThreadID));
        }

        /// <summary>
        /// A site share, in the share channel.
        /// </summary>
        public static string ShowShareThread(this SiteUrls siteUrls, int threadID)
        {
            return WebUtils.ResolveUrl(string.Format("~/ChannelShare/ShowShareThread/{0}", threadID));
        }
    }
}
