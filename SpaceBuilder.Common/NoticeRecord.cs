using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// One notice to one receiver, as the modules build it and hand it to a notice processor.
    /// </summary>
    [Serializable]
    public class NoticeRecord
    {
        /// <summary>
        /// The receiver.
        /// </summary>
        public int UserID { get; set; }
        public string Receiver { get; set; }
        public int ApplicationID { get; set; }
        public int NoticeItemID { get; set; }
        public string NoticeItemKey { get; set; }
        public int LeadingActorUserID { get; set; }
        public string LeadingActor { get; set; }
        public string LeadingActorUrl { get; set; }
        public int RelativeItemID { get; set; }
        public string RelativeItemName { get; set; }
        public string RelativeItemUrl { get; set; }
        public string Subject { get; set; }
    }
}
