using System.Web;
using SpaceBuilder.Common;

namespace SpaceBuilder.Web
{
    /// <summary>
    /// HTML snippets that the site's pages and feeds share.
    /// </summary>
    public class SPBHtmlHelper
    {
        private static readonly SPBHtmlHelper instance = new SPBHtmlHelper();

        private SPBHtmlHelper()
        {
        }

        public static SPBHtmlHelper Instance()
        {
            return instance;
        }

        /// <summary>
        /// The member's display name linked to his home page, in a new window if asked.
        /// </summary>
        public string UserDisplayNameLink(User user, bool openNewWindow)
        {
            return UserDisplayNameLink(user.UserID, user.DisplayName, openNewWindow);
        }

        public string UserDisplayNameLink(int userID, string displayName, bool openNewWindow)
        {
            return string.Format("<a href=\"{0}\"{1}>{2}</a>",
                SiteUrls.Instance().UserChannelHome(userID, 0),
                openNewWindow ? " target=\"_blank\"" : string.Empty,
                HttpUtility.HtmlEncode(displayName));
        }
    }
}
