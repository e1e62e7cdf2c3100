using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Decides whether new content must be audited before the public sees it. The site sets an
    /// auditing degree per item key in the &lt;auditings&gt; section of its configuration:
    /// &lt;add itemKey="GuestbookPost" strictDegree="Middle" /&gt;. Items not listed are not audited.
    /// </summary>
    public static class Auditings
    {
        private static readonly Dictionary<string, AuditingStrictDegrees> itemStrictDegrees = LoadItemStrictDegrees();

        /// <summary>
        /// True when the site audits the item at least as strictly as strictDegree asks, unless the
        /// author is a content administrator.
        /// </summary>
        public static bool NeedAuditing(int userID, string itemKey, AuditingStrictDegrees strictDegree)
        {
            AuditingStrictDegrees siteStrictDegree;
            if (!itemStrictDegrees.TryGetValue(itemKey, out siteStrictDegree))
                return false;

            User user = Users.GetUser(userID, false);
            if (user != null && user.IsContentAdministrator)
                return false;

            return siteStrictDegree >= strictDegree;
        }

        /// <summary>
        /// True when the application shows content of this status to the public (its
        /// AuditingStatusForPublicDisplay; all statuses when that is not set).
        /// </summary>
        public static bool IsInAllowScope(AuditingStatuses auditingStatus, int applicationID)
        {
            Application application = Applications.GetApplication(applicationID);
            AuditingStatusesForDisplay? publicDisplay = application == null ? SiteSettingsManager.GetSiteSettings().AuditingStatusesForPublicDisplay : application.AuditingStatusForPublicDisplay;
            return publicDisplay == null || IsInDisplayScope(auditingStatus, publicDisplay.Value);
        }

        /// <summary>
        /// Whether a list of these auditing states shows content of this status: the combined
        /// states show every status numbered above their own, the others their own.
        /// </summary>
        public static bool IsInDisplayScope(AuditingStatuses auditingStatus, AuditingStatusesForDisplay auditingStatusForDisplay)
        {
            switch (auditingStatusForDisplay)
            {
                case AuditingStatusesForDisplay.WaitingOrRejected:
                case AuditingStatusesForDisplay.WaitingOrApproved:
                case AuditingStatusesForDisplay.AgainOrApproved:
                    return (int)auditingStatus > (int)auditingStatusForDisplay;
                default:
                    return (int)auditingStatus == (int)auditingStatusForDisplay;
            }
        }

        /// <summary>
        /// How the author's points change when content moves from one status to another: content
        /// earns points while it stands as approved (Again or above) and loses them when it no
        /// longer does; null when nothing changes.
        /// </summary>
        public static UserPointDirection? ResolvePointChangeStatus(AuditingStatuses oldStatus, AuditingStatuses newStatus)
        {
            bool oldEarns = oldStatus >= AuditingStatuses.Again;
            bool newEarns = newStatus >= AuditingStatuses.Again;
            if (!oldEarns && newEarns)
                return UserPointDirection.Increase;
            if (oldEarns && !newEarns)
                return UserPointDirection.Decrease;
            return null;
        }

        private static Dictionary<string, AuditingStrictDegrees> LoadItemStrictDegrees()
        {
            Dictionary<string, AuditingStrictDegrees> degrees = new Dictionary<string, AuditingStrictDegrees>(StringComparer.OrdinalIgnoreCase);
            XElement auditings = SPBConfig.Instance().XmlRootElement.Element("auditings");
            if (auditings != null)
            {
                foreach (XElement add in auditings.Elements("add"))
                {
                    string itemKey = (string)add.Attribute("itemKey");
                    string strictDegree = (string)add.Attribute("strictDegree");
                    if (!string.IsNullOrEmpty(itemKey) && !string.IsNullOrEmpty(strictDegree))
                        degrees[itemKey] = (AuditingStrictDegrees)Enum.Parse(typeof(AuditingStrictDegrees), strictDegree, true);
                }
            }
            return degrees;
        }
    }
}
