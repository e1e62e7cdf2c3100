using System;

using SpaceBuilder.Common;

namespace SpaceBuilder.Photo
{
    /// <summary>
    /// A comment on a photo: UserID wrote it on ThreadID, a photo of OwnerUserID; ParentID is the
    /// comment it answers (0 for none).
    /// </summary>
    [Serializable]
    public class PhotoComment : ExtendedAttributes
    {
        public int PostID { get; set; }
        public int ParentID { get; set; }
        public int ThreadID { get; set; }
        public int OwnerUserID { get; set; }
        public int UserID { get; set; }
        public string Author { get; set; }
        public string Body { get; set; }
        public string UserHostAddress { get; set; }

        /// <summary>
        /// Whether the photo's owner let the comment show.
        /// </summary>
        public bool IsApproved { get; set; }
        public AuditingStatuses AuditingStatus { get; set; }
        public DateTime PostDate { get; set; }
    }
}
