namespace SpaceBuilder.Common
{
    /// <summary>
    /// An application of the site, as the &lt;applications&gt; section lists it.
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
        /// auditingStatusForPublicDisplay; AgainOrApproved when absent).
        /// </summary>
        public AuditingStatusesForDisplay AuditingStatusForPublicDisplay { get; set; }

        public ApplicationConfiguration Configuration
        {
            get { return ApplicationConfigurations.Instance().GetConfig(ApplicationKey); }
        }
    }
}
