/*
 * Sealed, serializable entity that pairs one user ID with a second user ID and that second user's
 * display name, with nothing beyond plain get and set.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Xml.Serialization;
using System.Security.Cryptography;

using SpaceBuilder.Utility;
using SpaceBuilder.Caching;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// 与用户隐私相关的实体
    /// </summary>
    [Serializable]
    public sealed class SpecialPrivacyUser : SPBEntity
    {
        private int userID;

        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserID
        {
            get { return userID; }
            set { userID = value; }
        }
        private int toUserID;

        /// <summary>
        /// 被指定可查看隐私信息的用户ID
        /// </summary>
        public int ToUserID
        {
            get { return toUserID; }
            set { toUserID = value; }
        }
        private string toUserDisplayName;

        /// <summary>
        /// Stored as given; nothing here keeps it in step with ToUserID, so whoever fills the
        /// entity must set both.
        /// </summary>
        public string ToUserDisplayName
        {
            get { return toUserDisplayName; }
            set { toUserDisplayName = value; }
        }
    }

}
