using System.Collections.Generic;
using SpaceBuilder.Caching;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Points that users earn and spend on the site.
    /// </summary>
    public static class Points
    {
        /// <summary>
        /// Records a change of the points the site itself holds from trades with users (such as
        /// gifts sold for points): a positive number adds to them, a negative one takes away.
        /// </summary>
        public static void ChanageSystemTradePoints(int tradePoints, string itemName, string description)
        {
            PointDataProvider.Instance().CreateSystemTradePointRecord(tradePoints, itemName, description);
        }

        /// <summary>
        /// What the action of this key earns or costs, or null when the site gives it no points.
        /// </summary>
        public static UserPointItemRole GetUserPointItemRole(string itemKey)
        {
            string cacheKey = "UserPointItemRole:" + itemKey;
            UserPointItemRole role = CacheRepository.Get(cacheKey, false) as UserPointItemRole;
            if (role == null)
            {
                role = PointDataProvider.Instance().GetUserPointItemRole(itemKey);
                CacheRepository.Add(cacheKey, role, CachingExpirationTypes.RelativelyStatic);
            }
            return role;
        }

        /// <summary>
        /// The records that give the member the role's points for one action.
        /// </summary>
        public static List<UserPointRecord> PopulateUserPointRecords(UserPointItemRole role, int userID, string pointItemName, string description)
        {
            UserPointRecord record = new UserPointRecord();
            record.UserID = userID;
            record.ItemKey = role.ItemKey;
            record.PointItemName = pointItemName;
            record.Description = description;
            record.Points = role.Points;
            return new List<UserPointRecord> { record };
        }

        /// <summary>
        /// Stores the records, when the site gives points.
        /// </summary>
        public static void CreateUserPointRecords(List<UserPointRecord> records)
        {
            if (!SiteSettingsManager.GetSiteSettings().EnablePoints)
                return;
            foreach (UserPointRecord record in records)
                PointDataProvider.Instance().CreateUserPointRecord(record);
        }
    }
}
