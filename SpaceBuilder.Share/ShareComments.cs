/*
 * Manages replies to shares: creating, moderating, deleting and reading single replies and paged
 * reply lists, with a cache layered over ShareDataProvider. Each reply is cached under its own
 * key. Thread and owner lists are cached as blocks of reply IDs that cover the first
 * CacheablePageCount pages, and CreateComment patches them in place. Deleted replies stay in the
 * cache as marked entries, so GetComment returns null for them and list pages skip them. The same
 * file holds the Share configuration parsed from XML attributes, a serializable video site
 * descriptor and a counter that flushes queued view increments to the provider.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using SpaceBuilder.Common;
using SpaceBuilder.Utility;
using SpaceBuilder.Utils;

using System.Web;
using System.Xml.Serialization;
using System.IO;
using SpaceBuilder.Caching;

namespace SpaceBuilder.Share
{
    /// <summary>
    /// 分享的回帖
    /// </summary>
    public static class ShareComments
    {
        /// <summary>
        /// 创建回帖
        /// </summary>
        public static ShareComment CreateComment(ShareComment comment)
        {
            // The client address is stamped on the reply before it is raised in events or written.
            comment.UserHostAddress = WebUtils.IPAddress;

            // Stays null while the reply waits for auditing, so points are only raised here for
            // replies that go public at once; a pending reply gets its point change later through
            // UpdateAuditingStatus.
            UserPointDirection? resolvedDirection = null;
            if (Auditings.NeedAuditing(comment.UserID, AuditingItemKeys.Instance().ShareComment(), AuditingStrictDegrees.Lenient))
                comment.AuditingStatus = AuditingStatuses.Unaudited;
            else
            {
                comment.AuditingStatus = AuditingStatuses.UnAudited_PublicAccessible;
                resolvedDirection = UserPointDirection.Increase;
            }

            // Raised before the provider write; after that write the code reads comment.CommentID
            // for cache keys and list inserts.
            ShareEvents.BeforeShareCommentChange(comment, ObjectState.Create);
            ShareDataProvider.Instance().CreateComment(comment);

            // Only a reply whose status falls in the Share application's allowed display scope is
            // pushed into cached lists, because those lists are loaded with the public display
            // filter.
            if (Auditings.IsInAllowScope(comment.AuditingStatus, ApplicationIDs.Instance().Share()))
            {                
                // Both the per-user-thread list and the thread-wide list must be patched, for
                // example threadID 5 and userThreadID 7 give "ShareCommentsOfThread::T-5:UT-7" and
                // "ShareCommentsOfThread::T-5:UT-", since a null argument formats as empty.
                List<String> keysOfShareCommentsOfThread = new List<string>() 
                { 
                    GetCacheKey_ShareCommentsOfThread(comment.ThreadID, comment.UserThreadID), 
                    GetCacheKey_ShareCommentsOfThread(comment.ThreadID, null) 
                };

                foreach (string key in keysOfShareCommentsOfThread)
                {
                    // Only lists that are already cached are patched; a missing list is not built
                    // here, and the next read loads it from the provider with the new row
                    // included.
                    BlockPagingID listForFirstPages = CacheRepository.Get(key, true) as BlockPagingID;
                    if (listForFirstPages != null)
                    {
                        // The new ID goes to the front of the list, matching newest-first order,
                        // and the changed block is stored again.
                        listForFirstPages.InsertIntoFirst(comment.CommentID);
                        CacheRepository.AddOrReplace(key, listForFirstPages, CachingExpirationTypes.UsualObjectCollection);
                    }
                }
            }
            CacheRepository.Add(GetCacheKey_SingleShareComment(comment.CommentID), comment, CachingExpirationTypes.SingleObject);

            // Like the thread lists above, the owner's cached list (read with the same public
            // display filter) takes only a publicly displayable reply.
            BlockPagingID shareCommentCreatedByMe = CacheRepository.Get(GetCacheKey_MyShareComments(comment.OwnerUserID), true) as BlockPagingID;
            // Keyed by OwnerUserID, the same ID GetMyShareComments reads with, not the
            // comment.UserID used for the auditing check.
            if (shareCommentCreatedByMe != null && Auditings.IsInAllowScope(comment.AuditingStatus, ApplicationIDs.Instance().Share()))
            {
                shareCommentCreatedByMe.InsertIntoFirst(comment.CommentID);
                CacheRepository.AddOrReplace(GetCacheKey_MyShareComments(comment.OwnerUserID), shareCommentCreatedByMe, CachingExpirationTypes.UsualObjectCollection);
            }


            // Raised after the cache entries are in place, so handlers that read the reply back
            // through GetComment find it.
            ShareEvents.AfterShareCommentChange(comment, ObjectState.Create);

            if (resolvedDirection != null)
                ShareEvents.AfterPointChangeOfShareComment(comment, ObjectState.Create, resolvedDirection.Value);

            return comment;
        }

        /// <summary>
        /// 修改指定点评的审核状态
        /// </summary>
        public static void UpdateAuditingStatus(List<int> commentIDs, AuditingStatuses auditingStatus)
        {
            // Works in three passes whose order matters: point changes are resolved against the
            // old cached status, then one batch write changes the store, then the cached copies
            // are patched. If the cache were patched first, old and new status would match and no
            // points would move.
            ShareComment comment;
            UserPointDirection? resolvedDirection;
            foreach (int commentID in commentIDs)
            {
                // Unknown IDs and replies marked deleted come back null and are skipped for
                // points, but they are still passed to the batch update below.
                comment = ShareComments.GetComment(commentID, true);
                if (comment == null)
                    continue;

                // Yields a direction only when the move from the old status to the new one changes
                // points, otherwise null; the event is raised with ObjectState.Create for this
                // status change.
                resolvedDirection = Auditings.ResolvePointChangeStatus(comment.AuditingStatus, auditingStatus);
                if (resolvedDirection != null)
                    ShareEvents.AfterPointChangeOfShareComment(comment, ObjectState.Create, resolvedDirection.Value);
            }

            ShareDataProvider.Instance().UpdateCommentAuditingStatus(commentIDs, auditingStatus);

            foreach (int commentID in commentIDs)
            {
                // On a cache miss GetComment loads the row from the provider, which already holds
                // the new status; setting it again below is harmless.
                comment = ShareComments.GetComment(commentID, true);
                if (comment == null)
                    continue;

                // Only the single-reply entry changes here; the cached thread and owner ID lists
                // are left as they are.
                comment.AuditingStatus = auditingStatus;
                CacheRepository.AddOrReplace(GetCacheKey_SingleShareComment(comment.CommentID), comment, CachingExpirationTypes.SingleObject);
            }
        }

        /// <summary>
        /// 删除回帖
        /// </summary>
        public static void DeleteComment(int commentID)
        {
            // Read straight from the provider rather than the cache; when no row exists, nothing
            // is raised or changed.
            ShareComment comment = ShareDataProvider.Instance().GetShareComment(commentID);

            if (comment != null)
            {
                ShareEvents.BeforeShareCommentChange(comment, ObjectState.Delete);

                ShareDataProvider.Instance().DeleteComment(commentID, comment.ThreadID, comment.UserThreadID);
                ShareEvents.AfterShareCommentChange(comment, ObjectState.Delete);
                // Points are only taken back for the two statuses listed here; a reply still in
                // Unaudited received no points when it was created.
                if (comment.AuditingStatus == AuditingStatuses.Again || comment.AuditingStatus == AuditingStatuses.UnAudited_PublicAccessible)
                    ShareEvents.AfterPointChangeOfShareComment(comment, ObjectState.Delete, UserPointDirection.Decrease);

                // The cached entry is kept as a marked object instead of being removed, so
                // GetComment returns null for it and cached ID lists that still hold the ID drop
                // it when they are populated.
                comment.IsDeletedInDataBase = true;
                CacheRepository.MarkDeletion(GetCacheKey_SingleShareComment(comment.CommentID), comment, CachingExpirationTypes.SingleObject);
            }
        }

        /// <summary>
        /// 批量删除分享回帖
        /// </summary>
        public static void DeleteComments(List<int> commentIDs)
        {
            // Each ID goes through DeleteComment on its own, so events and point changes run per
            // reply, and IDs with no row are passed over.
            foreach (int commentID in commentIDs)
            {
                ShareComments.DeleteComment(commentID);
            }
        }

        /// <summary>
        /// 获取单条回帖
        /// </summary>
        public static ShareComment GetComment(int commentID, bool isRealTime)
        {
            string cacheKey = GetCacheKey_SingleShareComment(commentID);
            ShareComment comment = CacheRepository.Get(cacheKey, isRealTime) as ShareComment;

            // On a miss the reply is loaded from the provider and cached; a hit marked
            // IsDeletedInDataBase is reported as null, as if it did not exist.
            if (comment == null)
            {
                comment = ShareDataProvider.Instance().GetShareComment(commentID);

                CacheRepository.Add(cacheKey, comment, CachingExpirationTypes.SingleObject);
            }
            else if (comment.IsDeletedInDataBase)
                return null;

            return comment;
        }

        /// <summary>
        /// 获取分享回帖列表
        /// </summary>
        public static PagingDataSet<ShareComment> GetCommentsOfThread(int threadID, int? userThreadID, int pageIndex, bool isRealTime)
        {
            // Pages up to CacheablePageCount are cut from one cached ID block; later pages go to
            // the provider on every call.
            int cacheablePageCount = ShareConfiguration.Instance().CacheablePageCount;
            int pageSize = ShareConfiguration.Instance().CommentsPerPage;

            List<int> shareCommentIDs;
            BlockPagingID shareCommentIDsForPaging = null;

            if (pageIndex <= cacheablePageCount)
            {
                string cacheKey = GetCacheKey_ShareCommentsOfThread(threadID, userThreadID);
                shareCommentIDsForPaging = CacheRepository.Get(cacheKey, true) as BlockPagingID;

                if (shareCommentIDsForPaging == null)
                {
                    // Loads pageSize × cacheablePageCount public IDs as a single page, capped by
                    // PrimaryMaxRecords; with 50 replies per page and 3 cacheable pages the block
                    // holds up to 150 IDs, and pageIndex 2 takes its 50 IDs from that block.
                    shareCommentIDsForPaging = ShareDataProvider.Instance().GetShareCommentIDsOfThread(threadID, userThreadID, Applications.GetApplication(ApplicationIDs.Instance().Share()).AuditingStatusForPublicDisplay, ShareConfiguration.Instance().PrimaryMaxRecords, pageSize * cacheablePageCount, 1);
                    CacheRepository.Add(cacheKey, shareCommentIDsForPaging, CachingExpirationTypes.UsualObjectCollection);
                }

                shareCommentIDs = shareCommentIDsForPaging.GetPagingIDs(pageSize, pageIndex);
            }
            else
            {
                // Past the cached range the provider returns exactly the requested page, so all of
                // its IDs are used.
                shareCommentIDsForPaging = ShareDataProvider.Instance().GetShareCommentIDsOfThread(threadID, userThreadID, Applications.GetApplication(ApplicationIDs.Instance().Share()).AuditingStatusForPublicDisplay, ShareConfiguration.Instance().PrimaryMaxRecords, pageSize, pageIndex);
                shareCommentIDs = shareCommentIDsForPaging.GetAll();
            }

            // Missing or deleted replies are dropped, so a page can hold fewer than pageSize
            // items.
            IList<ShareComment> shareComments = PopulateShareCommentsFromIDs(shareCommentIDs, isRealTime);

            // TotalRecords comes from the ID block, so it still counts IDs whose replies were
            // dropped above.
            return new PagingDataSet<ShareComment>(shareComments)
            {
                PageIndex = pageIndex,
                PageSize = pageSize,
                TotalRecords = shareCommentIDsForPaging.TotalRecords
            };
        }

        /// <summary>
        /// 获取指定用户的所有分享回帖
        /// </summary>
        public static PagingDataSet<ShareComment> GetMyShareComments(int ownerUserID, int pageIndex)
        {
            // Uses the same scheme as GetCommentsOfThread, keyed only by owner, so the owner's
            // first pages share one cached ID block.
            int cacheablePageCount = ShareConfiguration.Instance().CacheablePageCount;
            int pageSize = ShareConfiguration.Instance().CommentsPerPage;

            List<int> shareCommentIDs;
            BlockPagingID shareCommentIDsForPaging = null;

            if (pageIndex <= cacheablePageCount)
            {
                string cacheKey = GetCacheKey_MyShareComments(ownerUserID);
                shareCommentIDsForPaging = CacheRepository.Get(cacheKey, true) as BlockPagingID;

                if (shareCommentIDsForPaging == null)
                {
                    shareCommentIDsForPaging = ShareDataProvider.Instance().GetShareCommentIDs(ownerUserID, Applications.GetApplication(ApplicationIDs.Instance().Share()).AuditingStatusForPublicDisplay, ShareConfiguration.Instance().PrimaryMaxRecords, pageSize * cacheablePageCount, 1);
                    CacheRepository.Add(cacheKey, shareCommentIDsForPaging, CachingExpirationTypes.UsualObjectCollection);
                }

                shareCommentIDs = shareCommentIDsForPaging.GetPagingIDs(pageSize, pageIndex);
            }
            else
            {
                shareCommentIDsForPaging = ShareDataProvider.Instance().GetShareCommentIDs(ownerUserID, Applications.GetApplication(ApplicationIDs.Instance().Share()).AuditingStatusForPublicDisplay, ShareConfiguration.Instance().PrimaryMaxRecords, pageSize, pageIndex);
                shareCommentIDs = shareCommentIDsForPaging.GetAll();
            }

            // Replies are always read in real time here, unlike thread lists, which pass the
            // caller's isRealTime.
            IList<ShareComment> shareComments = PopulateShareCommentsFromIDs(shareCommentIDs, true);

            return new PagingDataSet<ShareComment>(shareComments)
            {
                PageIndex = pageIndex,
                PageSize = pageSize,
                TotalRecords = shareCommentIDsForPaging.TotalRecords
            };
        }

        /// <summary>
        /// 获取 分享 回帖的管理列表
        /// </summary>
        public static PagingDataSet<ShareComment> GetCommentsForAdmin(int pageSize, int pageIndex, AuditingStatusesForDisplay? auditingStatusForDisplay, int userID, string bodyKeywords)
        {
            // Admin lists are never cached; the status, user and keyword filters go straight to
            // the provider for one page.
            BlockPagingID pagingResult = ShareDataProvider.Instance().GetShareCommentIDsForAdmin(ShareConfiguration.Instance().PrimaryMaxRecords, pageSize, pageIndex, auditingStatusForDisplay, userID, bodyKeywords);

            IList<ShareComment> shareComments = PopulateShareCommentsFromIDs(pagingResult.GetAll(), true);

            return new PagingDataSet<ShareComment>(shareComments)
            {
                PageIndex = pageIndex,
                PageSize = pageSize,
                TotalRecords = pagingResult.TotalRecords
            };
        }

        //缓存键 单条回帖
        private static string GetCacheKey_SingleShareComment(int commentID)
        {
            // For example, reply 42 is cached under "ShareComment:42".
            return "ShareComment:" + commentID;
        }

        //缓存键 我的回帖
        private static string GetCacheKey_MyShareComments(int ownerUserID)
        {
            return string.Format("MyShareComments:{0}", ownerUserID);
        }

        //缓存键 指定帖子的回帖列表
        private static string GetCacheKey_ShareCommentsOfThread(int threadID, int? userThreadID)
        {
            // A null userThreadID gives the thread-wide key, which CreateComment patches alongside
            // the per-user-thread key.
            return string.Format("ShareCommentsOfThread::T-{0}:UT-{1}", threadID, userThreadID);
        }

        //根据回帖ID 获取回帖列表
        private static IList<ShareComment> PopulateShareCommentsFromIDs(List<int> shareCommentIDs, bool isRealTime)
        {
            // Keeps the order of the given IDs and leaves out any reply GetComment reports as
            // null.
            IList<ShareComment> shareComments = new List<ShareComment>();
            ShareComment comment;
            foreach (int commentID in shareCommentIDs)
            {                
                comment = ShareComments.GetComment(commentID, isRealTime);
                if (comment != null)
                    shareComments.Add(comment);
            }
            return shareComments;
        }
    }

    #region 配置文件
    /// <summary>
    /// Built from the "Share" section of the application configurations; Instance returns null when
    /// that section is not a ShareConfiguration, because of the as cast.
    /// </summary>
    public class ShareConfiguration : ApplicationConfiguration
    {
        public new static ShareConfiguration Instance()
        {
            return ApplicationConfigurations.Instance().GetConfig("Share") as ShareConfiguration;
        }

        /// <summary>
        /// These initial values apply when an attribute is absent, and for the Int32.Parse
        /// attributes also when the value fails to parse.
        /// </summary>
        int _threadsPerPage = 20;

        int _commentsPerPage = 50;

        int _maxLengthPerReply = 1000;


        int maxLengthForBody = 6000;

        /// <summary>
        /// 站点分类等级
        /// </summary>
        int _siteCategoryLevel = 1;

        /// <summary>
        /// 是否以站点分类为必填项，用户选择分享类型时
        /// </summary>
        bool _siteCategoryRequired = false;

        /// <summary>
        /// 是否允许模块内的用户自主录入站点分类列表
        /// </summary>
        bool _enableUserEntrySiteCategory = true;

        /// <summary>
        /// 启用跨模块分享的应用程序
        /// </summary>
        private IList<int> enabledSharedApplicationIDs = new List<int>();

        /// <summary>
        /// 视频扩展名
        /// </summary>
        private string videoExtensions = string.Empty;

        /// <summary>
        /// 电台扩展名
        /// </summary>
        private string radioExtensions = string.Empty;

        /// <summary>
        /// 自动生成名
        /// </summary>
        private bool _enableAutoCreate = true;

        /// <summary>
        /// A null element leaves every setting at its default. The numeric attributes swallow parse
        /// errors and keep their defaults, while the TryParse attributes further down overwrite
        /// their field even on failure.
        /// </summary>
        public ShareConfiguration(System.Xml.Linq.XElement xElement)
            : base(xElement)
        {         
            if (xElement != null)
            {
                System.Xml.Linq.XAttribute av = xElement.Attribute("threadsPerPage");
                if (av != null)
                {
                    // A value such as "abc" makes Int32.Parse throw; the empty catch keeps the
                    // default of 20.
                    try
                    {
                        _threadsPerPage = Int32.Parse(av.Value);
                    }
                    catch { }
                }
                av = xElement.Attribute("commentsPerPage");
                if (av != null)
                {
                    try
                    {
                        _commentsPerPage = Int32.Parse(av.Value);
                    }
                    catch { }
                }
                av = xElement.Attribute("maxLengthForBody");
                if (av != null)
                {
                    try
                    {
                        maxLengthForBody = Int32.Parse(av.Value);
                    }
                    catch { }
                }
                av = xElement.Attribute("maxLengthPerReply");
                if (av != null)
                {
                    try
                    {
                        _maxLengthPerReply = Int32.Parse(av.Value);
                    }
                    catch { }
                }

                // Extension lists are stored as the raw attribute text, without splitting.
                av = xElement.Attribute("videoExtensions");
                if (av != null)
                {
                    try
                    {
                        videoExtensions = av.Value;
                    }
                    catch
                    {
                    }
                }

                av = xElement.Attribute("radioExtensions");
                if (av != null)
                {
                    try
                    {
                        radioExtensions = av.Value;
                    }
                    catch
                    {
                    }
                }

                // TryParse writes 0 into the field on failure, so an unparsable value gives level
                // 0 instead of the default 1.
                av = xElement.Attribute("siteCategoryLevel");
                if (av != null)
                    Int32.TryParse(av.Value.ToString(), out _siteCategoryLevel);

                av = xElement.Attribute("enabledSharedApplicationIDs");
                if (av != null)
                {
                    try
                    {
                        // Accepts ASCII and full-width commas and semicolons as well as spaces;
                        // for example "3, 5；5,x" yields [3, 5], because "x" parses to 0 and the
                        // repeated 5 is skipped.
                        string[] applicationIDs = av.Value.Split(new char[] { ',', ' ', '，', ';', '；' }, StringSplitOptions.RemoveEmptyEntries);
                        string applicationIDString;
                        int applicationID;

                        for (int i = 0; i < applicationIDs.Length; i++)
                        {
                            applicationIDString = applicationIDs[i];
                            applicationID = 0;
                            int.TryParse(applicationIDString, out applicationID);
                            // Only positive IDs that are not already in the list are added.
                            if (applicationID > 0 && !enabledSharedApplicationIDs.Contains(applicationID))
                            {
                                enabledSharedApplicationIDs.Add(applicationID);
                            }
                        }
                    }
                    catch { }
                }
                
                // Boolean.TryParse accepts only "true" or "false" in any case; any other value,
                // such as "yes", sets the field to false.
                av = xElement.Attribute("siteCategoryRequired");
                if (av != null)
                    Boolean.TryParse(av.Value, out _siteCategoryRequired);

                av = xElement.Attribute("enableUserEntrySiteCategory");
                if (av != null)
                    Boolean.TryParse(av.Value, out _enableUserEntrySiteCategory);


                // Any value other than true or false here also gives false, replacing the default
                // of true.
                av = xElement.Attribute("enableAutoCreate");
                if (av != null)
                    Boolean.TryParse(av.Value, out _enableAutoCreate);
            }
        }

        /// <summary>
        /// 每页帖子条数
        /// </summary>
        public int ThreadsPerPage
        {
            get { return _threadsPerPage; }
        }

        /// <summary>
        /// 每页回帖数
        /// </summary>
        public int CommentsPerPage
        {
            get { return _commentsPerPage; }
        }

        /// <summary>
        /// 每个回帖的最大长度
        /// </summary>
        public int MaxLengthPerReply
        {
            get { return _maxLengthPerReply; }
        }

        /// <summary>
        /// 帖子正文和回帖的最大长度
        /// </summary>
        public int MaxLengthForBody
        {
            get { return maxLengthForBody; }
        }

        /// <summary>
        /// 站点分类等级
        /// </summary>
        public int SiteCategoryLevel
        {
            get { return _siteCategoryLevel; }
        }

        /// <summary>
        /// 是否以站点分类为必填项，用户选择分享类型时
        /// </summary>
        public bool SiteCategoryRequired
        {
            get { return _siteCategoryRequired; }
        }

        /// <summary>
        /// 是否允许模块内的用户自主录入站点分类列表
        /// </summary>
        public bool EableUserEntrySiteCategory
        {
            get { return _enableUserEntrySiteCategory; }
        }

        /// <summary>
        /// 启用跨模块分享的应用程序
        /// </summary>
        public IList<int> EnabledSharedApplicationIDs
        {
            // Returns the field itself rather than a copy.
            get
            {
                return this.enabledSharedApplicationIDs;
            }
        }

        /// <summary>
        /// 视频扩展名
        /// </summary>
        public string VideoExtensions
        {
            get
            {
                return videoExtensions;
            }
        }

        /// <summary>
        /// 电台扩展名
        /// </summary>
        public string RadioExtensions
        {
            get
            {
                return radioExtensions;
            }
        }

        /// <summary>
        /// 自动生成名
        /// </summary>
        public bool EnableAutoCreate
        {
            get
            {
                return this._enableAutoCreate;
            }
            // The setter changes only this in-memory instance, not the underlying XML.
            set
            {
                this._enableAutoCreate = value;
            }
        }
    }

    #endregion

    #region 视频接口类
    /// <summary>
    /// 视频站点类
    /// </summary>
    [Serializable, XmlRootAttribute("videoSite")]
    public class VideoSite
    {
        /// <summary>
        /// The public properties have lowercase names so that XmlSerializer's default element
        /// names, such as domainName, match them inside the videoSite root; the values are not
        /// checked here.
        /// </summary>
        private string _domainName;
        private string _thumbnailUrlPattern;
        private string _urlRegex;
        private string _playerUrlPattern;

        /// <summary>
        /// 视频站点名字
        /// </summary>
        public string domainName
        {
            get { return _domainName; }
            set { _domainName = value; }
        }

        /// <summary>
        /// 视频站点缩略图路径
        /// </summary>
        public string thumbnailUrlPattern
        {
            get { return _thumbnailUrlPattern; }
            set { _thumbnailUrlPattern = value; }
        }

        /// <summary>
        /// 视频url正则表达式
        /// </summary>
        public string urlRegex
        {
            get { return _urlRegex; }
            set { _urlRegex = value; }
        }

        /// <summary>
        /// 播放器url正则表达式
        /// </summary>
        public string playerUrlPattern
        {
            get { return _playerUrlPattern; }
            set { _playerUrlPattern = value; }
        }
    }
    #endregion

    #region 贴子阅读量
    /// <summary>
    /// 帖子访问量
    /// </summary>
    public class ShareThreadCounter : Counter
    {
        /// <summary>
        /// Drains the queued view increments of type Post and saves them in one provider call when
        /// there are any. Returns the number of dictionary entries, not the sum of the increments;
        /// for example {5:3, 9:1} returns 2, and a null result returns 0.
        /// </summary>
        public override int ExecQueue()
        {
            Dictionary<int, int> increaseCounts = this.DequeueIncreaseCounts(IncreasableCountTypes.Post);

            if (increaseCounts != null && increaseCounts.Count > 0)
                ShareDataProvider.Instance().SaveShareThreadCounterQueue(increaseCounts);
            return increaseCounts != null ? increaseCounts.Count : 0;
        }
    }

    #endregion
}
