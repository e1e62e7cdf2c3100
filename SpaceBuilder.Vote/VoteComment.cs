/*
 * Holds one vote comment as a serializable entity, with its own fields for thread, owner, author,
 * body, auditing status, creation time, host address and present area. Details of the comment
 * being replied to are not fields but string entries in the inherited extended attributes,
 * converted on every get and set.
 */
using System;
using System.Security.Permissions;
using SpaceBuilder.Common;
using SpaceBuilder.Utils;

namespace SpaceBuilder.Vote
{
    [Serializable]
    public class VoteComment : ExtendedAttributes
    {
        /// <summary>
        /// Backing fields for the plain properties below; the Parent* properties further down have
        /// no fields of their own.
        /// </summary>
        private int commentID;
        private int parentID;
        private int threadID;
        private int threadOwnerID;
        private int userID;
        private string author;
        private string body;
        private AuditingStatuses auditingStatus;
        private DateTime dateCreated;
        private string userHostAddress;
        private int presentAreaID;

        #region Public Properties

        public int CommentID
        {
            get { return commentID; }
            set { commentID = value; }
        }

        /// <summary>
        /// 回复的评论ID
        /// </summary>
        public int ParentID
        {
            get { return parentID; }
            set { parentID = value; }
        }

        public int ThreadID
        {
            get { return threadID; }
            set { threadID = value; }
        }

        public int ThreadOwnerID
        {
            get { return threadOwnerID; }
            set { threadOwnerID = value; }
        }

        public int UserID
        {
            get { return userID; }
            set { userID = value; }
        }

        public string Author
        {
            get { return author; }
            set { author = value; }
        }

        public string Body
        {
            get { return body; }
            set { body = value; }
        }

        /// <summary>
        /// 审核状态
        /// </summary>
        public AuditingStatuses AuditingStatus
        {
            get { return auditingStatus; }
            set { auditingStatus = value; }
        }

        public DateTime DateCreated
        {
            get { return dateCreated; }
            set { dateCreated = value; }
        }

        public string UserHostAddress
        {
            get { return userHostAddress; }
            set { userHostAddress = value; }
        }

        /// <summary>
        /// 当前访问的区域ID
        /// </summary>
        public int PresentAreaID
        {
            get { return presentAreaID; }
            set { presentAreaID = value; }
        }

        /// <summary>
        /// Written as the int's string form and read through GetInt with 0 passed as the default.
        /// </summary>
        public int ParentUserID
        {
            get { return GetInt("ParentUserID", 0); }
            set { SetExtendedAttribute("ParentUserID", value.ToString()); }
        }

        /// <summary>
        /// Read with string.Empty as the default, so callers get an empty string rather than null
        /// when nothing was stored.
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
        /// Written with DateTime.ToString() and parsed back with Convert.ToDateTime, both in the
        /// current culture, so the value round-trips only while that culture is unchanged and loses
        /// sub-second precision. The default is DateTime.MinValue formatted the same way.
        /// </summary>
        public DateTime ParentPostDate
        {
            get { return Convert.ToDateTime(GetString("ParentPostDate", DateTime.MinValue.ToString())); }
            set { SetExtendedAttribute("ParentPostDate", value.ToString()); }
        }

        #endregion

    }
}
