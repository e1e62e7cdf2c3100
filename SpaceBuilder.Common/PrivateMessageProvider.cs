using System;
using System.Collections.Generic;
using System.Data;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Base for the private message store: threads, replies, and each user's inbox and outbox.
    /// One instance is built from the "PrivateMessageProvider" entry in SPBConfig providers.
    /// </summary>
    public abstract class PrivateMessageProvider
    {
        public static readonly string PrivateMessageProviderName = "PrivateMessageProvider";
        private static PrivateMessageProvider _defaultInstance = null;

        static PrivateMessageProvider()
        {
            CreateDefaultPrivateMessageProvider();
        }

        /// <summary>
        /// Null if the configured type is not a PrivateMessageProvider, because of the "as" cast.
        /// </summary>
        public static PrivateMessageProvider Instance()
        {
            return _defaultInstance;
        }

        private static void CreateDefaultPrivateMessageProvider()
        {
            SPBConfig config = SPBConfig.Instance();
            Provider messageProvider = config.Providers[PrivateMessageProviderName];
            _defaultInstance = DataProviders.CreateInstance(messageProvider) as PrivateMessageProvider;
        }

        /// <summary>
        /// Stores a new thread and puts it in the sender's outbox and the receiver's inbox.
        /// </summary>
        public abstract void CreatePrivateMessage(PrivateMessage pm);

        /// <summary>
        /// Stores a reply to a thread.
        /// </summary>
        public abstract void ReplayPrivateMessage(PrivateMessagePost pmPost);

        /// <summary>
        /// The thread with its replies; null for an unknown thread.
        /// </summary>
        public abstract PrivateMessage GetPrivateMessage(int threadID);

        /// <summary>
        /// Deletes the messages older than beforeDays and returns how many were deleted.
        /// </summary>
        public abstract int BatchDeletePrivateMessages(int beforeDays);

        /// <summary>
        /// A null messageType or readFlag does not filter.
        /// </summary>
        public abstract BlockPagingData<PrivateMessageInboxItem> GetPrivateMessagesFromInbox(int maxRecords, int pageSize, int pageIndex,
            int userID, PrivateMessageType? messageType, ReadFlag? readFlag);
        public abstract BlockPagingData<PrivateMessageOutboxItem> GetPrivateMessagesFromOutbox(int maxRecords, int pageSize, int pageIndex,
            int userID, PrivateMessageType? messageType);

        /// <summary>
        /// The number of unread threads in the user's inbox.
        /// </summary>
        public abstract int GetNoReadCountOfPrivateMessage(int userID);

        public abstract void SetReadFlag(int userID, List<int> threadIDs, bool isRead);
        public abstract void SetReadFlag(int userID, int threadID, bool isRead);

        public abstract void DeletePrivateMessageFromMessageBox(int userID, int threadID, PrivateMessageBoxType boxType);

        #region helper method

        protected static PrivateMessage PopulatePrivateMessageFromIDataReader(IDataReader dr)
        {
            PrivateMessage pm = new PrivateMessage();
            pm.ThreadID = Convert.ToInt32(dr["ThreadID"]);
            pm.PostID = Convert.ToInt32(dr["PostID"]);
            pm.SenderUserID = Convert.ToInt32(dr["SenderUserID"]);
            pm.Sender = Convert.ToString(dr["Sender"]);
            pm.ReceiverUserID = Convert.ToInt32(dr["ReceiverUserID"]);
            pm.Receiver = Convert.ToString(dr["Receiver"]);
            pm.RelativeItemID = Convert.ToInt32(dr["RelativeItemID"]);
            pm.RelativeItemName = Convert.ToString(dr["RelativeItemName"]);
            pm.MessageType = (PrivateMessageType)Convert.ToInt32(dr["MessageType"]);
            pm.IsLocked = Convert.ToBoolean(dr["IsLocked"]);
            pm.ReplyCount = Convert.ToInt32(dr["ReplyCount"]);
            pm.PostDate = Convert.ToDateTime(dr["PostDate"]);
            if (dr["LastRepliedDate"] != DBNull.Value)
                pm.LastRepliedDate = Convert.ToDateTime(dr["LastRepliedDate"]);
            pm.Subject = Convert.ToString(dr["Subject"]);
            pm.Body = Convert.ToString(dr["Body"]);
            pm.UserHostAddress = Convert.ToString(dr["UserHostAddress"]);
            pm.SetSerializerData(CommonDataProvider.PopulateSerializerDataFromIDataReader(dr));
            return pm;
        }

        protected static PrivateMessagePost PopulatePrivateMessagePostFromIDataReader(IDataReader dr)
        {
            PrivateMessagePost post = new PrivateMessagePost();
            post.PostID = Convert.ToInt32(dr["PostID"]);
            post.ThreadID = Convert.ToInt32(dr["ThreadID"]);
            post.UserID = Convert.ToInt32(dr["UserID"]);
            post.Subject = Convert.ToString(dr["Subject"]);
            post.Body = Convert.ToString(dr["Body"]);
            post.PostDate = Convert.ToDateTime(dr["PostDate"]);
            return post;
        }

        /// <summary>
        /// A row of a box joined with the thread's most recent post in it.
        /// </summary>
        protected static PrivateMessageInboxItem PopulateInboxItemFromIDataReader(IDataReader dr)
        {
            PrivateMessageInboxItem item = new PrivateMessageInboxItem();
            item.ThreadID = Convert.ToInt32(dr["ThreadID"]);
            item.UserID = Convert.ToInt32(dr["UserID"]);
            item.IsRead = Convert.ToBoolean(dr["IsRead"]);
            item.MostRecentPostID = Convert.ToInt32(dr["MostRecentPostID"]);
            item.MostRecentPostSubject = Convert.ToString(dr["MostRecentPostSubject"]);
            item.MostRecentPostBody = Convert.ToString(dr["MostRecentPostBody"]);
            item.MostRecentPostDate = Convert.ToDateTime(dr["MostRecentPostDate"]);
            return item;
        }

        protected static PrivateMessageOutboxItem PopulateOutboxItemFromIDataReader(IDataReader dr)
        {
            PrivateMessageOutboxItem item = new PrivateMessageOutboxItem();
            item.ThreadID = Convert.ToInt32(dr["ThreadID"]);
            item.MostRecentPostID = Convert.ToInt32(dr["MostRecentPostID"]);
            item.MostRecentPostSubject = Convert.ToString(dr["MostRecentPostSubject"]);
            item.MostRecentPostBody = Convert.ToString(dr["MostRecentPostBody"]);
            item.MostRecentPostDate = Convert.ToDateTime(dr["MostRecentPostDate"]);
            return item;
        }

        #endregion
    }
}
