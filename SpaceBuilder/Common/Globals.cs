using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading;
using System.Web;
using SpaceBuilder.Utils;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The current user, the site's addresses and the pace of posting.
    /// </summary>
    public static class Globals
    {
        private static readonly Dictionary<string, DateTime> lastPostDates = new Dictionary<string, DateTime>();
        private static readonly object lockObject = new object();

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

        /// <summary>
        /// The full URL of a site-relative URL of a handler that serves the files of the storage
        /// provider. This site serves the files of every provider.
        /// </summary>
        public static string GetFullUrlInFileHandlerSite(string storageProviderName, string url)
        {
            return WebUtils.FullPath(WebUtils.ResolveUrl(url));
        }

        /// <summary>
        /// Keeps one client from posting again within the site's PostInterval: throws SPBException
        /// when the client's last post is more recent, otherwise records this post's time.
        /// </summary>
        public static void CheckPostDate()
        {
            int postInterval = SiteSettingsManager.GetSiteSettings().PostInterval;
            if (postInterval <= 0)
                return;

            string client = WebUtils.IPAddress;
            lock (lockObject)
            {
                DateTime lastPostDate;
                if (lastPostDates.TryGetValue(client, out lastPostDate) && DateTime.UtcNow - lastPostDate < TimeSpan.FromSeconds(postInterval))
                    throw new SPBException(ExceptionTypes.Instance().PostTooFrequently(), string.Format("Posts from one client must be {0} seconds apart.", postInterval));
                lastPostDates[client] = DateTime.UtcNow;
            }
        }
    }
}
