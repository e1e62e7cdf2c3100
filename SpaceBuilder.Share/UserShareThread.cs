/*
 * Records one user's share of a site-wide thread: the user's own body, privacy setting, comment
 * count, host address, and the IDs of the previous and next shares. The subjects of those
 * neighbours and the site thread itself are fetched through UserShareThreads and ShareThreads on
 * each property read rather than stored. Tags come from the user tag manager keyed by
 * UserThreadID, and a viewing password sits in the extended attributes.
 */
using System;
using System.Collections.Generic;

using SpaceBuilder.Common;

namespace SpaceBuilder.Share
{
    /// <summary>
    /// 描述用户公共主题信息的实体类
    /// </summary>
    [Serializable]
    public class UserShareThread : ExtendedAttributes
    {
        #region Persistence Properties

        int _ThreadID;
        int _UserThreadID;
        int _UserID;
        string _Author;
        string _Body;
        DateTime _DateCreated;
        string _UserHostAddress;
        int _CommentCount;
        /// <summary>
        /// New instances start as public, with no previous or next share; 0 means none, because the
        /// subject getters below look up only positive IDs.
        /// </summary>
        PrivacyStatuses privacyStatus = PrivacyStatuses.Public;
        int prevUserThreadID = 0;
        int nextUserThreadID = 0;
        /// <summary>
        /// 概述公共主题的唯一编号
        /// </summary>
        /// <value></value>
        public int ThreadID
        {
            get { return _ThreadID; }
            set { _ThreadID = value; }
        }
        /// <summary>
        /// 用户公共主题的唯一编号
        /// </summary>
        /// <value></value>
        public int UserThreadID
        {
            get { return _UserThreadID; }
            set { _UserThreadID = value; }
        }
        /// <summary>
        /// 分享者的用户编号
        /// </summary>
        /// <value></value> 
        public int UserID
        {
            get { return _UserID; }
            set { _UserID = value; }
        }
        /// <summary>
        /// 作者的名字
        /// </summary>
        /// <value></value>
        public string Author
        {
            get { return _Author; }
            set { _Author = value; }
        }
        /// <summary>
        /// 分享的正文部分
        /// </summary>
        /// <value></value>
        public string Body
        {
            get { return _Body; }
            set { _Body = value; }
        }
        /// <summary>
        /// 隐私保护方案
        /// </summary>
        public PrivacyStatuses PrivacyStatus
        {
            get { return privacyStatus; }
            set { privacyStatus = value; }
        }
        /// <summary>
        /// 创建的日期
        /// </summary>
        /// <value></value>
        public DateTime DateCreated
        {
            get { return _DateCreated; }
            set { _DateCreated = value; }
        }
        /// <summary>
        /// 分享者的主机地址
        /// </summary>
        /// <value></value>
        public string UserHostAddress
        {
            get { return _UserHostAddress; }
            set { _UserHostAddress = value; }
        }
        /// <summary>
        /// 留言的总数
        /// </summary>
        /// <value></value>
        public int CommentCount
        {
            get { return _CommentCount; }
            set { _CommentCount = value; }
        }
        #endregion

        #region Locality P.
        /// <summary>
        /// 前一个用户公共主题的唯一编号
        /// </summary>
        public int PrevUserThreadID
        {
            get { return prevUserThreadID; }
            set { prevUserThreadID = value; }
        }
        /// <summary>
        /// 前一个用户公共主题的标题
        /// </summary>
        public string PrevUserThreadSubject
        {
            get
            {
                UserShareThread userShareThread = null;

                // Only a positive ID triggers a lookup, and every read calls GetThread again
                // rather than keeping the result.
                if (prevUserThreadID > 0)
                {
                    userShareThread = UserShareThreads.GetThread(prevUserThreadID, false);

                    // A missing neighbour yields an empty string; the subject comes from the
                    // neighbour's site-wide thread, not from the user share.
                    if (userShareThread != null)
                        return userShareThread.SiteShareThread.Subject;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// 后一个用户公共主题的唯一编号
        /// </summary>
        public int NextUserThreadID
        {
            get { return nextUserThreadID; }
            set { nextUserThreadID = value; }
        }
        /// <summary>
        /// 后一个用户公共主题的标题
        /// </summary>
        public string NextUserThreadSubject
        {
            get
            {
                UserShareThread userShareThread = null;

                // Mirrors PrevUserThreadSubject for the following share, returning an empty string
                // when the ID is 0 or the lookup finds nothing.
                if (nextUserThreadID > 0)
                {
                    userShareThread = UserShareThreads.GetThread(nextUserThreadID, false);

                    if (userShareThread != null)
                        return userShareThread.SiteShareThread.Subject;
                }

                return string.Empty;
            }
        }
        #endregion

        #region Attributes

        /// <summary>
        /// 公共主题的概述信息
        /// </summary>
        public ShareThread SiteShareThread
        {
            // Resolved by ThreadID on every access, so it reflects whatever ShareThreads.GetThread
            // returns at that moment.
            get { return ShareThreads.GetThread(this.ThreadID, false); }
        }
        /// <summary>
        /// 获得用户与自己的主题关系型的标签列表
        /// </summary>
        public List<string> Tags
        {
            get
            {
                // Tags are keyed by UserThreadID, not ThreadID, so two users sharing the same site
                // thread have separate tag lists.
                return UserTagManager.Instance(UserTagItemKeys.Instance().UserShareThread()).GetUserTagsOfItem(this.UserThreadID, false);
            }
        }
        /// <summary>
        /// 浏览的密码
        /// </summary>
        public string Password
        {
            // Reads as an empty string when no password has been set.
            get { return GetString("Password", string.Empty); }
            set { this.SetExtendedAttribute("Password", value.ToString()); }
        }
        #endregion
    }
}
