using System;
using System.Collections.Generic;
using System.Data;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Base for the privacy store: privacy items, global and per-user settings, special users and
    /// stopped users. One instance is built from the "PrivacyDataProvider" entry in SPBConfig
    /// providers.
    /// </summary>
    public abstract class PrivacyDataProvider
    {
        public static readonly string PrivacyDataProviderName = "PrivacyDataProvider";
        private static PrivacyDataProvider _defaultInstance = null;

        static PrivacyDataProvider()
        {
            CreateDefaultPrivacyDataProvider();
        }

        /// <summary>
        /// Null if the configured type is not a PrivacyDataProvider, because of the "as" cast.
        /// </summary>
        public static PrivacyDataProvider Instance()
        {
            return _defaultInstance;
        }

        private static void CreateDefaultPrivacyDataProvider()
        {
            SPBConfig config = SPBConfig.Instance();
            Provider privacyProvider = config.Providers[PrivacyDataProviderName];
            _defaultInstance = DataProviders.CreateInstance(privacyProvider) as PrivacyDataProvider;
        }

        #region Privacy items

        public abstract List<PrivacyItem> GetPrivacyItems(bool readFromWriteDB);

        /// <summary>
        /// The item's name per language code.
        /// </summary>
        public abstract Dictionary<string, string> GetItemNameRes(int itemID);

        /// <summary>
        /// The item's description per language code.
        /// </summary>
        public abstract Dictionary<string, string> GetDescriptionRes(int itemID);

        #endregion

        #region Settings, keyed by ItemKey

        public abstract Dictionary<string, PrivacyItemSettings> GetGlobalPrivacyItemSettingss();
        public abstract void UpdateGlobalPrivacyItemSettingss(List<PrivacyItemSettings> privacyItemSettingss);

        /// <summary>
        /// The user's own settings only; empty when the user has none.
        /// </summary>
        public abstract Dictionary<string, PrivacyItemSettings> GetUserPrivacyItemSettingss(int userID);
        public abstract void UpdateUserPrivacyItemSettingss(int userID, List<PrivacyItemSettings> privacyItemSettingss);

        #endregion

        #region Special users

        /// <summary>
        /// The settings userID keeps for toUserID only; empty when there are none.
        /// </summary>
        public abstract Dictionary<string, SpecialPrivacyItemSettings> GetUserSpecialPrivacyItemSettingss(int userID, int toUserID);

        /// <summary>
        /// Stores the settings and makes toUserID a special user of userID.
        /// </summary>
        public abstract void UpdateUserSpecialPrivacyItemSettingss(int userID, int toUserID, string toUserDisplayName,
            List<SpecialPrivacyItemSettings> specialPrivacyItemSettingss);

        /// <summary>
        /// The special users of userID, keyed by ToUserID.
        /// </summary>
        public abstract Dictionary<int, SpecialPrivacyUser> GetSpecialPrivacyUsers(int userID);
        public abstract void DeleteSpecialPrivacyUser(int userID, int toUserID);

        #endregion

        #region Stopped users

        public abstract void CreateStopedUser(StopedUser stopedUser);
        public abstract void DeleteStopedUser(int userID, int toUserID);

        /// <summary>
        /// The users userID has stopped, keyed by ToUserID.
        /// </summary>
        public abstract Dictionary<int, StopedUser> GetStopedUsers(int userID);

        #endregion

        #region helper method

        protected static PrivacyItem PopulatePrivacyItemFromIDataReader(IDataReader dr)
        {
            PrivacyItem item = new PrivacyItem();
            item.ItemID = Convert.ToInt32(dr["ItemID"]);
            item.ItemKey = Convert.ToString(dr["ItemKey"]);
            return item;
        }

        protected static PrivacyItemSettings PopulatePrivacyItemSettingsFromIDataReader(IDataReader dr)
        {
            PrivacyItemSettings settings = new PrivacyItemSettings();
            settings.ItemKey = Convert.ToString(dr["ItemKey"]);
            settings.PrivacyDegree = (PrivacyDegree)Convert.ToInt32(dr["PrivacyDegree"]);
            return settings;
        }

        #endregion
    }
}
