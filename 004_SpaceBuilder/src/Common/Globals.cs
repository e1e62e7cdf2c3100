using System.Security.Principal;
using System.Threading;
using System.Web;
using SpaceBuilder.Utils;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The current user and the site's addresses.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// The signed-in user of the current request (outside a request, of the current thread's
        /// principal); null for a guest.
        /// </summary>
        public static User GetCurrentUser()
        {
            IPrincipal principal = HttpContext.Current != null ? HttpContext.Current.User : Thread.CurrentPrincipal;
            if (principal == null || !principal.Identity.IsAuthenticated)
                return null;
            return Users.GetUser(principal.Identity.Name, false);
        }

        /// <summary>
        /// The current user's language, else the site's default language.
        /// </summary>
        public static string GetCurrentUserLanguage()
        {
            User user = GetCurrentUser();
            if (user != null && !string.IsNullOrEmpty(user.Language))
                return user.Language;
            return SiteSettingsManager.GetSiteSettings().DefaultLanguage;
        }

        /// <summary>
        /// The full URL of a site-relative URL of a handler that serves the files of the storage
        /// provider. This site serves the files of every provider.
        /// </summary>
        public static string GetFullUrlInFileHandlerSite(string storageProviderName, string url)
        {
            return WebUtils.FullPath(WebUtils.ResolveUrl(url));
        }
    }
}
