using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A thread in a user's outbox, shown with its most recent post.
    /// </summary>
    [Serializable]
    public class PrivateMessageOutboxItem
    {
        public PrivateMessageOutboxItem()
        { }

        /// <summary>
        /// A new thread in the sender's outbox.
        /// </summary>
        public PrivateMessageOutboxItem(PrivateMessage pm)
        {
            ThreadID = pm.ThreadID;
            MostRecentPostID = pm.PostID;
            MostRecentPostSubject = pm.Subject;
            MostRecentPostBody = pm.Body;
            MostRecentPostDate = pm.PostDate;
        }

        public int ThreadID { get; set; }
        public int MostRecentPostID { get; set; }
        public string MostRecentPostSubject { get; set; }
        public string MostRecentPostBody { get; set; }
        public DateTime MostRecentPostDate { get; set; }
    }
}
