/*
 * Manages photo comments by writing through PhotoDataProvider and then patching the cache rather
 * than clearing it. Three kinds of cache entry are shared by the methods: one per comment, an ID
 * list per thread, and an ID list per owner and approval status. Writes raise PhotoEvents before
 * and after the store call, and raise a points event when a comment's auditing status earns or
 * removes points. Queries take the first CacheablePageCount pages from a cached ID block and later
 * pages straight from the store. Each ID is then loaded through Get, which drops comments that are
 * missing, flagged deleted or of the wrong approval state.
 */
using System.Collections.Generic;

using SpaceBuilder.Common;
using SpaceBuilder.Caching;

namespace SpaceBuilder.Photo
{
    /// <summary>
    /// 照片评论
    /// </summary>
    public static class PhotoComments
    {
        /// <summary>
        /// Key for the cached ID list of one thread's comments; for example, thread 42 gives
        /// "PhotoThreadComments:42". Create and GetCommentsOfThread both use it.
        /// </summary>
        private static string GetCacheKey_CommentsOfThread(int threadID)
        {
            return "PhotoThreadComments:" + threadID;
        }

        /// <summary>
        /// Key for one cached comment; for example, post 7 gives "PhotoComment:7".
        /// </summary>
        private static string GetCacheKey_SingleComment(int postID)
        {
            return "PhotoComment:" + postID;
        }

        /// <summary>
        /// A null status contributes an empty "A" value, so the unfiltered owner list is cached
        /// apart from the Approved and UnApproved lists.
        /// </summary>
        private static string GetCacheKey_MyPhotoComments(int ownerUserID, ApprovalStatuses? approvalStatus)
        {
            return CacheKeyGenerator.Generate("MyPhotoComments", new Dictionary<string, string>() { { "O", ownerUserID.ToString() }, { "A", approvalStatus.ToString() } });
        }

        #region Business Rule 写入

        //创建一个评论
        public static PhotoComment Create(PhotoComment comment)
        {
            PhotoThread thread = PhotoThreads.GetThread(comment.ThreadID, null, true);

            // Stays null when the comment is held for auditing, so no points event fires below;
            // only the publicly visible branch awards points on creation.
            UserPointDirection? direction = null;

            if (Auditings.NeedAuditing(comment.UserID, AuditingItemKeys.Instance().PhotoComment(), AuditingStrictDegrees.StrictUser))
            {
                comment.AuditingStatus = AuditingStatuses.Unaudited;
            }
            else
            {
                comment.AuditingStatus = AuditingStatuses.UnAudited_PublicAccessible;
                direction = UserPointDirection.Increase;
            }

            // The events bracket the store write, and the cache steps below read comment.PostID
            // only after CreateComment has run.
            PhotoEvents.BeforePhotoPostChange(comment, ObjectState.Create);

            PhotoDataProvider.Instance().CreateComment(comment);

            PhotoEvents.AfterPhotoPostChange(comment, ObjectState.Create);

            // Only comments inside the photo application's allowed scope join the thread list, and
            // only when that list is already cached. If it is not cached, the next
            // GetCommentsOfThread rebuilds it from the store. InsertIntoFirst puts the new ID at
            // the head of the list.
            if (Auditings.IsInAllowScope(comment.AuditingStatus, ApplicationIDs.Instance().Photo()))
            {
                string cacheKey_CommentsOfThread = GetCacheKey_CommentsOfThread(comment.ThreadID);
                BlockPagingID items = CacheRepository.Get(cacheKey_CommentsOfThread, true) as BlockPagingID;
                if (items != null)
                {
                    items.InsertIntoFirst(comment.PostID);
                    CacheRepository.AddOrReplace(cacheKey_CommentsOfThread, items, CachingExpirationTypes.UsualObjectCollection);
                }
            }

            // Caching the new comment lets Get serve it without reading the store.
            CacheRepository.Add(GetCacheKey_SingleComment(comment.PostID), comment, CachingExpirationTypes.UsualSingleObject);

            // Points are awarded last, after the store and caches hold the comment.
            if (direction.HasValue)
                PhotoEvents.AfterPointChangeOfPhotoComment(comment, ObjectState.Create, direction.Value);

            return comment;
        }

