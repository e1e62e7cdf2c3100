using System.Web;
using SpaceBuilder.Common;
using SpaceBuilder.Utils;

namespace SpaceBuilder.Web
{
    /// <summary>
    /// Markup that the site's parts share.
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
        /// The user's display name, HTML-encoded; with enableNavigate, a link to the user's space
        /// (~/{UserName}).
        /// </summary>
        public string UserDisplayNameLink(User user, bool enableNavigate)
        {
            string displayName = HttpUtility.HtmlEncode(user.DisplayName);
            if (!enableNavigate)
                return displayName;
            return string.Format("<a href=\"{0}\">{1}</a>", WebUtils.ResolveUrl("~/" + user.UserName), displayName);
        }
    }
}
