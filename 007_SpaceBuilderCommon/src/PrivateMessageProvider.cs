using System.Collections.Generic;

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
    }
}
