/*
 * Holds one comment on a shared thread. Plain fields carry the persisted values, including both
 * the site-wide thread ID and the user share ID it belongs to. The parent comment's user, author,
 * body and date are kept in the inherited extended attributes as strings under fixed keys.
 * Instances are serializable, and DateCreated starts at construction time unless a loader
 * overwrites it.
 */
using System;

using SpaceBuilder.Caching;
using SpaceBuilder.Common;
using SpaceBuilder.Utils;

namespace SpaceBuilder.Share
{
    /// <summary>
    /// 概述公共主题评论的实体类。
    /// </summary>
    [Serializable]
    public class ShareComment : ExtendedAttributes
    {
        #region Persistence Properties

        /// <summary>
        /// Backing fields for the persisted properties below; each property is a direct get/set
        /// over one of them with no validation, so callers must supply consistent IDs themselves.
        /// </summary>
        int _CommentID;
        int _ParentID;
        int _ThreadID;
        int _UserThreadID;
        int _OwnerUserID;
        int _UserID;
        string _Author;
        string _Body;
        AuditingStatuses _AuditingStatus;
        string _UserHostAddress;
        /// <summary>
        /// 评论的唯一编号
        /// </summary>
        /// <value></value>
        public int CommentID
        {
            get { return _CommentID; }
            set { _CommentID = value; }
        }
        /// <summary>
        /// 父评论的编号
        /// </summary>
        /// <value></value>
        public int ParentID
        {
            get { return _ParentID; }
            set { _ParentID = value; }
        }
        /// <summary>
        /// 公共主题的编号
        /// </summary>
        /// <value></value>
        public int ThreadID
        {
            get { return _ThreadID; }
            set { _ThreadID = value; }
        }
        /// <summary>
        /// 分享的编号
        /// </summary>
        /// <value></value>
        public int UserThreadID
        {
            get { return _UserThreadID; }
            set { _UserThreadID = value; }
        }
        /// <summary>
        /// 主题所有者的编号
        /// </summary>
        /// <value></value>
        public int OwnerUserID
        {
            get { return _OwnerUserID; }
            set { _OwnerUserID = value; }
        }
        /// <summary>
        /// 发出评论者的编号
        /// </summary>
        /// <value></value>
        public int UserID
        {
            get { return _UserID; }
            set { _UserID = value; }
        }
        /// <summary>
        /// 作者
        /// </summary>
        /// <value></value>
        public string Author
        {
            get { return _Author; }
            set { _Author = value; }
        }
        /// <summary>
        /// 正文内容
        /// </summary>
        /// <value></value>
        public string Body
        {
            get { return _Body; }
            set { _Body = value; }
        }
        /// <summary>
        /// 状态
        /// </summary>
        /// <value></value>
        public AuditingStatuses AuditingStatus
        {
            get { return _AuditingStatus; }
            set { _AuditingStatus = value; }
        }
        /// <summary>
        /// 发出评论者的主机地址
        /// </summary>
        /// <value></value>
        public string UserHostAddress
        {
            get { return _UserHostAddress; }
            set { _UserHostAddress = value; }
        }
        /// <summary>
        /// 创建日期
        /// </summary>
        /// <value></value>
        private DateTime dateCreated = DateTime.Now;
        /// <summary>
        /// The field defaults to the local time when the object is created, so a comment built in
        /// code and never assigned a date still carries one.
        /// </summary>
        public DateTime DateCreated
        {
            get { return dateCreated; }
            set { dateCreated = value; }
        }
        #endregion

        #region Attributes

        /// <summary>
        /// 父评论的人员编号
        /// </summary>
        public int ParentUserID 
        {
            // Reads the attribute back as an int with 0 as the default when the key is absent; the
            // setter stores the decimal string form.
            get { return GetInt("ParentUserID", 0); }
            set { this.SetExtendedAttribute("ParentUserID", value.ToString()); } 
        }
        /// <summary>
        /// 父评论的作者
        /// </summary>
        public string ParentAuthor 
        {
            // A missing key reads as an empty string rather than null, as does ParentBody below.
            get { return GetString("ParentAuthor", string.Empty); }
            set { this.SetExtendedAttribute("ParentAuthor", value); }
        }
        
        /// <summary>
        /// 父评论的正文内容
        /// </summary>
        public string ParentBody 
        {
            get { return GetString("ParentBody", string.Empty); }
            set { this.SetExtendedAttribute("ParentBody", value); }
        }
        
        /// <summary>
        /// 父评论的创建日期
        /// </summary>
        public DateTime ParentCommentDate 
        {
            get
            {
                const string key = "ParentCommentDate";
                // When no date has been stored, the string form of DateTime.MinValue is passed as
                // the default and parsed back, so an unset parent date reads as DateTime.MinValue.
                DateTime defalutDateTime = DateTime.MinValue;

                return Convert.ToDateTime(GetString(key, defalutDateTime.ToString()));
            }
            // Stored in the current culture's ToString format, which the getter parses back with
            // Convert.ToDateTime, so writing and reading must use the same culture for the value
            // to round-trip.
            set { this.SetExtendedAttribute("ParentCommentDate", value.ToString()); }
        } 
        #endregion
    }
}
