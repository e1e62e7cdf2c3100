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
        /// Whether content of this status is shown to the public in the application, as its
        /// AuditingStatusForPublicDisplay says.
        /// </summary>
        public static bool IsInAllowScope(AuditingStatuses auditingStatus, int applicationID)
        {
            return IsInDisplayScope(auditingStatus, Applications.GetApplication(applicationID).AuditingStatusForPublicDisplay);
        }

        /// <summary>
        /// Whether the status is one that the display shows: equal to a single state, or numbered
        /// above a combined one (those end in 9).
        /// </summary>
        public static bool IsInDisplayScope(AuditingStatuses auditingStatus, AuditingStatusesForDisplay auditingStatusForDisplay)
        {
            if ((int)auditingStatusForDisplay % 10 == 9)
                return (int)auditingStatus > (int)auditingStatusForDisplay;
            return (int)auditingStatus == (int)auditingStatusForDisplay;
        }

        /// <summary>
        /// How the author's points change when content goes from one status to another: content
        /// earns its points while it is shown (Again and above) and loses them when it no longer
        /// is; null when nothing changes.
        /// </summary>
        public static UserPointDirection? ResolvePointChangeStatus(AuditingStatuses oldStatus, AuditingStatuses newStatus)
        {
            bool earnedBefore = oldStatus >= AuditingStatuses.Again;
            bool earnsNow = newStatus >= AuditingStatuses.Again;
            if (earnedBefore == earnsNow)
                return null;
            return earnsNow ? UserPointDirection.Increase : UserPointDirection.Decrease;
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
