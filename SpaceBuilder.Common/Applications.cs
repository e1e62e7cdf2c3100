/*
 * Reads the site's application list lazily, once, from the configuration's applications section,
 * and answers lookups by ID from that shared dictionary. GetApplication and IsEnabled both go
 * through GetApplications, so the first call to any of them triggers loading under a
 * double-checked lock. Each listed element becomes an Application, or the subclass it names, keyed
 * by its ID.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The site's applications, read once from the &lt;applications&gt; section of the site's
    /// configuration: &lt;application applicationID=".." applicationKey=".." isEnabled="true"
    /// type=".." applicationType=".."/&gt;; applicationType names the Application class to create
    /// (Application when absent).
    /// </summary>
    public static class Applications
    {
        private static Dictionary<int, Application> applications = null;
        private static readonly object lockObject = new object();

        /// <summary>
        /// All applications by ID.
        /// </summary>
        public static Dictionary<int, Application> GetApplications()
        {
            if (applications == null)
            {
                lock (lockObject)
                {
                    // The second check stops two threads that both saw null from loading twice;
                    // the thread that waited gets the dictionary the first one stored.
                    if (applications == null)
                        applications = LoadApplications();
                }
            }
            return applications;
        }

        /// <summary>
        /// The application with this ID, or null.
        /// </summary>
        public static Application GetApplication(int applicationID)
        {
            Application application;
            // TryGetValue leaves application null for an unknown ID instead of throwing.
            GetApplications().TryGetValue(applicationID, out application);
            return application;
        }

        /// <summary>
        /// Whether the application is listed and enabled.
        /// </summary>
        public static bool IsEnabled(int applicationID)
        {
            Application application = GetApplication(applicationID);
            return application != null && application.IsEnabled;
        }

        private static Dictionary<int, Application> LoadApplications()
        {
            Dictionary<int, Application> result = new Dictionary<int, Application>();
            XElement section = SPBConfig.Instance().XmlRootElement.Element("applications");
            if (section == null)
                return result;

            foreach (XElement element in section.Elements("application"))
            {
                string typeName = (string)element.Attribute("applicationType");
                // Type.GetType with true throws when the named type cannot be found, and the cast
                // throws if that type is not an Application.
                Application application = typeName == null ? new Application() : (Application)Activator.CreateInstance(Type.GetType(typeName, true));
                application.ApplicationID = int.Parse(element.Attribute("applicationID").Value);
                application.ApplicationKey = element.Attribute("applicationKey").Value;
                // A missing isEnabled attribute means enabled; a present one must parse as true or
                // false.
                application.IsEnabled = element.Attribute("isEnabled") == null || bool.Parse(element.Attribute("isEnabled").Value);
                string display = (string)element.Attribute("auditingStatusForPublicDisplay");
                // Without its own attribute the application takes the site's setting; a given name
                // is matched ignoring case, so "approved" gives Approved.
                application.AuditingStatusForPublicDisplay = display == null ? SiteSettingsManager.GetSiteSettings().AuditingStatusesForPublicDisplay.Value : (AuditingStatusesForDisplay)Enum.Parse(typeof(AuditingStatusesForDisplay), display, true);
                // A repeated applicationID replaces the earlier entry, so the last element wins.
                result[application.ApplicationID] = application;
            }
            return result;
        }
    }
}
