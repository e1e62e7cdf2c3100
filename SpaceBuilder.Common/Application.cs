namespace SpaceBuilder.Common
{
    /// <summary>
    /// An application of the site, as the &lt;applications&gt; section lists it. An application with
    /// work of its own to do when it is installed or removed, or items to count, derives from it
    /// and is named by the element's "applicationType" attribute.
    /// </summary>
    public class Application
    {
        public int ApplicationID { get; set; }

        /// <summary>
        /// The application's name in configuration, such as "User"; its own configuration file,
        /// if any, is Config/Applications/{ApplicationKey}.config.
        /// </summary>
        public string ApplicationKey { get; set; }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// The auditing states that the application's public lists show (the element's
        /// auditingStatusForPublicDisplay, else the site's setting).
        /// </summary>
        public AuditingStatusesForDisplay AuditingStatusForPublicDisplay { get; set; }

        public ApplicationConfiguration Configuration
        {
            get { return ApplicationConfigurations.Instance().GetConfig(ApplicationKey); }
        }

        /// <summary>
        /// The application's name in the site's default language.
        /// </summary>
        public string ApplicationName
        {
            get { return GetMultilingualApplicationName(SiteSettingsManager.GetSiteSettings().DefaultLanguage); }
        }

        /// <summary>
        /// The application's name in the language: the resource "ApplicationName_{ApplicationKey}",
        /// else the key itself.
        /// </summary>
        public string GetMultilingualApplicationName(string languageCode)
        {
            string resourceName = "ApplicationName_" + ApplicationKey;
            string name = ResourceManager.GetString(resourceName, languageCode);
            return name == resourceName ? ApplicationKey : name;
        }

        /// <summary>
        /// Sets the application up for an owner in a present area; nothing to do by default.
        /// </summary>
        public virtual void InstallApplication(int presentAreaID, int ownerID)
        {
        }

        /// <summary>
        /// Removes what the application holds for an owner in a present area; nothing by default.
        /// </summary>
        public virtual void UnInstallApplication(int presentAreaID, int ownerID)
        {
        }

        /// <summary>
        /// How many items the owner has in the application in the present area; 0 by default.
        /// </summary>
        public virtual int GetItemCountValue(int presentAreaID, int ownerID)
        {
            return 0;
        }
    }
}
