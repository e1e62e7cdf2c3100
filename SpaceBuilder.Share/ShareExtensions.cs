/*
 * Adds Share-specific string keys to UserPointItemKeys and ActivityItemKeys through extension
 * methods. Each method ignores its receiver and returns a constant equal to its own name, so point
 * rules and activity items for shares are named by calling the method on a key instance.
 */
using System.Web;
using System.Xml.Serialization;

using SpaceBuilder.Common;
using SpaceBuilder.Caching;
using SpaceBuilder.Utility;

using System.Data.Common;
using SpaceBuilder.Service;

namespace SpaceBuilder.Share
{
    #region 用户积分扩展
    public static class UserPointItemKeysExtensions
    {
        /// <summary>
        /// For example, calling CreateShareThread on any UserPointItemKeys instance returns
        /// "CreateShareThread".
        /// </summary>
        public static string CreateShareThread(this UserPointItemKeys userPointItemKeys)
        {
            return "CreateShareThread";
        }

        public static string DeleteShareThread(this UserPointItemKeys userPointItemKeys)
        {
            return "DeleteShareThread";
        }

        public static string CreateUserShareThread(this UserPointItemKeys userPointItemKeys)
        {
            return "CreateUserShareThread";
        }

        public static string DeleteUserShareThread(this UserPointItemKeys userPointItemKeys)
        {
            return "DeleteUserShareThread";
        }

        public static string CreateShareComment(this UserPointItemKeys userPointItemKeys)
        {
            return "CreateShareComment";
        }

        public static string DeleteShareComment(this UserPointItemKeys userPointItemKeys)
        {
            return "DeleteShareComment";
        }
    }
    #endregion

    #region 动态扩展
    public static class ActivityItemKeysExtensions
    {
        /// <summary>
        /// The activetyItemKeys receiver is not read; it only binds these keys to ActivityItemKeys.
        /// </summary>
        public static string NewUserShareThread(this ActivityItemKeys activetyItemKeys)
        {
            return "NewUserShareThread";
        }

        public static string NewShareComment(this ActivityItemKeys activetyItemKeys)
        {
            return "NewShareComment";
        }
    }
    #endregion
}
