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
        /// True when content in this status is shown to the public in the application, by its
        /// AuditingStatusForPublicDisplay: a single state by equality, a combined one (9, 19, 29)
        /// every status above it, as the lists filter.
        /// </summary>
        public static bool IsInAllowScope(AuditingStatuses auditingStatus, int applicationID)
        {
            int scope = (int)Applications.GetApplication(applicationID).AuditingStatusForPublicDisplay;
            return scope % 10 == 0 ? (int)auditingStatus == scope : (int)auditingStatus > scope;
        }

        /// <summary>
        /// Content holds its points while it is approved or changed since its approval (Again):
        /// moving into those gives Increase, moving out of them Decrease, other moves null.
        /// </summary>
        public static UserPointDirection? ResolvePointChangeStatus(AuditingStatuses oldStatus, AuditingStatuses newStatus)
        {
            bool hadPoints = oldStatus >= AuditingStatuses.Again;
            bool hasPoints = newStatus >= AuditingStatuses.Again;
            if (hadPoints == hasPoints)
                return null;
            return hasPoints ? UserPointDirection.Increase : UserPointDirection.Decrease;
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