        // Delete a comment   
        public static void Delete(int postID)
        {
            // This is a real-time read, so an unknown or already-deleted post ID makes Delete do
            // nothing.
            PhotoComment comment = PhotoComments.Get(postID, null, true);
            if (comment != null)
            {
                PhotoEvents.BeforePhotoPostChange(comment, ObjectState.Delete);

                PhotoDataProvider.Instance().DeleteComment(postID);

                PhotoEvents.AfterPhotoPostChange(comment, ObjectState.Delete);

                // Only Again or UnAudited_PublicAccessible comments earned points, so only those have
                // points taken back.
                if(comment.AuditingStatus == AuditingStatuses.Again || comment.AuditingStatus == AuditingStatuses.UnAudited_PublicAccessible)
                    PhotoEvents.AfterPointChangeOfPhotoComment(comment, ObjectState.Delete, UserPointDirection.Decrease);

                // Cached ID lists still hold this ID. The flag makes Get return null for it, so
                // PopulatePhotoCommentsFromIDs leaves it off later pages.
                comment.IsDeletedInDataBase = true;
                CacheRepository.MarkDeletion(GetCacheKey_SingleComment(comment.PostID), comment, CachingExpirationTypes.UsualSingleObject);
            }
        }

        // Delete a list of comments
        public static void Deletes(List<int> postIDs)
        {
            // Each ID goes through Delete separately, with its own events and points change.
            foreach (int id in postIDs)
            {
                PhotoComments.Delete(id);
            }
        }

        public static void Approve(int ownerUserID, List<int> postIDs, bool isApproved)
        {
            // The store is updated for the whole list before any cache work.
            PhotoDataProvider.Instance().ApproveComments(postIDs, isApproved);

            if (postIDs != null && postIDs.Count > 0)
            {
                PhotoComment comment;

                foreach (int id in postIDs)
                {
                    // Passing null for isApproved fetches the comment whatever its current
                    // approval flag.
                    comment = PhotoComments.Get(id, null, true);

                    if (comment != null)
                    {
                        comment.IsApproved = isApproved;
                        CacheRepository.AddOrReplace(GetCacheKey_SingleComment(id), comment, CachingExpirationTypes.UsualSingleObject);
                    }
                }

                // An owner ID of 0 or less skips the per-owner lists. Otherwise the IDs move
                // between that owner's two lists: approving [5, 7] unions both into Approved and
                // removes them from UnApproved, and disapproving does the reverse. The list cached
                // under a null status is left as it is.
                if (ownerUserID > 0)
                {
                    BlockPagingID approvedIDs = GetMyPhotoCommentsBlockID(ownerUserID, ApprovalStatuses.Approved);
                    if (approvedIDs != null)
                    {
                        if (isApproved)
                            approvedIDs.UnionIDs(postIDs);
                        else
                            approvedIDs.ExceptIDs(postIDs);

                        CacheRepository.AddOrReplace(GetCacheKey_MyPhotoComments(ownerUserID, ApprovalStatuses.Approved), approvedIDs, CachingExpirationTypes.UsualObjectCollection);
                    }

                    BlockPagingID unapprovedIDs = GetMyPhotoCommentsBlockID(ownerUserID, ApprovalStatuses.UnApproved);
                    if (unapprovedIDs != null)
                    {
                        if (!isApproved)
                            unapprovedIDs.UnionIDs(postIDs);
                        else
                            unapprovedIDs.ExceptIDs(postIDs);

                        CacheRepository.AddOrReplace(GetCacheKey_MyPhotoComments(ownerUserID, ApprovalStatuses.UnApproved), unapprovedIDs, CachingExpirationTypes.UsualObjectCollection);
                    }
                }
            }
        }

