using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// An activity delivered to the inboxes of the leading actor's friends. Subject and Body hold
    /// ready-made HTML.
    /// </summary>
    [Serializable]
    public class FriendActivity : ExtendedAttributes
    {
        public int ActivityID { get; set; }
        public int ApplicationID { get; set; }
        public int ActivityItemID { get; set; }
        public int LeadingActorUserID { get; set; }
        public string LeadingActor { get; set; } = string.Empty;
        public int RelativeItemID { get; set; }
        public string RelativeItemName { get; set; } = string.Empty;
        public string Subject { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;
        public DateTime DateCreated { get; set; } = DateTime.Now;
    }
}
