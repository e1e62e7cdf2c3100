/*
 * Manages vote comments through VoteDataProvider and a cache holding single comments and blocks of
 * comment IDs. CreateComment and DeleteComment raise before and after change events around the
 * store call. CreateComment, UpdateAuditingStatus and DeleteComment can fire point events
 * depending on auditing status, and each one finishes by updating the single-comment cache entry.
 * Reads first resolve a list of IDs, taken either from a cached block that covers the first
 * CacheablePageCount pages or from a per-page provider query. Each ID is then turned into a
 * comment by GetComment, which checks the cache before the provider and hides comments marked
 * deleted.
 */
using System;
using System.Collections.Generic;
using SpaceBuilder.Common;
using SpaceBuilder.Caching;
using SpaceBuilder.Utils;

namespace SpaceBuilder.Vote
{
    /// <summary>
    /// Stateless static entry points; all shared state lives in CacheRepository under the keys
    /// built by the private helpers at the bottom.
    /// </summary>
    public class VoteComments
    {
        #region Public Methods

        /// <summary>
        /// 创建VoteComment对象.
        /// </summary>
        /// <param name="comment">VoteComment对象</param>
        /// <returns>VoteComment对象</returns>
        public static VoteComment CreateComment(VoteComment comment)
        {
            comment.UserHostAddress = WebUtils.IPAddress;

            // Stays null when the comment must wait for auditing, so points are only awarded for
            // comments published straight away.
            UserPointDirection? pointDirection = null;

            // With Middle strictness, a comment that needs auditing is stored as Unaudited.
            // Otherwise it is immediately publicly accessible and earns the author an increase in
            // points.
            if (Auditings.NeedAuditing(comment.UserID, AuditingItemKeys.Instance().VoteComment(), AuditingStrictDegrees.Middle))
                comment.AuditingStatus = AuditingStatuses.Unaudited;
            else
            {
                comment.AuditingStatus = AuditingStatuses.UnAudited_PublicAccessible;
                pointDirection = UserPointDirection.Increase;
            }
            // The thread is loaded in real time, and the same instance is handed to both the
            // before and after events.
            VoteThread thread = VoteThreads.GetThread(comment.ThreadID, true);
            VoteEvents.BeforeVoteCommentChange(comment, thread, ObjectState.Create);
            VoteDataProvider.Instance().CreateComment(comment);

            // The cache key uses comment.CommentID as it stands after the provider call.
            CacheRepository.AddOrReplace(GetCacheKey_SingleVoteComment(comment.CommentID), comment, CachingExpirationTypes.UserDefinedDataSource);

            // Only comments whose status is within the Vote application's allowed scope are added
            // to the thread's cached ID block. They are prepended because page 1 lists the newest
            // first. If no block is cached, nothing is done and GetCommentsOfThread will load one
            // from the store.
            if (Auditings.IsInAllowScope(comment.AuditingStatus, ApplicationIDs.Instance().Vote()))
            {
                string cacheKey = GetCacheKey_CommentIDsOfThread(comment.ThreadID);
                BlockPagingID ids = CacheRepository.Get(cacheKey, true) as BlockPagingID;
                if (ids != null)
                {
                    ids.InsertIntoFirst(comment.CommentID);
                    CacheRepository.AddOrReplace(cacheKey, ids, CachingExpirationTypes.ObjectData);
                }
            }

            VoteEvents.AfterVoteCommentChange(comment, thread, ObjectState.Create);

            // Fires only in the non-audited branch above, after the after-change event.
            if (pointDirection != null)
                VoteEvents.AfterPointChangeOfVoteComment(comment, ObjectState.Create, pointDirection.Value);

            return comment;
        }