        public static void UpdateAuditingStatus(List<int> postIDs, AuditingStatuses auditingStatus)
        {
            PhotoComment comment;

            // Points events fire per comment, from its current status to the new one, before the
            // store is updated.
            foreach (int postID in postIDs)
            {
                comment = PhotoComments.Get(postID, null, true);

                if (comment != null)
                {
                    UserPointDirection? direction = Auditings.ResolvePointChangeStatus(comment.AuditingStatus, auditingStatus);

                    if (direction.HasValue)
                        PhotoEvents.AfterPointChangeOfPhotoComment(comment, ObjectState.Update, direction.Value);
                }
            }

            // After the store update for all IDs, the second loop writes the new status into each
            // cached comment, so Get no longer returns the old status.
            PhotoDataProvider.Instance().UpdateCommentAuditingStatus(postIDs, auditingStatus);

            foreach (int postID in postIDs)
            {
                comment = PhotoComments.Get(postID, null, true);

                if (comment != null)
                {
                    comment.AuditingStatus = auditingStatus;
                    CacheRepository.AddOrReplace(GetCacheKey_SingleComment(comment.PostID), comment, CachingExpirationTypes.UsualSingleObject);
                }
            }
        }

        #endregion Business Rule 写入

        #region Business Rule Query

        public static PhotoComment Get(int postID, bool? isApproved, bool isRealTime)
        {
            string cacheKey = GetCacheKey_SingleComment(postID);

            // On a cache miss, the store result is passed to CacheRepository.Add even when it is
            // null.
            PhotoComment item = CacheRepository.Get(cacheKey, isRealTime) as PhotoComment;
            if (item == null)
            {
                item = PhotoDataProvider.Instance().GetComment(postID);
                CacheRepository.Add(cacheKey, item, CachingExpirationTypes.UsualSingleObject);
            }

            // With no isApproved value the approval check is skipped; with a value, a comment
            // whose flag differs yields null.
            if (item == null || item.IsDeletedInDataBase)
                return null;
            else if (isApproved.HasValue && item.IsApproved != isApproved.Value)
                return null;

            return item;
        }

        //主题内帖子
        public static PagingDataSet<PhotoComment> GetCommentsOfThread(int threadID, int pageIndex, bool entityIsRealTime = true)
        {
            string key = GetCacheKey_CommentsOfThread(threadID);

            int itemsPerPage = PhotoConfiguration.Instance().CommentsPerPage;
            int cacheablePageCount = PhotoConfiguration.Instance().CacheablePageCount;

            List<int> ids;
            BlockPagingID items = null;
            // With 10 comments per page and 5 cacheable pages, the cached block is page 1 of size
            // 50 from the store. Page 3 then takes positions 21 to 30 from that block, while page
            // 6 asks the store for page 6 of size 10.
            if (pageIndex <= cacheablePageCount)
            {
                items = CacheRepository.Get(key, entityIsRealTime) as BlockPagingID;
                if (items == null)
                {
                    items = PhotoDataProvider.Instance().GetPhotoCommentIDsOfThread(Applications.GetApplication(ApplicationIDs.Instance().Photo()).AuditingStatusForPublicDisplay, PhotoConfiguration.Instance().PrimaryMaxRecords, itemsPerPage * cacheablePageCount, 1, threadID);
                    CacheRepository.Add(key, items, CachingExpirationTypes.UsualObjectCollection);
                }

                ids = items.GetPagingIDs(itemsPerPage, pageIndex);
            }
            else
            {
                items = PhotoDataProvider.Instance().GetPhotoCommentIDsOfThread(Applications.GetApplication(ApplicationIDs.Instance().Photo()).AuditingStatusForPublicDisplay, PhotoConfiguration.Instance().PrimaryMaxRecords, itemsPerPage, pageIndex, threadID);
                ids = items.GetAll();
            }

            IList<PhotoComment> comments = PopulatePhotoCommentsFromIDs(ids, entityIsRealTime);

            // TotalRecords comes from the ID block, not from the comments actually loaded, so it
            // is unchanged when some IDs were dropped.
            return new PagingDataSet<PhotoComment>(comments) 
            { 
                PageIndex = pageIndex,
                PageSize = itemsPerPage,
                TotalRecords = items.TotalRecords
            };
        }

