using System;
using System.Collections.Generic;
using System.Data;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Base for the notice store: notice items, notice settings per notice way, and the in-site
    /// notice records. One instance is built from the "NoticeDataProvider" entry in SPBConfig
    /// providers.
    /// </summary>
    public abstract class NoticeDataProvider
    {
        public static readonly string NoticeDataProviderName = "NoticeDataProvider";
        private static NoticeDataProvider _defaultInstance = null;

        static NoticeDataProvider()
        {
            CreateDefaultNoticeDataProvider();
        }

        /// <summary>
        /// Null if the configured type is not a NoticeDataProvider, because of the "as" cast.
        /// </summary>
        public static NoticeDataProvider Instance()
        {
            return _defaultInstance;
        }

        private static void CreateDefaultNoticeDataProvider()
        {
            SPBConfig config = SPBConfig.Instance();
            Provider noticeProvider = config.Providers[NoticeDataProviderName];
            _defaultInstance = DataProviders.CreateInstance(noticeProvider) as NoticeDataProvider;
        }

        #region Notice items and settings

        /// <summary>
        /// The notice items for one user type, keyed by ItemKey.
        /// </summary>
        public abstract Dictionary<string, NoticeItem> GetNoticeItems(UserTypes userType);

        /// <summary>
        /// The global settings of one notice way for one user type, keyed by ItemID.
        /// </summary>
        public abstract Dictionary<int, NoticeItem> GetGlobalNoticeItemSettingss(bool readFromWriteDB, string noticeWayCode, UserTypes userType);
        public abstract void UpdateGlobalNoticeItemSettingss(string noticeWayCode, Dictionary<int, NoticeItem> noticeItems);

        /// <summary>
        /// A user's own settings of one notice way, keyed by ItemID; empty when the user has none.
        /// </summary>
        public abstract Dictionary<int, NoticeItem> GetUserNoticeItemSettingss(string noticeWayCode, int userID);
        public abstract void UpdateUserNoticeItemSettingss(string noticeWayCode, int userID, Dictionary<int, NoticeItem> noticeItems);

        /// <summary>
        /// The item's name per language code.
        /// </summary>
        public abstract Dictionary<string, string> GetItemNameRes(int itemID);

        #endregion

        #region In-site notice records

        public abstract void CreateInstationNoticeRecord(InstationNoticeRecord record);
        public abstract void BatchSetIsRead(int userID, IList<InstationNoticeRecord> noticeRecords);
        public abstract int GetNoReadCount(int userID);
        public abstract BlockPagingData<InstationNoticeRecord> GetInstationNoticeRecords(int maxRecords, int pageSize, int pageIndex, int userID);

        /// <summary>
        /// Run by DeleteDelayedNoticeRecordsTask.
        /// </summary>
        public abstract void DeleteDelayedNoticeRecords();

        #endregion

        #region helper method

        protected static NoticeItem PopulateNoticeItemFromIDataReader(IDataReader dr)
        {
            NoticeItem item = new NoticeItem();
            item.ItemID = Convert.ToInt32(dr["ItemID"]);
            item.ItemKey = Convert.ToString(dr["ItemKey"]);
            return item;
        }

        protected static InstationNoticeRecord PopulateInstationNoticeRecordFromIDataReader(IDataReader dr)
        {
            InstationNoticeRecord record = new InstationNoticeRecord();
            record.RecordID = Convert.ToInt32(dr["RecordID"]);
            record.UserID = Convert.ToInt32(dr["UserID"]);
            record.Receiver = Convert.ToString(dr["Receiver"]);
            record.ApplicationID = Convert.ToInt32(dr["ApplicationID"]);
            record.NoticeItemID = Convert.ToInt32(dr["NoticeItemID"]);
            record.NoticeItemKey = Convert.ToString(dr["NoticeItemKey"]);
            record.LeadingActorUserID = Convert.ToInt32(dr["LeadingActorUserID"]);
            record.LeadingActor = Convert.ToString(dr["LeadingActor"]);
            record.LeadingActorUrl = Convert.ToString(dr["LeadingActorUrl"]);
            record.RelativeItemID = Convert.ToInt32(dr["RelativeItemID"]);
            record.RelativeItemName = Convert.ToString(dr["RelativeItemName"]);
            record.RelativeItemUrl = Convert.ToString(dr["RelativeItemUrl"]);
            record.Subject = Convert.ToString(dr["Subject"]);
            record.IsReaded = Convert.ToBoolean(dr["IsReaded"]);
            return record;
        }

        #endregion
    }
}
