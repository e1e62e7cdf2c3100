/*
 * Carries one private-message thread as a serializable data object. It holds who sent it to whom
 * (by ID and by display name), the linked item, the message type, the lock flag, the reply count,
 * two dates, the subject, the body, the sender's host address and an in-memory list of reply
 * posts. Sender and Receiver substitute a fixed display label when their stored name is empty and
 * the matching user ID equals one of the special PrivateMessageEspecialUserID values. Other
 * properties are plain storage, and HasReplies is derived from ReplyCount alone.
 */
using System;
using System.Collections.Generic;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// 私信信息
    /// <remarks>
    /// 私信存储的时候进行分区存储，按照Thread归类，这做也是为方便分页
    /// 一个帖子包含多个回帖
    /// 系统除了显示主题外，也显示回帖
    /// </remarks>
    /// </summary>
    [Serializable]
    public class PrivateMessage : ExtendedAttributes
    {
        #region 私信相关属性
        private int threadID = 0;
        /// <summary>
        /// 线程保留ID
        /// </summary>
        public int ThreadID
        {
            get { return threadID; }
            set { threadID = value; }
        }

        private int postID = 0;
        /// <summary>
        /// 文章ID
        /// </summary>
        public int PostID
        {
            get { return postID; }
            set { postID = value; }
        }

        private int senderUserID = 0;
        /// <summary>
        /// 发送人id
        /// </summary>
        public int SenderUserID
        {
            get { return senderUserID; }
            set { senderUserID = value; }
        }

        private string sender = string.Empty;
        /// <summary>
        /// 发送人
        /// </summary>
        public string Sender
        {
            get
            {
                // Only an empty name is replaced, and only for the Serve or System IDs. The label
                // is written back to the field, so later reads return it without rechecking. Any
                // other ID with no name yields an empty string. Setting Sender back to empty makes
                // the next read substitute the label again.
                if (string.IsNullOrEmpty(sender))
                {
                    if (SenderUserID == (int)PrivateMessageEspecialUserID.Serve)
                        sender = "客服";
                    else if (SenderUserID == (int)PrivateMessageEspecialUserID.System)
                        sender = "系统";
                }
                return sender;
            }
            set { sender = value; }
        }

        private int receiverUserID = 0;
        /// <summary>
        /// 接收人ID
        /// </summary>
        public int ReceiverUserID
        {
            get { return receiverUserID; }
            set { receiverUserID = value; }
        }

        private string receiver = string.Empty;
        /// <summary>
        /// 接收人
        /// </summary>
        public string Receiver
        {
            get
            {
                // Mirrors Sender for the receiving side: an empty name plus a special ID gives the
                // fixed label, which is cached in the field.
                if (string.IsNullOrEmpty(receiver))
                {
                    if (ReceiverUserID == (int)PrivateMessageEspecialUserID.Serve)
                        receiver = "客服";
                    else if (ReceiverUserID == (int)PrivateMessageEspecialUserID.System)
                        receiver = "系统";
                }
                return receiver;
            }
            set { receiver = value; }
        }

        private int relativeItemID = 0;
        /// <summary>
        /// 相关条目ID
        /// </summary>
        public int RelativeItemID
        {
            get { return relativeItemID; }
            set { relativeItemID = value; }
        }

        private string relativeItemName = string.Empty;
        /// <summary>
        /// 相关条目名称
        /// </summary>
        public string RelativeItemName
        {
            get { return relativeItemName; }
            set { relativeItemName = value; }
        }

        /// <summary>
        /// A new message has the System type until MessageType is set.
        /// </summary>
        private PrivateMessageType messageType = PrivateMessageType.System;
        /// <summary>
        /// 私信类型：用户发送，系统发送
        /// </summary>
        public PrivateMessageType MessageType
        {
            get { return messageType; }
            set { messageType = value; }
        }

        private bool isLocked = false;
        /// <summary>
        /// 是否锁定：具备回复权限
        /// </summary>
        public bool IsLocked
        {
            get { return isLocked; }
            set { isLocked = value; }
        }

        private int replyCount = 0;
        /// <summary>
        /// 回复数量
        /// </summary>
        public int ReplyCount
        {
            get { return replyCount; }
            set { replyCount = value; }
        }

        /// <summary>
        /// Not initialised, so an unset PostDate holds DateTime.MinValue, the same value
        /// LastRepliedDate starts with.
        /// </summary>
        private DateTime postDate;
        /// <summary>
        /// 发表时间
        /// </summary>
        public DateTime PostDate
        {
            get { return postDate; }
            set { postDate = value; }
        }

        /// <summary>
        /// Stays at DateTime.MinValue until a reply time is assigned.
        /// </summary>
        private DateTime lastRepliedDate = DateTime.MinValue;
        /// <summary>
        /// 最后被回复时间
        /// </summary>
        public DateTime LastRepliedDate
        {
            get { return lastRepliedDate; }
            set { lastRepliedDate = value; }
        }

        private string subject = string.Empty;
        /// <summary>
        /// 私信标题
        /// </summary>
        public string Subject
        {
            get { return subject; }
            set { subject = value; }
        }

        private string body = string.Empty;
        /// <summary>
        /// 私信内容
        /// </summary>
        public string Body
        {
            get { return body; }
            set { body = value; }
        }

        /// <summary>
        /// Default text kept until an address is assigned.
        /// </summary>
        private string userHostAddress = "000.000.000.000";
        /// <summary>
        /// 私信发起者的IP地址
        /// </summary>
        public string UserHostAddress
        {
            get { return userHostAddress; }
            set { userHostAddress = value; }
        }

        private List<PrivateMessagePost> replies = null;
        /// <summary>
        /// 回帖集合
        /// </summary>
        public List<PrivateMessagePost> Replies
        {
            get
            {
                // Built lazily and starts empty. It is not tied to ReplyCount, so the list size
                // and the stored count can differ.
                if (replies == null)
                    replies = new List<PrivateMessagePost>();
                return replies;
            }
        }

        /// <summary>
        /// 是否还有回帖
        /// </summary>
        public bool HasReplies
        {
            // Uses the stored ReplyCount, not Replies.Count. A thread whose replies were never
            // loaded into the list still reports true when ReplyCount is, say, 3, and a thread
            // with posts in the list reports false if ReplyCount is 0.
            get { return ReplyCount > 0; }
        } 
        #endregion
    }
}