        /// <summary>
        /// Uses the same paging scheme as GetCommentsOfThread, but the cached block belongs to an
        /// owner and approval status, and comments are always read real-time.
        /// </summary>
        public static PagingDataSet<PhotoComment> GetMyComments(int ownerUserID, ApprovalStatuses? approvalStatus, int pageIndex)
        {
            int itemsPerPage = PhotoConfiguration.Instance().CommentsPerPage;
            int cacheablePageCount = PhotoConfiguration.Instance().CacheablePageCount;

            List<int> ids;
            BlockPagingID items = null;
            if (pageIndex <= cacheablePageCount)
            {
                items = GetMyPhotoCommentsBlockID(ownerUserID, approvalStatus);

                ids = items.GetPagingIDs(itemsPerPage, pageIndex);
            }
            else
            {
                items = PhotoDataProvider.Instance().GetPhotoCommentIDs(ownerUserID, approvalStatus, Applications.GetApplication(ApplicationIDs.Instance().Photo()).AuditingStatusForPublicDisplay, true, PhotoConfiguration.Instance().PrimaryMaxRecords, itemsPerPage, pageIndex);
                ids = items.GetAll();
            }

            IList<PhotoComment> comments = PopulatePhotoCommentsFromIDs(ids, true);

            return new PagingDataSet<PhotoComment>(comments)
            {
                PageIndex = pageIndex,
                PageSize = itemsPerPage,
                TotalRecords = items.TotalRecords
            };
        }

        public static PagingDataSet<PhotoComment> GetCommentsForAdmin(int pageSize, int pageIndex, AuditingStatusesForDisplay? auditingStatusForDisplay, int? userID, string bodyKeywords)
        {
            // Nothing is cached here: each call queries the store with the given page size and
            // filters, then loads the comments real-time.
            BlockPagingID items = PhotoDataProvider.Instance().GetPhotoCommentIDsForAdmin(PhotoConfiguration.Instance().PrimaryMaxRecords, pageSize, pageIndex, auditingStatusForDisplay, userID, bodyKeywords);

            IList<PhotoComment> comments = PopulatePhotoCommentsFromIDs(items.GetAll());

            return new PagingDataSet<PhotoComment>(comments)
            {
                PageIndex = pageIndex,
                PageSize = pageSize,
                TotalRecords = items.TotalRecords
            };
        }

        /// <summary>
        /// Keeps the order of the ID list and skips IDs for which Get returns null, so a page can
        /// hold fewer items than its page size.
        /// </summary>
        private static IList<PhotoComment> PopulatePhotoCommentsFromIDs(List<int> photoCommentIDs, bool isRealTime = true)
        {
            IList<PhotoComment> comments = new List<PhotoComment>();
            PhotoComment comment;

            foreach (int id in photoCommentIDs)
            {
                comment = PhotoComments.Get(id, null, isRealTime);
                if (comment != null)
                    comments.Add(comment);
            }

            return comments;
        }

        private static BlockPagingID GetMyPhotoCommentsBlockID(int ownerUserID, ApprovalStatuses? approvalStatus)
        {
            int cacheablePageCount = PhotoConfiguration.Instance().CacheablePageCount;
            int itemsPerPage = PhotoConfiguration.Instance().CommentsPerPage;

            // On a miss, the block is filled with the first CommentsPerPage × CacheablePageCount
            // IDs and cached. Approve edits this same list, and GetMyComments pages through it.
            string key = GetCacheKey_MyPhotoComments(ownerUserID, approvalStatus);

            BlockPagingID items = CacheRepository.Get(key, true) as BlockPagingID;
            if (items == null)
            {
                items = PhotoDataProvider.Instance().GetPhotoCommentIDs(ownerUserID, approvalStatus, Applications.GetApplication(ApplicationIDs.Instance().Photo()).AuditingStatusForPublicDisplay, true, PhotoConfiguration.Instance().PrimaryMaxRecords, itemsPerPage * cacheablePageCount, 1);
                CacheRepository.Add(key, items, CachingExpirationTypes.UsualObjectCollection);
            }

            return items;
        }
        #endregion Business Rule Query
    }
}
