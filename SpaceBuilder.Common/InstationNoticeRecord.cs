using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A notice kept in the site for its receiver, with its read flag.
    /// </summary>
    [Serializable]
    public class InstationNoticeRecord : NoticeRecord
    {
        public InstationNoticeRecord()
        { }

        /// <summary>
        /// Copies the notice's fields; the copy starts unread.
        /// </summary>
        public InstationNoticeRecord(NoticeRecord noticeRecord)
        {
            UserID = noticeRecord.UserID;
            Receiver = noticeRecord.Receiver;
            ApplicationID = noticeRecord.ApplicationID;
            NoticeItemID = noticeRecord.NoticeItemID;
            NoticeItemKey = noticeRecord.NoticeItemKey;
            LeadingActorUserID = noticeRecord.LeadingActorUserID;
            LeadingActor = noticeRecord.LeadingActor;
            LeadingActorUrl = noticeRecord.LeadingActorUrl;
            RelativeItemID = noticeRecord.RelativeItemID;
            RelativeItemName = noticeRecord.RelativeItemName;
            RelativeItemUrl = noticeRecord.RelativeItemUrl;
            Subject = noticeRecord.Subject;
        }

        /// <summary>
        /// Set when the record is stored.
        /// </summary>
        public int RecordID { get; set; }

        public bool IsReaded { get; set; }
    }
}
