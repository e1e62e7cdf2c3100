using System.Text;
using System.Web;
using System.Web.Routing;
using SpaceBuilder.Common;
using SpaceBuilder.Utils;

namespace SpaceBuilder.Web
{
    /// <summary>
    /// HTML snippets for code outside the views.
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
        /// The icon as &lt;span class="tn-icon tn-icon-{type}" title=".."&gt;&lt;/span&gt;; a "class"
        /// among the attributes is added to the icon's classes, the others are written as they are.
        /// </summary>
        public string Icon(IconTypes iconType, string title, RouteValueDictionary htmlAttributes)
        {
            string cssClass = "tn-icon tn-icon-" + iconType.ToString().ToLowerInvariant();
            StringBuilder attributes = new StringBuilder();
            foreach (var attribute in htmlAttributes)
            {
                if (attribute.Key == "class")
                    cssClass += " " + attribute.Value;
                else
                    attributes.AppendFormat(" {0}=\"{1}\"", attribute.Key, HttpUtility.HtmlAttributeEncode(attribute.Value.ToString()));
            }
            return string.Format("<span class=\"{0}\" title=\"{1}\"{2}></span>", HttpUtility.HtmlAttributeEncode(cssClass), HttpUtility.HtmlAttributeEncode(title), attributes);
        }

        /// <summary>
        /// The user's display name, HTML-encoded; with enableNavigate, a link to the user's space
        /// (~/{UserName}).
        /// </summary>
        public string UserDisplayNameLink(User user, bool enableNavigate)
        {
            return UserDisplayNameLink(user.UserID, user.DisplayName, enableNavigate);
        }

        /// <summary>
        /// The name, linked to the member's page when enableNavigate is set.
        /// </summary>
        public string UserDisplayNameLink(int userID, string displayName, bool enableNavigate)
        {
            string name = HttpUtility.HtmlEncode(displayName);
            if (!enableNavigate)
                return name;
            return string.Format("<a href=\"{0}\">{1}</a>", WebUtils.ResolveUrl("~/" + UserID2UserNameDictionary.GetUserName(userID)), name);
        }
    }
}
