using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Points that users earn and spend on the site.
    /// </summary>
    public static class Points
    {
        private static readonly Dictionary<string, UserPointItemRole> itemRoles = LoadItemRoles();

        /// <summary>
        /// Records a change of the points the site itself holds from trades with users (such as
        /// gifts sold for points): a positive number adds to them, a negative one takes away.
        /// </summary>
        public static void ChanageSystemTradePoints(int tradePoints, string itemName, string description)
        {
            PointDataProvider.Instance().CreateSystemTradePointRecord(tradePoints, itemName, description);
        }

        /// <summary>
        /// The points the action with this key gives, or null when the site lists no such action.
        /// </summary>
        public static UserPointItemRole GetUserPointItemRole(string itemKey)
        {
            UserPointItemRole role;
            itemRoles.TryGetValue(itemKey, out role);
            return role;
        }

        /// <summary>
        /// The records that book the action's points to the user; none when it gives no points.
        /// </summary>
        public static List<UserPointRecord> PopulateUserPointRecords(UserPointItemRole userPointItemRole, int userID, string itemName, string description)
        {
            List<UserPointRecord> records = new List<UserPointRecord>();
            if (userPointItemRole.Points != 0)
                records.Add(new UserPointRecord() { UserID = userID, ItemName = itemName, Description = description, Points = userPointItemRole.Points });
            return records;
        }

        public static void CreateUserPointRecords(List<UserPointRecord> userPointRecords)
        {
            foreach (UserPointRecord record in userPointRecords)
                PointDataProvider.Instance().CreateUserPointRecord(record);
        }

        private static Dictionary<string, UserPointItemRole> LoadItemRoles()
        {
            Dictionary<string, UserPointItemRole> roles = new Dictionary<string, UserPointItemRole>(StringComparer.OrdinalIgnoreCase);
            XElement items = SPBConfig.Instance().XmlRootElement.Element("userPointItems");
            if (items != null)
            {
                foreach (XElement add in items.Elements("add"))
                {
                    UserPointItemRole role = new UserPointItemRole();
                    role.ItemKey = (string)add.Attribute("itemKey");
                    role.ItemName = (string)add.Attribute("itemName") ?? role.ItemKey;
                    role.Points = (int?)add.Attribute("points") ?? 0;
                    roles[role.ItemKey] = role;
                }
            }
            return roles;
        }
    }
}
