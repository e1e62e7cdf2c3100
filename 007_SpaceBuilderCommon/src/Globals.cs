using System;
using System.Collections.Generic;
using System.Web;
using SpaceBuilder.Utils;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Site-wide helpers about the current request.
    /// </summary>
    public static class Globals
    {
        private static readonly Dictionary<string, DateTime> lastPostDates = new Dictionary<string, DateTime>();
        private static readonly object lockObject = new object();

        /// <summary>
        /// The language the current user reads the site in: the site's default language, or, on a
        /// multilingual site, the first language the request's browser asks for.
        /// </summary>
        public static string GetCurrentUserLanguage()
        {
            SiteSettings siteSettings = SiteSettingsManager.GetSiteSettings();
            if (siteSettings.EnableMultilingual)
            {
                HttpContext context = HttpContext.Current;
                if (context != null && context.Request.UserLanguages != null && context.Request.UserLanguages.Length > 0)
                    return context.Request.UserLanguages[0].Split(';')[0];
            }
            return siteSettings.DefaultLanguage;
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
