/*
 * Defines the storage contract for shared links, per-user copies of them and their comments, and
 * provides the one shared implementation of it. The static constructor looks up a provider setting
 * under a fixed name in the site configuration and has the provider factory build the concrete
 * subclass. Instance() then returns that object to callers. Static helpers turn the current row of
 * a data reader into ShareThread, UserShareThread and ShareComment objects by reading each column
 * by name and attaching the row's serialized extra data. All other members are abstract and take
 * their behaviour from the subclass the configuration names.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using SpaceBuilder.Common;

namespace SpaceBuilder.Share
{
    public abstract class ShareDataProvider
    {
        #region Declaration Section

        /// <summary>
        /// Key used to find this module's provider entry in SPBConfig.Providers; it is assigned in
        /// the static constructor before the lookup that depends on it.
        /// </summary>
        public static readonly string ShareDataProviderName;
        /// <summary>
        /// Holds the single provider object; it is written only during static initialization and
        /// read by Instance().
        /// </summary>
        private static volatile ShareDataProvider _defaultInstance;

        #endregion

        #region Private methods

        /// <summary>
        /// Creates the default common provider object.
        /// </summary>
        static ShareDataProvider()
        {
            // Create the default share provider object
            ShareDataProviderName = "ShareDataProvider";
            _defaultInstance = null;
            // Must run after ShareDataProviderName is set, because CreateDefaultCommonProvider
            // uses that name as its lookup key; swapping the two lines would look up a null key.
            CreateDefaultCommonProvider();
        }

        /// <summary>
        /// Returns the default instance
        /// </summary>
        public static ShareDataProvider Instance()
        {
            // The static constructor has already run by the time this executes, so the first call
            // pays for loading configuration. The result is null if the factory produced an object
            // that is not a ShareDataProvider.
            return _defaultInstance;
        }

        /// <summary>
        /// Creates the default  common provider object.
        /// </summary>
        private static void CreateDefaultCommonProvider()
        {
            // Reads the global configuration object; the provider entry for this module is picked
            // from it by name.
            SPBConfig objSPBConfig = SPBConfig.Instance();
            Provider commonProviderSetting = objSPBConfig.Providers[ShareDataProviderName];
            // The "as" cast yields null instead of throwing when the configured type does not
            // derive from ShareDataProvider, so a misconfigured type shows up later as a null
            // Instance().
            _defaultInstance = DataProviders.CreateInstance(commonProviderSetting) as ShareDataProvider;
        }

        /// <summary>
        /// Protected so only subclasses can be built; callers go through Instance() for the shared
        /// object.
        /// </summary>
        protected ShareDataProvider()
        {
        }

        #endregion

        #region Populater

        /// <summary>
        /// Reads the reader's current row, so the caller must have called Read() and got true. Each
        /// listed column must exist. A DBNull in an integer or date column makes Convert throw
        /// InvalidCastException, while DBNull in a string column becomes an empty string.
        /// </summary>
        public static ShareThread PopulateShareThreadFromIDataReade(IDataReader dr)
        {
            ShareThread shareThread = new ShareThread();
            shareThread.ThreadID = Convert.ToInt32(dr["ThreadID"]);
            shareThread.URL = Convert.ToString(dr["URL"]);
            shareThread.URLSalt = Convert.ToString(dr["URLSalt"]);
            shareThread.UserID = Convert.ToInt32(dr["UserID"]);
            shareThread.Author = Convert.ToString(dr["Author"]);
            shareThread.Subject = Convert.ToString(dr["Subject"]);
            shareThread.Body = Convert.ToString(dr["Body"]);
            shareThread.ThumbnailUrl = Convert.ToString(dr["ThumbnailUrl"]);
            shareThread.SiteCategoryID = Convert.ToInt32(dr["SiteCategoryID"]);
            shareThread.ApplicationID = Convert.ToInt32(dr["ApplicationID"]);
            // Casting an int to an enum does no range check, so a stored value with no matching
            // member is kept as that raw number.
            shareThread.AuditingStatus = (AuditingStatuses)Convert.ToInt32(dr["AuditingStatus"]);
            shareThread.PrivacyStatus = (PrivacyStatuses)Convert.ToInt32(dr["PrivacyStatus"]);
            shareThread.DayHitTimes = Convert.ToInt32(dr["DayHitTimes"]);
            shareThread.HitTimes = Convert.ToInt32(dr["HitTimes"]);
            shareThread.StageHitTimes = Convert.ToInt32(dr["StageHitTimes"]);
            shareThread.CommentCount = Convert.ToInt32(dr["CommentCount"]);
            shareThread.BackerCount = Convert.ToInt32(dr["BackerCount"]);
            shareThread.DissenterCount = Convert.ToInt32(dr["DissenterCount"]);
            shareThread.UserCount = Convert.ToInt32(dr["UserCount"]);
            shareThread.DayUserCount = Convert.ToInt32(dr["DayUserCount"]);
            shareThread.StageUserCount = Convert.ToInt32(dr["StageUserCount"]);
            shareThread.DateCreated = Convert.ToDateTime(dr["DateCreated"]);
            // MediaType is stored as an integer, for example 2 becomes (MediaTypes)2, whether or
            // not that value is a named member.
            shareThread.MediaType = (MediaTypes)Convert.ToInt32(dr["MediaType"]);

            // Extra properties beyond the fixed columns come from the serializer columns of the
            // same row, read through CommonDataProvider.
            shareThread.SetSerializerData(CommonDataProvider.PopulateSerializerDataFromIDataReader(dr));

            return shareThread;
        }

        /// <summary>
        /// Maps one row to a user's copy of a shared thread. ThreadID ties it to the shared
        /// ShareThread, and UserThreadID identifies this user's copy.
        /// </summary>
        public static UserShareThread PopulateUserShareThreadFromIDataReade(IDataReader dr)
        {
            UserShareThread userShareThread = new UserShareThread();
            userShareThread.UserThreadID = Convert.ToInt32(dr["UserThreadID"]);
            userShareThread.ThreadID = Convert.ToInt32(dr["ThreadID"]);
            userShareThread.UserID = Convert.ToInt32(dr["UserID"]);
            userShareThread.Author = Convert.ToString(dr["Author"]);
            userShareThread.Body = Convert.ToString(dr["Body"]);
            userShareThread.PrivacyStatus = (PrivacyStatuses)Convert.ToInt32(dr["PrivacyStatus"]);
            userShareThread.DateCreated = Convert.ToDateTime(dr["DateCreated"]);
            userShareThread.UserHostAddress = Convert.ToString(dr["UserHostAddress"]);
            userShareThread.CommentCount = Convert.ToInt32(dr["CommentCount"]);
            // The query has to return an integer for both neighbour columns, because DBNull there
            // makes Convert.ToInt32 throw rather than giving zero.
            userShareThread.NextUserThreadID = Convert.ToInt32(dr["NextUserThreadID"]);
            userShareThread.PrevUserThreadID = Convert.ToInt32(dr["PrevUserThreadID"]);

            userShareThread.SetSerializerData(CommonDataProvider.PopulateSerializerDataFromIDataReader(dr));

            return userShareThread;
        }

        /// <summary>
        /// Maps one comment row. ParentID, ThreadID and UserThreadID link the comment to its parent
        /// comment, its shared thread and the user copy it was made on.
        /// </summary>
        public static ShareComment PoplateShareCommentFromIDataReade(IDataReader dr)
        {
            ShareComment shareComment = new ShareComment();
            shareComment.CommentID = Convert.ToInt32(dr["CommentID"]);
            shareComment.ParentID = Convert.ToInt32(dr["ParentID"]);
            shareComment.ThreadID = Convert.ToInt32(dr["ThreadID"]);
            shareComment.UserThreadID = Convert.ToInt32(dr["UserThreadID"]);
            shareComment.OwnerUserID = Convert.ToInt32(dr["OwnerUserID"]);
            shareComment.UserID = Convert.ToInt32(dr["UserID"]);
            shareComment.Author = Convert.ToString(dr["Author"]);
            shareComment.Body = Convert.ToString(dr["Body"]);
            shareComment.AuditingStatus = (AuditingStatuses)Convert.ToInt32(dr["AuditingStatus"]);
            shareComment.UserHostAddress = Convert.ToString(dr["UserHostAddress"]);
            shareComment.DateCreated = Convert.ToDateTime(dr["DateCreated"]);

            // As with threads, extra comment properties are restored from the serializer columns
            // of the current row.
            shareComment.SetSerializerData(CommonDataProvider.PopulateSerializerDataFromIDataReader(dr));

            return shareComment;
        }

        #endregion

        #region Share Thread

        /// <summary>
        /// The action argument chooses between inserting a new user copy and updating an existing
        /// one; the subclass carries out the choice.
        /// </summary>
        public abstract void CreateUpdateUserShareThread(UserShareThread thread, DataProviderAction action);
        /// <summary>
        /// 删除用户共享线程
        /// </summary>
        public abstract void DeleteUserShareThread(int threadID, int userThreadID);
        /// <summary>
        /// Looks up one shared thread by its ID; how a missing ID is reported depends on the
        /// subclass.
        /// </summary>
        public abstract ShareThread GetShareThread(int threadID);
        /// <summary>
        /// Looks up one user copy by its own ID, which is not the same as the ThreadID of the
        /// shared thread it points to.
        /// </summary>
        public abstract UserShareThread GetUserShareThread(int userThreadID);
        /// <summary>
        /// 获取某用户的公开或部分公开的ShareThread的列表摘要
        /// </summary>
        /// <param name="ownerUserID">ShareThread拥有者的ID</param>
        /// <param name="mediaType">媒体类型</param>
        /// <param name="applicationID">应用程序类型的ID(APPlication.Life.Blog)</param>
        /// <param name="tagName">指定的标签名称</param>
        /// <param name="privacyStatusForDisplay">是否公开</param>
        /// <param name="auditingStatusForDisplay">审核过滤条件,通过,,跳过八个状态</param>
        /// <param name="readFromWriteDB">是否从写库中获取</param>
        /// <param name="maxRecords">如果分页为TopN模式,则TopN为此值</param>
        /// <param name="pageSize">如果分页为常规模式,则每页记录数为此值</param>
        /// <param name="pageIndex">数据显示的页索引(0,1) 0为第一页</param>
        /// <returns>ShareThread的列表摘要</returns>
        public abstract BlockPagingID GetUserThreadIDs(int ownerUserID, MediaTypes? mediaType, int? applicationID, string tagName, PrivacyStatusesForDisplay? privacyStatusForDisplay, AuditingStatusesForDisplay? auditingStatusForDisplay, bool readFromWriteDB, int maxRecords, int pageSize, int pageIndex);
        /// <summary>
        /// 获取用户好友共享线程
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <param name="mediaType">媒体类型</param>
        /// <param name="applicationID">应用程序ID</param>
        /// <param name="auditingStatusForDisplay">审核状态，是否过滤信息</param>
        /// <param name="maxRecords">最大获取消息记录</param>
        /// <param name="pageSize">页面大小</param>
        /// <param name="pageIndex">页索引</param>
        public abstract BlockPagingID GetFriendShareThreadIDs(int userID, MediaTypes? mediaType, int? applicationID, AuditingStatusesForDisplay? auditingStatusForDisplay, int maxRecords, int pageSize, int pageIndex);
        /// <summary>
        /// 根据线程ID获取对应用户线程ID集合
        /// </summary>
        public abstract IList<int> GetUserThreadIDsByThreadID(int threadID);
        /// <summary>
        /// 获取某用户的线程ID与用户线程ID的对应关系
        /// </summary>
        /// <param name="userID">用户ID</param>
        public abstract Dictionary<int, int> GetThreadID2UserThreadIDDictionaryOfUser(int userID);
        /// <summary>
        /// Unlike CreateUpdateUserShareThread, this returns a status value so callers can tell the
        /// outcome of the create or update.
        /// </summary>
        public abstract CreateUpdateShareThreadStatuses CreateUpdateShareThread(ShareThread thread, DataProviderAction action);
        /// <summary>
        /// Takes only the shared thread ID; it does not receive user-copy IDs the way
        /// DeleteUserShareThread does.
        /// </summary>
        public abstract void DeleteShareThread(int threadID);
        /// <summary>
        /// 批量修改Share线程审核状态
        /// </summary>
        /// <param name="threadIDs">线程ID集合</param>
        /// <param name="auditingStatus">审核状态</param>
        public abstract void UpdateShareThreadAuditingStatus(List<int> threadIDs, AuditingStatuses auditingStatus);
        /// <summary>
        /// 获取排序后的Share ThreadID集合
        /// </summary>
        /// <param name="sortBy">排序方式</param>
        /// <param name="applicationID">应用程序ID</param>
        /// <param name="maxRecords">获取最大记录数</param>
        /// <param name="siteCategoryID">频道ID，可空</param>
        /// <param name="auditingStatusForDisplay">审核状态过滤条件,通过,,跳过八个状态</param>
        public abstract BlockPagingID GetThreadIDsSortBy(ShareThreadSortBy sortBy, int? siteCategoryID, MediaTypes? mediaType, int? applicationID, int maxRecords, AuditingStatusesForDisplay? auditingStatusForDisplay);
        /// <summary>
        /// 通过标签名称 获取ShareThread的线程ID集合
        /// </summary>
        /// <param name="tagName">标签名称</param>
        /// <param name="maxRecords">TopN值</param>
        /// <param name="privacyStatusForDisplay">是否获取私有信息</param>
        /// <param name="auditingStatusForDisplay">审核过滤条件,通过;跳过八个状态,都被获取到</param>
        public abstract BlockPagingID GetThreadIDsByTagName(string tagName, int maxRecords, PrivacyStatusesForDisplay? privacyStatusForDisplay, AuditingStatusesForDisplay? auditingStatusForDisplay);
        /// <summary>
        /// 获取管理员权限ShareThread线程分页集合
        /// </summary>
        /// <param name="maxRecords">单次查询最大记录数</param>
        /// <param name="pageSize">一页显示记录数</param>
        /// <param name="pageIndex">页索引</param>
        /// <param name="auditingStatusForDisplay">审核状态过滤数</param>
        /// <param name="userID">用户ID</param>
        /// <param name="subjectKeywords">标题关键字</param>
        public abstract BlockPagingID GetThreadIDsForAdmin(int maxRecords, int pageSize, int pageIndex, AuditingStatusesForDisplay? auditingStatusForDisplay, int userID, string subjectKeywords);
        /// <summary>
        /// 判断链接片引名是否存在
        /// </summary>
        /// <param name="shareThreadUrlSalt">链接片引名</param>
        /// <param name="threadID">线程ID值</param>
        public abstract bool UrlSaltIsExist(string shareThreadUrlSalt, out int threadID);
        #endregion

        #region Comment

        /// <summary>
        /// 创建ShareComment
        /// </summary>
        public abstract void CreateComment(ShareComment comment);
        /// <summary>
        /// 批量审核ShareComment
        /// </summary>
        public abstract void UpdateCommentAuditingStatus(List<int> commentIDs, AuditingStatuses auditingStatus);
        /// <summary>
        /// 删除分享批注
        /// </summary>
        /// <param name="commentID">分享批注ID值</param>
        /// <param name="threadID">共享相关线程的ID值</param>
        /// <param name="userThreadID">用户共享线程</param>
        public abstract void DeleteComment(int commentID, int threadID, int? userThreadID);
        /// <summary>
        /// Single-comment lookup by ID, which complements the paged ID lists below that return only
        /// identifiers.
        /// </summary>
        public abstract ShareComment GetShareComment(int commentID);
        /// <summary>
        /// 获取管理员权限ShareComment线程分页集合
        /// </summary>
        /// <param name="maxRecords">单次查询最大记录数</param>
        /// <param name="pageSize">一页显示记录数</param>
        /// <param name="pageIndex">页索引</param>
        /// <param name="auditingStatusForDisplay">审核状态过滤数</param>
        /// <param name="userID">用户ID</param>
        /// <param name="bodyKeywords">批注正文关键字</param>
        public abstract BlockPagingID GetShareCommentIDsForAdmin(int maxRecords, int pageSize, int pageIndex, AuditingStatusesForDisplay? auditingStatusForDisplay, int userID, string bodyKeywords);
        /// <summary>
        /// 获取指定Thread的ShareComment集合
        /// </summary>
        public abstract BlockPagingID GetShareCommentIDsOfThread(int threadID, int? userThreadID, AuditingStatusesForDisplay? auditingStatusForDisplay, int maxRecords, int pageSize, int pageIndex);
        /// <summary>
        /// 获取所有的ShareComment集合
        /// </summary>
        /// <param name="ownerUserID">用户拥有者ID</param>
        public abstract BlockPagingID GetShareCommentIDs(int ownerUserID, AuditingStatusesForDisplay? auditingStatusForDisplay, int maxRecords, int pageSize, int pageIndex);
        #endregion
       
        /// <summary>
        /// 添加ShareThread的页面访问量(队列方式)
        /// </summary>
        /// <param name="webViewCounts">ShareThread的ID与页面访问增加量的数据对</param>
        public abstract void SaveShareThreadCounterQueue(Dictionary<int, int> webViewCounts);

        #region Deleted

        /// <summary>
        /// Takes the user to delete and the name of another user, passed to the subclass for
        /// reassigning that user's content.
        /// </summary>
        public abstract void DeleteUserAndReassignContent(int userID, string reassignUserName);

        #endregion

        #region Statistics
        /// <summary>
        /// 执行Share模块定时统计
        /// </summary>
        public abstract void ExecuteStatistics();
        /// <summary>
        /// 获取WebMaster管理列表需要显示的item数量
        /// </summary>
        public abstract Dictionary<ShareManageableCounts, int> GetManageableCounts();
       
        #endregion
    }

    
}