        /// <summary>
        /// 批量更新评论的审核状态
        /// </summary>
        /// <param name="commentIDs">评论ID列表</param>
        /// <param name="auditingStatus">审核状态</param>
        public static void UpdateAuditingStatus(List<int> commentIDs, AuditingStatuses auditingStatus)
        {
            // Point changes are resolved while each comment still carries its old status, since
            // ResolvePointChangeStatus compares old to new. For example, moving a comment from a
            // status that earned no points to one that does yields a direction, while an unchanged
            // status may yield null. The event is raised with ObjectState.Create.
            foreach (int commentID in commentIDs)
            {
                VoteComment comment = GetComment(commentID, true);
                // Comments that are missing or marked deleted are skipped here and in the cache
                // loop, but their IDs still go to the provider update.
                if (comment == null)
                    continue;
                UserPointDirection? pointDirection = Auditings.ResolvePointChangeStatus(comment.AuditingStatus, auditingStatus);
                if (pointDirection != null)
                    VoteEvents.AfterPointChangeOfVoteComment(comment, ObjectState.Create, pointDirection.Value);
            }

            // The whole ID list is updated in a single provider call, between the point pass and
            // the cache pass.
            VoteDataProvider.Instance().UpdateCommentAuditingStatus(commentIDs, auditingStatus);

            // Refreshes each cached copy with the new status, so later GetComment calls do not
            // return the old one.
            foreach (int commentID in commentIDs)
            {
                VoteComment vcomment = GetComment(commentID, true);
                if (vcomment == null)
                    continue;
                vcomment.AuditingStatus = auditingStatus;
                CacheRepository.AddOrReplace(GetCacheKey_SingleVoteComment(commentID), vcomment, CachingExpirationTypes.UserDefinedDataSource);
            }
        }

        /// <summary>
        /// 删除VoteComment对象
        /// </summary>
        /// <param name="commentID">自增列评论ID</param>
        public static void DeleteComment(int commentID)
        {
            // Read straight from the provider, bypassing the cache. Nothing happens when either
            // the comment or its thread cannot be found.
            VoteComment comment = VoteDataProvider.Instance().GetVoteComment(commentID);
            if (comment != null)
            {
                VoteThread thread = VoteThreads.GetThread(comment.ThreadID, true);
                if (thread != null)
                {
                    VoteEvents.BeforeVoteCommentChange(comment, thread, ObjectState.Delete);
                    // The provider needs the thread ID along with the comment ID.
                    VoteDataProvider.Instance().DeleteComment(commentID, thread.ThreadID);
                    VoteEvents.AfterVoteCommentChange(comment, thread, ObjectState.Delete);
                    // Points are reversed only for comments in the approved or again status.
                    if (comment.AuditingStatus == AuditingStatuses.Again || comment.AuditingStatus == AuditingStatuses.UnAudited_PublicAccessible)
                        VoteEvents.AfterPointChangeOfVoteComment(comment, ObjectState.Delete, UserPointDirection.Decrease);

                    // The deleted comment is kept in the cache with the deleted flag set rather
                    // than removed. GetComment then returns null for it without going back to the
                    // store.
                    comment.IsDeletedInDataBase = true;
                    CacheRepository.MarkDeletion(GetCacheKey_SingleVoteComment(commentID), comment, CachingExpirationTypes.UserDefinedDataSource);
                }
            }
        }

        /// <summary>
        /// 批量删除VoteComment对象
        /// </summary>
        /// <param name="commentIDs">自增列评论ID</param>
        public static void DeleteComments(List<int> commentIDs)
        {
            // Each ID is deleted separately, with its own lookups, events and cache update, so an
            // earlier deletion is not undone if a later one throws.
            foreach (int id in commentIDs)
                DeleteComment(id);
        }

        /// <summary>
        /// 根据自增列ID获得评论
        /// </summary>
        /// <param name="commentID">自增列评论ID</param>
        /// <returns>评论对象,如果为null则没有找到</returns>
        public static VoteComment GetComment(int commentID, bool isRealTime)
        {
            // Cache first (isRealTime selects the real-time lookup), then the provider. Whatever
            // the provider returns is added to the cache under the same key.
            string cachekey = GetCacheKey_SingleVoteComment(commentID);
            VoteComment comment = CacheRepository.Get(cachekey, isRealTime) as VoteComment;
            if (comment == null)
            {
                comment = VoteDataProvider.Instance().GetVoteComment(commentID);
                CacheRepository.Add(cachekey, comment, CachingExpirationTypes.UserDefinedDataSource);
            }
            // A comment flagged as deleted by DeleteComment is reported as not found.
            if (comment == null || comment.IsDeletedInDataBase)
                return null;
            else
                return comment;
        }

