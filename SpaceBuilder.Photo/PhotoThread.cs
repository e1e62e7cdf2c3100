using System;
using System.Collections.Generic;

using SpaceBuilder.Common;

namespace SpaceBuilder.Photo
{
    /// <summary>
    /// A photo: the picture (Attachment) with its subject, body, categories, privacy, auditing
    /// status and counts. The body is read apart from the rest, on the first GetBody.
    /// </summary>
    [Serializable]
    public class PhotoThread : ExtendedAttributes
    {
        public int ThreadID { get; set; }
        public int OwnerUserID { get; set; }
        public int UserCategoryID { get; set; }
        public int SiteCategoryID { get; set; }
        public string Author { get; set; }
        public string Subject { get; set; }
        public DateTime PostDate { get; set; }
        public DateTime LastRepliedDate { get; set; }
        public string UserHostAddress { get; set; }
        public PrivacyStatuses PrivacyStatus { get; set; } = PrivacyStatuses.Public;
        public AuditingStatuses AuditingStatus { get; set; } = AuditingStatuses.Unaudited;
        public bool IsLocked { get; set; }
        public bool IsEssential { get; set; }

        /// <summary>
        /// Above 0 keeps the photo on top of its lists (larger first), since StickyDate.
        /// </summary>
        public int SpecialOrder { get; set; }
        public DateTime StickyDate { get; set; }

        public int HitTimes { get; set; }
        public int CommentCount { get; set; }
        public int RssViewTimes { get; set; }
        public int RatingSum { get; set; }
        public int TotalRatings { get; set; }

        /// <summary>
        /// The owner's photos before and after this one; 0 at either end.
        /// </summary>
        public int PrevThreadID { get; set; }
        public int NextThreadID { get; set; }

        /// <summary>
        /// The body as it is sent to and read from the store.
        /// </summary>
        public string BodyForDataTransmission { get; set; }

        /// <summary>
        /// The picture's file in the photo storage (PhotoAttachmentManager).
        /// </summary>
        public Attachment Attachment { get; set; }

        public string ContentType
        {
            get { return Attachment == null ? string.Empty : Attachment.ContentType; }
        }

        public string FileName
        {
            get { return Attachment == null ? string.Empty : Attachment.FileName; }
        }

        /// <summary>
        /// The picture's size in bytes.
        /// </summary>
        public int ImageSize
        {
            get { return Attachment == null ? 0 : Attachment.ContentSize; }
        }

        public int Height
        {
            get { return Attachment == null ? 0 : Attachment.Height; }
        }

        public int Width
        {
            get { return Attachment == null ? 0 : Attachment.Width; }
        }

        /// <summary>
        /// The owner's photo category the photo is in, or null.
        /// </summary>
        public UserCategory UserCategory
        {
            get { return UserCategoryManager.Instance(UserCategoryItemKeys.Instance().Photo()).GetUserCategory(UserCategoryID, false); }
        }

        /// <summary>
        /// The names of the owner's tags on the photo.
        /// </summary>
        public IEnumerable<string> UserTags
        {
            get { return UserTagManager.Instance(UserTagItemKeys.Instance().Photo()).GetUserTagsOfItem(ThreadID, false); }
        }

        /// <summary>
        /// The body, read from the store on first use.
        /// </summary>
        public string GetBody()
        {
            if (BodyForDataTransmission == null)
                BodyForDataTransmission = PhotoDataProvider.Instance().GetThreadBody(ThreadID) ?? string.Empty;
            return BodyForDataTransmission;
        }
    }
}
