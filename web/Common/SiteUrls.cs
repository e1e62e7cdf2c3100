using SpaceBuilder.Web;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The URLs of the site's pages. Applications add theirs as extension methods.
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
            return SPBUrlHelper.Action("Error", "Home", new { message = message });
        }

        /// <summary>
        /// A member's home page in an application's channel.
        /// </summary>
        public string UserChannelHome(int userID, int applicationID)
        {
            return SPBUrlHelper.Action("UserChannelHome", "Channel", new { userDomainName = UserID2UserNameDictionary.GetUserName(userID), applicationID = applicationID });
        }
    }
}
