using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A site announcement; a read also carries the next and the previous announcement's ID and
    /// subject.
    /// </summary>
    [Serializable]
    public class Announcement : ExtendedAttributes
    {
        public int ThreadID { get; set; }

        /// <summary>
        /// The present area (see PresentAreaIDs) that shows the announcement.
        /// </summary>
        public int PresentAreaID { get; set; }
        public string Subject { get; set; }
        public string SubjectStyle { get; set; }
        public string Body { get; set; }

        public bool IsHyperLink { get; set; }
        public string HyperLinkUrl { get; set; }
        public AnnouncementStatuses AnnouncementStatus { get; set; }
        public DateTime ReleaseDate { get; set; }
        public DateTime DateExpired { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime LastModified { get; set; }
        public int UserID { get; set; }
        public string IPAddress { get; set; }
        public int HitTimes { get; set; }
        public bool IsSticky { get; set; }
        public int DisplayOrder { get; set; }
        public int NextThreadID { get; set; }
        public string NextThreadSubject { get; set; }
        public int PrevThreadID { get; set; }
        public string PrevThreadSubject { get; set; }
    }
}
