using System;
using System.Web;
using SpaceBuilder.Utils;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The current request's user and language, and the site's addresses.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// The signed-in user of the current request (the identity's name is the user's ID), or
        /// null for a guest or outside a request.
        /// </summary>
        public static User GetCurrentUser()
        {
            HttpContext context = HttpContext.Current;
            if (context == null || context.User == null || !context.User.Identity.IsAuthenticated)
                return null;
            int userID;
            return int.TryParse(context.User.Identity.Name, out userID) ? Users.GetUser(userID, false) : null;
        }

        /// <summary>
        /// The current user's language, else the site's default language.
        /// </summary>
        public static string GetCurrentUserLanguage()
        {
            User user = GetCurrentUser();
            return user != null ? user.Language : SiteSettingsManager.GetSiteSettings().DefaultLanguage;
        }

        /// <summary>
        /// Whether the request comes from a page of this site (or names no page): what anti-leech
        /// lets through.
        /// </summary>
        public static bool IsAllowableReferrer(HttpRequest request)
        {
            Uri referrer = request.UrlReferrer;
            return referrer == null || string.Equals(referrer.Host, request.Url.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The URL of a site-relative resource ("~/Themes/..."), on the resource site when the
        /// site has one.
        /// </summary>
        public static string GetFullUrlInResourceSite(string url)
        {
            string resourceSiteRootUrl = SPBConfig.Instance().ResourceSiteRootUrl;
            if (string.IsNullOrEmpty(resourceSiteRootUrl))
                return WebUtils.ResolveUrl(url);
            return resourceSiteRootUrl.TrimEnd('/') + "/" + url.TrimStart('~', '/');
        }
    }
}
