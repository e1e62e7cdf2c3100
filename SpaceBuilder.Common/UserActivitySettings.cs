using System;
using System.Collections.Generic;
using System.Linq;

namespace SpaceBuilder.Common
{
		/// <summary>
    /// اطلاعات تنظیمات فعالیت کاربر
    /// </summary>
		[Serializable]
    public class UserActivitySettings : SPBEntity
    {
        // شماره کاربر
        private int userID;
        // تنظیمات فعالیت کاربر
        private Dictionary<string, ActivityItemSettings> activityItemSettingss;
        // لیست باشگاهها برای عدم دریافت فعالیت های باشگاه
        private Dictionary<int, string> ignoredClubsForReceiveClubActivities = null;
        // لیست شماره باشگاههای که عدم دریافت فعالیت های باشگاه
        private List<int> ignoredClubIDsForReceiveClubActivities = null;
        // لیست کاربران برای عدم دریافت فعالیت های کاربر
        private Dictionary<int, string> ignoredFriendUsersForReceiveActivities = null;
        // لیست شماره کاربران برای عدم دریافت فعالیت های کاربر
        private List<int> ignoredFriendUserIDsForReceiveActivities = null;

        /// <summary>
        /// شماره کاربر
        /// </summary>
        public int UserID
        {
            set { userID = value; }
            get { return userID; }
        }
        /// <summary>
        /// تنظیمات فعالیت کاربر
        /// </summary>
        public Dictionary<string, ActivityItemSettings> ActivityItemSettingss
        {
            get
            {
                // Created lazily so callers can add entries without a null check; a null assigned
                // through the setter is replaced on the next read.
                if (activityItemSettingss == null)
                    activityItemSettingss = new Dictionary<string, ActivityItemSettings>();
                return activityItemSettingss;
            }
            set { activityItemSettingss = value; }
        }
        /// <summary>
        /// لیست باشگاهها برای عدم دریافت فعالیت های باشگاه
        /// </summary>
        public Dictionary<int, string> IgnoredClubsForReceiveClubActivities
        {
            get
            {
                // Lazily created so the ID list built from its keys never sees null.
                if (ignoredClubsForReceiveClubActivities == null)
                    ignoredClubsForReceiveClubActivities = new Dictionary<int, string>();
                return ignoredClubsForReceiveClubActivities;
            }
            set { ignoredClubsForReceiveClubActivities = value; }
        }
        /// <summary>
        /// لیست شماره باشگاههای که عدم دریافت فعالیت های باشگاه
        /// </summary>
        public List<int> IgnoredClubIDsForReceiveClubActivities
        {
            get
            {
                // Built once from the dictionary keys and cached; later changes to
                // IgnoredClubsForReceiveClubActivities, or replacing it through its setter, are
                // not reflected here.
                if (ignoredClubIDsForReceiveClubActivities == null)
                    ignoredClubIDsForReceiveClubActivities = new List<int>(IgnoredClubsForReceiveClubActivities.Keys);
                return ignoredClubIDsForReceiveClubActivities;
            }
        }
        /// <summary>
        /// لیست کاربران برای عدم دریافت فعالیت های کاربر
        /// </summary>
        public Dictionary<int, string> IgnoredFriendUsersForReceiveActivities
        {
            get
            {
                // Lazily created for the same reason; the ID list below reads its keys.
                if (ignoredFriendUsersForReceiveActivities == null)
                    ignoredFriendUsersForReceiveActivities = new Dictionary<int, string>();
                return ignoredFriendUsersForReceiveActivities;
            }
            set { ignoredFriendUsersForReceiveActivities = value; }
        }
        /// <summary>
        /// لیست شماره کاربران برای عدم دریافت فعالیت های کاربر
        /// </summary>
        public List<int> IgnoredFriendUserIDsForReceiveActivities
        {
            get
            {
                // Snapshot of the friend dictionary keys taken on first read and never rebuilt, so
                // setting IgnoredFriendUsersForReceiveActivities afterwards leaves this list
                // stale.
                if (ignoredFriendUserIDsForReceiveActivities == null)
                    ignoredFriendUserIDsForReceiveActivities = new List<int>(IgnoredFriendUsersForReceiveActivities.Keys);
                return ignoredFriendUserIDsForReceiveActivities;
            }
        }

        /// <summary>
        /// آیا کاربر مشخص شده در لیست کاربران ممنوع برای فعالیتهای این کاربر دیده شده است؟
        /// </summary>
        /// <param name="friendUserID">شماره کاربر</param>
        /// <returns>the boolean</returns>
        public bool UserIsIgnored(int friendUserID)
        {
            // Uses the cached ID list, so the check matches the keys present when that list was
            // first built.
            if (IgnoredFriendUserIDsForReceiveActivities.Contains(friendUserID))
                return true;
            else
                return false;
        }
        /// <summary>
        /// آیا اسم فعالیت مشخص شده در لیست مجاز برای ارسال فعالیت قرار دارد؟
        /// </summary>
        /// <param name="activityItemKey">اسم فعالیت</param>
        /// <returns>the boolean</returns>
        public bool IsAllowedInActivityItemsOfSending(string activityItemKey)
        {
            // A key with no entry counts as not allowed, so sending is opt-in per activity type.
            if (ActivityItemSettingss.ContainsKey(activityItemKey))
            {
                return ActivityItemSettingss[activityItemKey].IsAllowSending;
            }
            return false;
        }
        /// <summary>
        /// آیا اسم فعالیت مشخص شده در لیست مجاز برای دریافت فعالیت قرار دارد؟
        /// </summary>
        /// <param name="activityItemKey">اسم فعالیت</param>
        /// <returns>the boolean</returns>
        public bool IsAllowedInActivityItemsOfReceiving(string activityItemKey)
        {
            // Missing keys deny receiving as well; an empty settings dictionary blocks every
            // activity type.
            if (ActivityItemSettingss.ContainsKey(activityItemKey))
            {
                return ActivityItemSettingss[activityItemKey].IsAllowReceiving;
            }
            return false;
        }
    }
}
