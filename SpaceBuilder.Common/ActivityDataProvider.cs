using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Base contract for activity types, activity settings, the members' own activities and the
    /// friend activity inboxes. Its one instance is built from the "ActivityDataProvider" entry
    /// of SPBConfig's providers on first use of the type.
    /// </summary>
    public abstract class ActivityDataProvider
    {
        public static readonly string ActivityDataProviderName = "ActivityDataProvider";
        private static ActivityDataProvider _defaultInstance = null;

        static ActivityDataProvider()
        {
            CreateDefaultActivityDataProvider();
        }

        /// <summary>
        /// Null if the configured type is not an ActivityDataProvider, because of the "as" cast.
        /// </summary>
        public static ActivityDataProvider Instance()
        {
            return _defaultInstance;
        }

        private static void CreateDefaultActivityDataProvider()
        {
            SPBConfig config = SPBConfig.Instance();
            Provider activityProvider = config.Providers[ActivityDataProviderName];
            _defaultInstance = DataProviders.CreateInstance(activityProvider) as ActivityDataProvider;
        }

        #region Activity items and settings

        /// <summary>
        /// All activity types, keyed by ItemKey.
        /// </summary>
        public abstract Dictionary<string, ActivityItem> GetActivityItems();
        public abstract void UpdateGlobalActivityItemSettingss(Dictionary<string, ActivityItemSettings> activityItemSettingss);
        public abstract void UpdateUserActivitySettingss(UserActivitySettings userActivitySettings);
        public abstract Dictionary<string, ActivityItemSettings> GetGlobalActivityItemSettingss();
        public abstract Dictionary<string, ActivityItemSettings> GetUserActivityItemSettingss(int userID);
        public abstract UserActivitySettings GetUserActivitySettings(int userID);

        /// <summary>
        /// The activity type's name per language code.
        /// </summary>
        public abstract Dictionary<string, string> GetItemNameRes(int itemID);

        #endregion

        #region UserActivity

        public abstract void CreateUserActivity(UserActivity activity);
        public abstract void DeleteUserActivity(int? userID, int activityID);

        /// <summary>
        /// Returns the number of activities deleted.
        /// </summary>
        public abstract int BatchDeleteUserActivities(int userID, int beforeDays);
        public abstract UserActivity GetUserActivity(int activityID);

        /// <summary>
        /// pageIndex is 1-based.
        /// </summary>
        public abstract BlockPagingData<UserActivity> GetUserActivityIDs(int maxRecords, int pageSize, int pageIndex,
            int? userID, int? applicationID, bool? isPublic);
        public abstract BlockPagingData<UserActivity> GetFavoriteActivityIDs(int maxRecords, int pageSize, int pageIndex,
            int userID, int? applicationID, bool? isPublic);

        #endregion

        #region FriendActivity

        public abstract void CreateFriendActivity(FriendActivity activity, List<int> receiverUserIDs);
        public abstract void DeleteFromFriendActivityInbox(int userID, int activityID);
        public abstract int BatchDeleteFriendActivities(int userID, int beforeDays);
        public abstract int DeleteFriendActivitiesByUser(int userID, int leadingActorUserID);
        public abstract int DeleteFriendActivitiesByActivityItemID(int userID, int activityItemID);
        public abstract FriendActivity GetFriendActivity(int activityID);
        public abstract BlockPagingData<FriendActivity> GetFriendActivityIDs(int maxRecords, int pageSize, int pageIndex, int userID, int? applicationID);

        #endregion

        /// <summary>
        /// Deletes the activities that one item of an application produced.
        /// </summary>
        internal abstract void DeleteUserAndFriendActivities(int applicationID, int relativeItemID);

        #region Helper methods

        /// <summary>
        /// Reads ItemID, ItemKey and ApplicationID.
        /// </summary>
        protected static ActivityItem PopulateActivityItemFromIDataReader(IDataReader dr)
        {
            ActivityItem item = new ActivityItem();
            item.ItemID = Convert.ToInt32(dr["ItemID"]);
            item.ItemKey = Convert.ToString(dr["ItemKey"]);
            item.ApplicationID = Convert.ToInt32(dr["ApplicationID"]);
            return item;
        }

        /// <summary>
        /// Reads ItemID, ItemKey, IsAllowReceiving and IsAllowSending; the global and the per-user
        /// settings procedures return the same columns.
        /// </summary>
        protected static ActivityItemSettings PopulateActivityItemSettingsFromIDataReader(IDataReader dr)
        {
            ActivityItemSettings settings = new ActivityItemSettings();
            settings.ItemID = Convert.ToInt32(dr["ItemID"]);
            settings.ItemKey = Convert.ToString(dr["ItemKey"]);
            settings.IsAllowReceiving = Convert.ToBoolean(dr["IsAllowReceiving"]);
            settings.IsAllowSending = Convert.ToBoolean(dr["IsAllowSending"]);
            return settings;
        }

        /// <summary>
        /// Reads the columns spb_UserActivity_CreateDelete writes, plus ActivityID, DateCreated and
        /// the serialized extra properties.
        /// </summary>
        protected static UserActivity PopulateUserActivityFromIDataReader(IDataReader dr)
        {
            UserActivity activity = new UserActivity();
            activity.ActivityID = Convert.ToInt32(dr["ActivityID"]);
            activity.ApplicationID = Convert.ToInt32(dr["ApplicationID"]);
            activity.ActivityItemID = Convert.ToInt32(dr["ActivityItemID"]);
            activity.LeadingActorUserID = Convert.ToInt32(dr["LeadingActorUserID"]);
            activity.LeadingActor = Convert.ToString(dr["LeadingActor"]);
            activity.RelativeItemID = Convert.ToInt32(dr["RelativeItemID"]);
            activity.RelativeItemName = Convert.ToString(dr["RelativeItemName"]);
            activity.Subject = Convert.ToString(dr["Subject"]);
            activity.Body = Convert.ToString(dr["Body"]);
            activity.IsPublic = Convert.ToBoolean(dr["IsPublic"]);
            activity.DateCreated = Convert.ToDateTime(dr["DateCreated"]);
            activity.SetSerializerData(CommonDataProvider.PopulateSerializerDataFromIDataReader(dr));
            return activity;
        }

        /// <summary>
        /// Reads the columns spb_FriendActivity_Create writes, plus ActivityID, DateCreated and the
        /// serialized extra properties.
        /// </summary>
        protected static FriendActivity PopulateFriendActivityFromIDataReader(IDataReader dr)
        {
            FriendActivity activity = new FriendActivity();
            activity.ActivityID = Convert.ToInt32(dr["ActivityID"]);
            activity.ApplicationID = Convert.ToInt32(dr["ApplicationID"]);
            activity.ActivityItemID = Convert.ToInt32(dr["ActivityItemID"]);
            activity.LeadingActorUserID = Convert.ToInt32(dr["LeadingActorUserID"]);
            activity.LeadingActor = Convert.ToString(dr["LeadingActor"]);
            activity.RelativeItemID = Convert.ToInt32(dr["RelativeItemID"]);
            activity.RelativeItemName = Convert.ToString(dr["RelativeItemName"]);
            activity.Subject = Convert.ToString(dr["Subject"]);
            activity.Body = Convert.ToString(dr["Body"]);
            activity.DateCreated = Convert.ToDateTime(dr["DateCreated"]);
            activity.SetSerializerData(CommonDataProvider.PopulateSerializerDataFromIDataReader(dr));
            return activity;
        }

        #endregion

        #region Ignore lists

        /// <summary>
        /// The members whose activities a member does not want to receive, as stored text (see
        /// ConvertIDNamesToString).
        /// </summary>
        protected static string ConvertIgnoredFirendsToString(Dictionary<int, string> ignoredFriendUsers)
        {
            return ConvertIDNamesToString(ignoredFriendUsers);
        }

        /// <summary>
        /// The clubs whose activities a member does not want to receive, as stored text.
        /// </summary>
        protected static string ConvertIgnoredClubsToString(Dictionary<int, string> ignoredClubs)
        {
            return ConvertIDNamesToString(ignoredClubs);
        }

        protected static Dictionary<int, string> ConvertIgnoreFriendsToDictionary(string ignoredFriendUsers)
        {
            return ConvertStringToIDNames(ignoredFriendUsers);
        }

        protected static Dictionary<int, string> ConvertIgnoreClubsToDictionary(string ignoredClubs)
        {
            return ConvertStringToIDNames(ignoredClubs);
        }

        /// <summary>
        /// Writes each entry as "ID:length:name", one after another, so a name may hold any
        /// character: {3: "Ann", 12: "Bo"} gives "3:3:Ann12:2:Bo".
        /// </summary>
        private static string ConvertIDNamesToString(Dictionary<int, string> idNames)
        {
            StringBuilder text = new StringBuilder();
            if (idNames != null)
            {
                foreach (KeyValuePair<int, string> idName in idNames)
                {
                    string name = idName.Value ?? string.Empty;
                    text.AppendFormat("{0}:{1}:{2}", idName.Key, name.Length, name);
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// Reads the text ConvertIDNamesToString writes. Reading stops at the first entry that is
        /// not complete, e.g. one cut off by the column's length.
        /// </summary>
        private static Dictionary<int, string> ConvertStringToIDNames(string text)
        {
            Dictionary<int, string> idNames = new Dictionary<int, string>();
            if (string.IsNullOrEmpty(text))
                return idNames;

            int position = 0;
            while (position < text.Length)
            {
                int idEnd = text.IndexOf(':', position);
                if (idEnd < 0)
                    break;
                int lengthEnd = text.IndexOf(':', idEnd + 1);
                if (lengthEnd < 0)
                    break;

                int id, length;
                if (!int.TryParse(text.Substring(position, idEnd - position), out id)
                    || !int.TryParse(text.Substring(idEnd + 1, lengthEnd - idEnd - 1), out length)
                    || length < 0 || lengthEnd + 1 + length > text.Length)
                    break;

                idNames[id] = text.Substring(lengthEnd + 1, length);
                position = lengthEnd + 1 + length;
            }
            return idNames;
        }

        #endregion
    }
}
