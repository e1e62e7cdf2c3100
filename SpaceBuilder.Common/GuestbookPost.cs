/*
 * Holds one guestbook message as a serializable data object, with plain fields for identity,
 * author, text, moderation state and origin. New posts start with ParentID and ParentUserID at 0,
 * IsPrivate false, IsApproved true and AuditingStatus Unaudited. The Parent properties are not
 * backed by fields. They are read and written as extended attributes through the
 * ExtendedAttributes base class, so they are stored with that attribute data.
 */
using System;

namespace SpaceBuilder.Common
{
    [Serializable]
    public class GuestbookPost : ExtendedAttributes
    {
        #region ----Private Memebers-------------------------------
        private int postID;
        private int parentID = 0;
        private int parentUserID = 0;
        private bool isPrivate = false;
        private int guestBookID;
        private int userID;
        private string author = string.Empty;
        private string subject = string.Empty;
        /// <summary>
        /// Unlike author and subject, body has no initializer and is null until set;
        /// userHostAddress is the same.
        /// </summary>
        private string body;
        private bool isApproved = true;
        private AuditingStatuses auditingStatus = AuditingStatuses.Unaudited;
        private string userHostAddress;
        private DateTime postDate;
        #endregion

        #region ----Public Properties------------------------------
        public int PostID
        {
            get { return postID; }
            set { postID = value; }
        }
        public int ParentID
        {
            get { return parentID; }
            set { parentID = value; }
        }
        public int ParentUserID
        {
            get { return parentUserID; }
            set { parentUserID = value; }
        }
        public bool IsPrivate
        {
            get { return isPrivate; }
            set { isPrivate = value; }
        }
        /// <summary>
        /// 留言板编号
        /// </summary>
        public int GuestbookID
        {
            get { return guestBookID; }
            set { guestBookID = value; }
        }
        /// <summary>
        /// 作者编号
        /// </summary>
        public int UserID
        {
            get { return userID; }
            set { userID = value; }
        }
        /// <summary>
        /// 作者
        /// </summary>
        public string Author
        {
            get { return author; }
            set { author = value; }
        }
        /// <summary>
        /// 留言标题
        /// </summary>
        public string Subject
        {
            get { return subject; }
            set { subject = value; }
        }
        /// <summary>
        /// 留言内容
        /// </summary>
        public string Body
        {
            get { return body; }
            set { body = value; }
        }
        /// <summary>
        /// 是否获准
        /// </summary>
        public bool IsApproved
        {
            get { return isApproved; }
            set { isApproved = value; }
        }
        /// <summary>
        /// 主题状态
        /// </summary>
        public AuditingStatuses AuditingStatus
        {
            get { return auditingStatus; }
            set { auditingStatus = value; }
        }
        /// <summary>
        /// 来源IP
        /// </summary>
        public string UserHostAddress
        {
            get { return userHostAddress; }
            set { userHostAddress = value; }
        }
        /// <summary>
        /// 发表日期
        /// </summary>
        public DateTime PostDate
        {
            get { return postDate; }
            set { postDate = value; }
        }

        #region ----Parent--Fields--
        /// <summary>
        /// Returns an empty string when no ParentAuthor attribute has been stored; ParentBody below
        /// behaves the same.
        /// </summary>
        public string ParentAuthor
        {
            get { return GetString("ParentAuthor", string.Empty); }
            set { SetExtendedAttribute("ParentAuthor", value); }
        }
        public string ParentBody
        {
            get { return GetString("ParentBody", string.Empty); }
            set { SetExtendedAttribute("ParentBody", value); }
        }
        /// <summary>
        /// The date is kept as text rather than as a DateTime, so the getter has to parse it back.
        /// </summary>
        public DateTime ParentPostDate
        {
            // When the attribute is missing, the fallback is DateTime.MinValue's own text, which
            // parses back to MinValue. When parsing fails, TryParse also sets date to MinValue, so
            // the getter never throws.
            get { DateTime date = DateTime.MinValue; DateTime.TryParse(GetString("ParentPostDate", date.ToString()), out date); return date; }
            // ToString uses the current culture and drops fractions of a second. A value written
            // under one culture may not parse under another, and then reads back as MinValue.
            set { SetExtendedAttribute("ParentPostDate", value.ToString()); }
        }

        #endregion--------------
        #endregion
    }
}
