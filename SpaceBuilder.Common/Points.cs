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
        /// The points rule of the action with this key, or null when the site has none.
        /// </summary>
        public static UserPointItemRole GetUserPointItemRole(string itemKey)
        {
            Dictionary<string, UserPointItemRole> roles = CacheRepository.Get(CacheKey_UserPointItemRoles, false) as Dictionary<string, UserPointItemRole>;
            if (roles == null)
            {
                roles = PointDataProvider.Instance().GetUserPointItemRoles();
                CacheRepository.Add(CacheKey_UserPointItemRoles, roles, CachingExpirationTypes.RelativelyStatic);
            }

            UserPointItemRole role;
            roles.TryGetValue(itemKey, out role);
            return role;
        }

        /// <summary>
        /// The point records that the rule gives the user for one action.
        /// </summary>
        public static List<UserPointRecord> PopulateUserPointRecords(UserPointItemRole userPointItemRole, int userID, string itemName, string description)
        {
            UserPointRecord record = new UserPointRecord();
            record.UserID = userID;
            record.ItemName = itemName;
            record.Description = description;
            record.Points = userPointItemRole.Points;
            return new List<UserPointRecord>() { record };
        }

        /// <summary>
        /// Stores the records; a user's points are the sum of his records.
        /// </summary>
        public static void CreateUserPointRecords(List<UserPointRecord> userPointRecords)
        {
            foreach (UserPointRecord record in userPointRecords)
                PointDataProvider.Instance().CreateUserPointRecord(record);
        }

        private const string CacheKey_UserPointItemRoles = "UserPointItemRoles";
    }
}