        /// <summary>
        /// 获得一组评论的列表
        /// </summary>
        /// <param name="threadID">话题ID</param>
        /// <param name="pageIndex">页码</param>
        /// <returns>一组评论</returns>
        public static PagingDataSet<VoteComment> GetCommentsOfThread(int threadID, int pageIndex, bool entityIsRealTime)
        {
            // Pages up to CacheablePageCount come from one cached block of pageSize *
            // CacheablePageCount IDs. For example, with 10 per page and 5 cacheable pages, a 50-ID
            // block is loaded as page 1, and page 3 is sliced from it by GetPagingIDs. Pages
            // beyond that query the provider for just that page, uncached.
            int pageSize = VoteConfiguration.Instance().CommentsPerPage;
            int cacheablePageCount = VoteConfiguration.Instance().CacheablePageCount;
            List<int> commentIDs;
            BlockPagingID ids = null;
            if (pageIndex <= cacheablePageCount)
            {
                string cachekey = GetCacheKey_CommentIDsOfThread(threadID);
                ids = CacheRepository.Get(cachekey, true) as BlockPagingID;
                if (ids == null)
                {
                    // Only statuses that the Vote application allows for public display are
                    // fetched, capped at PrimaryMaxRecords.
                    ids = VoteDataProvider.Instance().GetVoteCommentIDsOfThread(Applications.GetApplication(ApplicationIDs.Instance().Vote()).AuditingStatusForPublicDisplay, VoteConfiguration.Instance().PrimaryMaxRecords, pageSize * cacheablePageCount, 1, threadID);
                    CacheRepository.Add(cachekey, ids, CachingExpirationTypes.ObjectData);
                }
                commentIDs = ids.GetPagingIDs(pageSize, pageIndex);
            }
            else
            {
                // TotalRecords for the result is taken from whichever block was used, cached or
                // per-page.
                ids = VoteDataProvider.Instance().GetVoteCommentIDsOfThread(Applications.GetApplication(ApplicationIDs.Instance().Vote()).AuditingStatusForPublicDisplay, VoteConfiguration.Instance().PrimaryMaxRecords, pageSize, pageIndex, threadID);
                commentIDs = ids.GetAll();
            }
            // entityIsRealTime is passed on to GetComment for every ID.
            IList<VoteComment> comments = PopulateVoteCommentsFromIDs(commentIDs, entityIsRealTime);
            return new PagingDataSet<VoteComment>(comments) { PageIndex = pageIndex, PageSize = pageSize, TotalRecords = ids.TotalRecords };
        }

        /// <summary>
        /// 获得话题拥有者的最新评论列表
        /// </summary>
        /// <param name="threadOwnerID">话题拥有者ID</param>
        /// <param name="topNumber">获取前几条记录</param>
        /// <returns>一组评论</returns>
        public static IList<VoteComment> GetTopRecentComments(int threadOwnerID, int topNumber)
        {
            // This key is built inline rather than by a helper, and the block is read with the
            // non-real-time lookup. CreateComment does not prepend to it.
            string cachekey = "TopVoteComments:" + threadOwnerID;
            BlockPagingID ids = CacheRepository.Get(cachekey, false) as BlockPagingID;
            if (ids == null)
            {
                // The block holds one page of CommentsPerPage IDs capped at SecondaryMaxRecords,
                // and GetTopIDs takes topNumber from that page.
                ids = VoteDataProvider.Instance().GetVoteCommentIDs(threadOwnerID, Applications.GetApplication(ApplicationIDs.Instance().Vote()).AuditingStatusForPublicDisplay, VoteConfiguration.Instance().SecondaryMaxRecords, VoteConfiguration.Instance().CommentsPerPage, 1);
                CacheRepository.Add(cachekey, ids, CachingExpirationTypes.ObjectData);
            }
            return PopulateVoteCommentsFromIDs(ids.GetTopIDs(topNumber), false);
        }

