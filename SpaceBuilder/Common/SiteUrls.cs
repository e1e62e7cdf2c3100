using System;
using System.Collections.Specialized;
using System.Web;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The site's URLs. The parts add theirs as extension methods.
    /// </summary>
    public class SiteUrls
    {
        private static readonly SiteUrls instance = new SiteUrls();

        private SiteUrls()
        {
        }

        public static SiteUrls Instance()
        {
            return instance;
        }

        /// <summary>
        /// The page that shows an error message.
        /// </summary>
        public string Error(string message)
        {
            return SpaceBuilder.Web.SPBUrlHelper.Action("Error", "Home", new { message = message });
        }

        /// <summary>
        /// A member's home page in an application's channel.
        /// </summary>
        public string UserChannelHome(int userID, int applicationID)
        {
            return SpaceBuilder.Web.SPBUrlHelper.Action("UserChannelHome", "Channel", new { userDomainName = UserID2UserNameDictionary.GetUserName(userID), applicationID = applicationID });
        }

        /// <summary>
        /// The decoded parameters of the URL's query: "/a?ReturnUrl=%2Fb" gives ReturnUrl "/b".
        /// </summary>
        public static NameValueCollection ExtractQueryParams(string url)
        {
            int start = url.IndexOf('?');
            return HttpUtility.ParseQueryString(start < 0 ? string.Empty : url.Substring(start + 1));
        }
    }
}
