using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A guestbook; its GuestbookID is the ID of what it belongs to (e.g. the member's UserID).
    /// A new guestbook is active and has no posts yet.
    /// </summary>
    [Serializable]
    public class Guestbook : ExtendedAttributes
    {
        public int GuestbookID { get; set; }
        public bool IsActive { get; set; } = true;
        public DateTime MostRecentPostDate { get; set; } = DateTime.Now;
        public bool EnableAnonymousPosting { get; set; }
        public int PostCount { get; set; }
    }
}
