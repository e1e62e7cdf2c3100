using System;
using System.Collections.Generic;
using System.Linq;
using SpaceBuilder.Caching;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Per-user notices. The first CachablePageCount pages are cached as one block per user, and
    /// later pages are fetched on every request.
    /// </summary>
    public static class InstationNotices
    {
        /// <summary>
        /// 最大记录数
        /// </summary>
        private static readonly int MaxRecords = 10000;
        /// <summary>
        /// 每页记录数
        /// </summary>
        private static int PageSize = 20;
        /// <summary>
        /// 最大可缓存页数
        /// </summary>
        private static int CachablePageCount = 5;

        /// <summary>
        /// The cache is patched only when the user's block is already cached, and the new record is
        /// inserted at its front. The cached unread count is dropped, so the next read counts anew.
        /// </summary>
        public static void CreateInstationNoticeRecord(InstationNoticeRecord record)
        {
            NoticeDataProvider.Instance().CreateInstationNoticeRecord(record);
            #region 更新缓存
            string key = GetCacheKey_InstationNoticeRecords(record.UserID);
            BlockPagingData<InstationNoticeRecord> recordBlock = CacheRepository.Get(key, true) as BlockPagingData<InstationNoticeRecord>;
            if (recordBlock != null)
            {
                recordBlock.InsertIntoFirst(record);
                CacheRepository.AddOrReplace(key, recordBlock, CachingExpirationTypes.UntilGotAndRemovedOrChanged);
            }
            CacheRepository.Remove(GetCacheKey_NoticeRecordCountOfNoRead(record.UserID));
            #endregion
        }

        public static void BatchSetIsRead(int userID, int pageIndex, IList<InstationNoticeRecord> noticeRecords)
        {
            NoticeDataProvider.Instance().BatchSetIsRead(userID, noticeRecords);
            #region 更新缓存
            string key = GetCacheKey_NoticeRecordCountOfNoRead(userID);
            int? noReadCount = CacheRepository.Get(key, true) as int?;
            if (noReadCount.HasValue)
            {
                // Counted before the cached page is marked read. Example: a cached count of 7 with
                // 3 unread records passed becomes 4.
                int unreadCount = noticeRecords.Where(n => !n.IsReaded).Count();
                noReadCount = noReadCount - unreadCount;
                CacheRepository.AddOrReplace(key, noReadCount,CachingExpirationTypes.UntilNextBulkUpdate);
            }

            key = GetCacheKey_InstationNoticeRecords(userID);
            BlockPagingData<InstationNoticeRecord> recordBlock = CacheRepository.Get(key, true) as BlockPagingData<InstationNoticeRecord>;
            if (recordBlock != null)
            {
                // Marks every record on cached page pageIndex, not the passed list, so pageIndex
                // must be the page those records came from.
                recordBlock.GetPagingDatas(PageSize, pageIndex).ForEach(n => n.IsReaded = true);
                CacheRepository.AddOrReplace(key, recordBlock, CachingExpirationTypes.UntilGotAndRemovedOrChanged);
            }
            #endregion
        }

        /// <summary>
        /// 取得某个用户的未读提示数
        /// </summary>
        /// <returns></returns>
        public static int GetNoReadCount(int userID)
        {
            string key = GetCacheKey_NoticeRecordCountOfNoRead(userID);
            int? noReadCount = null;

            noReadCount = CacheRepository.Get(key, true) as int?;
            if (!noReadCount.HasValue)
            {
                noReadCount = NoticeDataProvider.Instance().GetNoReadCount(userID);
                CacheRepository.Add(key, noReadCount, CachingExpirationTypes.UntilNextBulkUpdate);
            }
            if (noReadCount.HasValue)
                return noReadCount.Value;
            else
                return 0;
        }

        public static PagingDataSet<InstationNoticeRecord> GetInstationNoticeRecords(int pageIndex, int userID)
        {
            BlockPagingData<InstationNoticeRecord> recordBlock = null;
            IList<InstationNoticeRecord> recordSet = null;
            // Pages 1 to 5 are cut from one cached block of the first 100 records (PageSize 20 ×
            // CachablePageCount 5). Page 6 onward is fetched on its own.
            if (pageIndex <= CachablePageCount)
            {
                string cachekey = GetCacheKey_InstationNoticeRecords(userID);
                recordBlock = CacheRepository.Get(cachekey, true) as BlockPagingData<InstationNoticeRecord>;
                if (recordBlock == null)
                {
                    recordBlock = NoticeDataProvider.Instance().GetInstationNoticeRecords(MaxRecords, PageSize * CachablePageCount, 1, userID);
                    CacheRepository.Add(cachekey, recordBlock, CachingExpirationTypes.UntilGotAndRemovedOrChanged);
                }
                recordSet = recordBlock.GetPagingDatas(PageSize, pageIndex);
            }
            else
            {
                recordBlock = NoticeDataProvider.Instance().GetInstationNoticeRecords(MaxRecords, PageSize, pageIndex, userID);
                recordSet = recordBlock.GetAll();
            }
            // TotalRecords comes from whichever block was used, cached or freshly fetched.
            return new PagingDataSet<InstationNoticeRecord>(recordSet) { PageIndex = pageIndex, PageSize = PageSize, TotalRecords = recordBlock.TotalRecords };
        }

        private static string GetCacheKey_InstationNoticeRecords(int userID)
        {
            return string.Concat("In-NoticeRecords:{0}", userID);
        }

        private static string GetCacheKey_NoticeRecordCountOfNoRead(int userID)
        {
            return "NoticeRecordCountOfNoRead:" + userID;
        }
    }
}