        /// <summary>
        /// 获得发送目标所有评论的列表
        /// </summary>
        /// <returns>一组评论</returns>
        public static PagingDataSet<VoteComment> GetComments(int threadOwnerID, int pageIndex)
        {
            // Same two-tier paging as GetCommentsOfThread, but across all threads of one owner and
            // with comments read non-real-time. CreateComment does not insert into this owner
            // block.
            int cacheablePageCount = VoteConfiguration.Instance().CacheablePageCount;
            int pageSize = VoteConfiguration.Instance().CommentsPerPage;
            List<int> commentIDs;
            BlockPagingID ids = null;
            if (pageIndex <= cacheablePageCount)
            {
                string cachekey = GetCacheKey_CommentIDsOfThreadOwnerID(threadOwnerID);
                ids = CacheRepository.Get(cachekey, true) as BlockPagingID;
                if (ids == null)
                {
                    ids = VoteDataProvider.Instance().GetVoteCommentIDs(threadOwnerID, Applications.GetApplication(ApplicationIDs.Instance().Vote()).AuditingStatusForPublicDisplay, VoteConfiguration.Instance().PrimaryMaxRecords, pageSize *cacheablePageCount, 1);
                    CacheRepository.Add(cachekey, ids, CachingExpirationTypes.ObjectData);
                }
                commentIDs = ids.GetPagingIDs(pageSize, pageIndex);
            }
            else
            {
                ids = VoteDataProvider.Instance().GetVoteCommentIDs(threadOwnerID, Applications.GetApplication(ApplicationIDs.Instance().Vote()).AuditingStatusForPublicDisplay, VoteConfiguration.Instance().PrimaryMaxRecords, pageSize, pageIndex);
                commentIDs = ids.GetAll();
            }
            IList<VoteComment> comments = PopulateVoteCommentsFromIDs(commentIDs, false);
            return new PagingDataSet<VoteComment>(comments) { PageIndex = pageIndex, PageSize = pageSize, TotalRecords = ids.TotalRecords };
        }

        /// <summary>
        /// 获取VoteComment对象列表
        /// </summary>
        /// <param name="presentAreaID">当前区域ID</param>
        /// <param name="ownerID">话题拥有者(被访问的用户)ID</param>
        /// <param name="userID">留言者的用户ID</param>
        /// <param name="bodyKeywords">评论内容中包含的关键字</param>
        /// <param name="auditingStatusForDisplay">要显示的审核状态</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="pageIndex">当前页码</param>
        /// <returns>分页数据集</returns>
        public static PagingDataSet<VoteComment> GetCommentsForAdmin(int presentAreaID, int? ownerID, int userID, string bodyKeywords, AuditingStatusesForDisplay? auditingStatusForDisplay, int pageSize, int pageIndex)
        {
            // Admin queries are never cached at the ID level. Every call goes to the provider with
            // the filters, and comments are read real-time.
            BlockPagingID ids = VoteDataProvider.Instance().GetVoteCommentIDsForAdmin(presentAreaID, ownerID, userID, bodyKeywords, auditingStatusForDisplay, VoteConfiguration.Instance().PrimaryMaxRecords, pageSize, pageIndex);
            IList<VoteComment> comments = PopulateVoteCommentsFromIDs(ids.GetAll(), true);
            return new PagingDataSet<VoteComment>(comments) { PageIndex = pageIndex, PageSize = pageSize, TotalRecords = ids.TotalRecords };
        }

        #endregion

        /// <summary>
        /// Keeps the order of the ID list and drops IDs whose comment is missing or deleted. A page
        /// can therefore hold fewer than pageSize items while TotalRecords stays unchanged.
        /// </summary>
        private static IList<VoteComment> PopulateVoteCommentsFromIDs(List<int> voteCommentIDs, bool isRealTime)
        {
            IList<VoteComment> comments = new List<VoteComment>();
            VoteComment comment;
            foreach (int id in voteCommentIDs)
            {
                comment = GetComment(id, isRealTime);
                if (comment != null)
                    comments.Add(comment);
            }
            return comments;
        }

        // VoteComment:C-{0}, VoteCommentID
        private static string GetCacheKey_SingleVoteComment(int commentID)
        {
            return "VoteComment:C-" + commentID.ToString();
        }

        // VoteComments:O-{0}, ThreadOwnerID
        private static string GetCacheKey_CommentIDsOfThreadOwnerID(int threadOwnerID)
        {
            return "VoteComments:O-" + threadOwnerID.ToString();
        }

        /// <summary>
        /// CreateComment and GetCommentsOfThread must both use this key so that prepended IDs land
        /// in the block that paging reads.
        /// </summary>
        private static string GetCacheKey_CommentIDsOfThread(int threadID)
        {
            return "VoteCommentsOfThread:" + threadID.ToString();
        }
    }
}
