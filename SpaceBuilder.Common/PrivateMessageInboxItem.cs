using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A thread in a user's inbox, shown with its most recent post.
    /// </summary>
    [Serializable]
    public class PrivateMessageInboxItem
    {
        public PrivateMessageInboxItem()
        { }

        /// <summary>
        /// A new thread in the receiver's inbox, unread.
        /// </summary>
        public PrivateMessageInboxItem(PrivateMessage pm)
        {
            ThreadID = pm.ThreadID;
            UserID = pm.ReceiverUserID;
            IsRead = false;
            MostRecentPostID = pm.PostID;
            MostRecentPostSubject = pm.Subject;
            MostRecentPostBody = pm.Body;
            MostRecentPostDate = pm.PostDate;
        }

        /// <summary>
        /// The thread in the inbox of the party who did not write the reply, unread, with the
        /// reply as its most recent post.
        /// </summary>
        public PrivateMessageInboxItem(PrivateMessagePost pmPost, PrivateMessage pm)
        {
            ThreadID = pm.ThreadID;
            UserID = pmPost.UserID == pm.SenderUserID ? pm.ReceiverUserID : pm.SenderUserID;
            IsRead = false;
            MostRecentPostID = pmPost.PostID;
            MostRecentPostSubject = pmPost.Subject;
            MostRecentPostBody = pmPost.Body;
            MostRecentPostDate = pmPost.PostDate;
        }

        public int ThreadID { get; set; }

        /// <summary>
        /// The owner of the inbox.
        /// </summary>
        public int UserID { get; set; }
        public bool IsRead { get; set; }
        public int MostRecentPostID { get; set; }
        public string MostRecentPostSubject { get; set; }
        public string MostRecentPostBody { get; set; }
        public DateTime MostRecentPostDate { get; set; }
    }
}
