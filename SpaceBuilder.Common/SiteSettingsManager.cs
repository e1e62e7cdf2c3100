/*
 * Builds SiteSettings from the configuration's siteSettings element on the first call and hands
 * back that one object afterwards.
 */
namespace SpaceBuilder.Common
{
    /// <summary>
    /// Hands out the site's settings, read once from the site's configuration.
    /// </summary>
    public static class SiteSettingsManager
    {
        private static SiteSettings siteSettings = null;
        private static readonly object lockObject = new object();

        public static SiteSettings GetSiteSettings()
        {
            if (siteSettings == null)
            {
                lock (lockObject)
                {
                    // Rechecked under the lock, since another thread may have built the settings
                    // while this one waited.
                    if (siteSettings == null)
                        siteSettings = new SiteSettings(SPBConfig.Instance().XmlRootElement.Element("siteSettings"));
                }
            }
            return siteSettings;
        }
    }
}
