/*
 * Plain data holder for a post: subject, raw body, excerpt, owner, author, source URL, attachments
 * and the ID of the featured image attachment.
 */
using System.Collections.Generic;

namespace SpaceBuilder.Common
{
    public class Post
    {
        /// <summary>
        /// The string fields start empty, so their getters return an empty string rather than null
        /// until they are set.
        /// </summary>
        private string subject = string.Empty;
        private string body = string.Empty;
        private string excerpt = string.Empty;
        private int ownerUserID;
        private string author = string.Empty;
        private string fromUrl = string.Empty;
        /// <summary>
        /// Stays null until assigned, so readers need a null check before iterating.
        /// </summary>
        private List<Attachment> attachments = null;
        /// <summary>
        /// Zero until a featured image attachment is set.
        /// </summary>
        private int featuredImageAttachmentID = 0;
        #region 封裝

        public string Subject
        {
            get { return subject; }
            set { subject = value; }
        }
        /// <summary>
        /// 使用者直接輸入未過濾的文章內容
        /// </summary>
        public string BodyForDataTransmission
        {
            get { return body; }
            set { body = value; }
        }

        public string Excerpt
        {
            get { return excerpt; }
            set { excerpt = value; }
        }

        public int OwnerUserID
        {
            get { return ownerUserID; }
            set { ownerUserID = value; }
        }
        public string Author
        {
            get { return author; }
            set { author = value; }
        }

        public string FromUrl
        {
            get { return fromUrl; }
            set { fromUrl = value; }
        }

        public List<Attachment> Attachments
        {
            get { return attachments; }
            set { attachments = value; }
        }

        public int FeaturedImageAttachmentID
        {
            get { return featuredImageAttachmentID; }
            set { featuredImageAttachmentID = value; }
        }

        #endregion
    }
}
