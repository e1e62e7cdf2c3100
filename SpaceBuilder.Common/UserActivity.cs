using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// An activity in a member's own feed. Subject and Body hold ready-made HTML.
    /// </summary>
    [Serializable]
    public class UserActivity : ExtendedAttributes
    {
        public int ActivityID { get; set; }
        public int ApplicationID { get; set; }
        public int ActivityItemID { get; set; }

        /// <summary>
        /// The member who did what the activity tells.
        /// </summary>
        public int LeadingActorUserID { get; set; }
        public string LeadingActor { get; set; } = string.Empty;

        /// <summary>
        /// The item the activity is about, e.g. a photo's ThreadID and subject.
        /// </summary>
        public int RelativeItemID { get; set; }
        public string RelativeItemName { get; set; } = string.Empty;

        public string Subject { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;

        /// <summary>
        /// False hides the activity from everyone but its owner.
        /// </summary>
        public bool IsPublic { get; set; }
        public DateTime DateCreated { get; set; } = DateTime.Now;
    }
}
