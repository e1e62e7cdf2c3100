/*
 * Records gift exchanges and serves them as pages, keeping recent records cached for each query.
 * CreateRecord stores a record through the service data provider and books its price as a system
 * points trade. It then prepends the record to any cached lists it belongs to. Reads take pages 1
 * to 10 from one cached block of 200 records for each gift and user filter, and send later pages
 * straight to the provider. ConvertibleGiftExchangeRecord is the plain entity carried through
 * these calls.
 */
using System;
using System.Collections.Generic;
using SpaceBuilder.Common;
using SpaceBuilder.Caching;

namespace SpaceBuilder.Common
{
    public static class ConvertibleGiftExchangeRecords
    {
        private static readonly int MaxRecords = 10000;
        private static readonly int PageSize = 20;
        private static readonly int CacheablePageCount = 10;

        public static void CreateRecord(ConvertibleGiftExchangeRecord record)
        {
            ServiceDataProvider.Instance().CreateConvertibleGiftExchangeRecord(record);
            // The trade title stays empty when the gift can't be found. Otherwise it states the
            // count and the gift subject.
            string title = string.Empty;
            ConvertibleGift gift = ConvertibleGifts.GetGift(record.GiftID, false);
            if (gift != null)
            {
                title = string.Format("售出{0}件{1}礼品", record.TotalCount, gift.Subject);
            }
            Points.ChanageSystemTradePoints(record.Price, "礼品兑换", title);
            BlockPagingData<ConvertibleGiftExchangeRecord> brecords = null;

            // Only the all-records, this-user and this-gift lists are patched, and only when they
            // are cached. A list that is not cached is loaded from the provider on its next read.
            List<string> cacheKeys = new List<string>();
            cacheKeys.Add(GetCacheKey_Records(null, null));
            cacheKeys.Add(GetCacheKey_Records(null, record.UserID));
            cacheKeys.Add(GetCacheKey_Records(record.GiftID, null));

            foreach (string cacheKey in cacheKeys)
            {
                brecords = CacheRepository.Get(cacheKey, true) as BlockPagingData<ConvertibleGiftExchangeRecord>;
                if (brecords != null)
                {
                    brecords.InsertIntoFirst(record);
                    CacheRepository.AddOrReplace(cacheKey, brecords, CachingExpirationTypes.Immutable);
                }
            }
        }

        public static IList<ConvertibleGiftExchangeRecord> GetLatestRecords(int topNumber)
        {
            BlockPagingData<ConvertibleGiftExchangeRecord> records = GetRecordsBlockPagingData(null, null);
            return records.GetTopDatas(topNumber);
        }

        public static PagingDataSet<ConvertibleGiftExchangeRecord> GetRecords(int? giftID, int? userID, int pageIndex)
        {
            BlockPagingData<ConvertibleGiftExchangeRecord> bpd = null;
            IList<ConvertibleGiftExchangeRecord> records = null;
            // For example, pageIndex 3 reads page 3 at 20 per page from the cached 200-record
            // block, while pageIndex 11 asks the provider for that single page. An index of 0 or
            // below also takes the cached path.
            if (pageIndex <= CacheablePageCount)
            {
                bpd = GetRecordsBlockPagingData(giftID, userID);

                records = bpd.GetPagingDatas(PageSize, pageIndex);
            }
            else
            {
                bpd = ServiceDataProvider.Instance().GetConvertibleGiftExchangeRecords(giftID, userID, MaxRecords, PageSize, pageIndex);

                // GetAll returns whatever the provider sent back for this one page.
                records = bpd.GetAll();
            }
            // TotalRecords comes from whichever block served the page.
            return new PagingDataSet<ConvertibleGiftExchangeRecord>(records)
            {
                TotalRecords = bpd.TotalRecords,
                PageSize = PageSize,
                PageIndex = pageIndex
            };
        }

        /// <summary>
        /// On a cache miss this loads the first 10 pages as one block, 20 × 10 = 200 records. Lists
        /// for a positive user ID are cached UntilChanged and all others Immutable.
        /// </summary>
        private static BlockPagingData<ConvertibleGiftExchangeRecord> GetRecordsBlockPagingData(int? giftID, int? userID)
        {
            string cacheKey = GetCacheKey_Records(giftID, userID);
            BlockPagingData<ConvertibleGiftExchangeRecord> bpd = CacheRepository.Get(cacheKey, false) as BlockPagingData<ConvertibleGiftExchangeRecord>;
            if (bpd == null)
            {
                bpd = ServiceDataProvider.Instance().GetConvertibleGiftExchangeRecords(giftID, userID, MaxRecords, PageSize * CacheablePageCount, 1);
                CachingExpirationTypes expirationType = CachingExpirationTypes.Immutable;
                if (userID.HasValue && userID.Value > 0)
                    expirationType = CachingExpirationTypes.UntilChanged;
                CacheRepository.Add(cacheKey, bpd, expirationType);
            }
            return bpd;
        }

        /// <summary>
        /// A null part leaves its slot empty, so gift 5 with no user gives
        /// "CGiftRecords:GID-5:UID-". CreateRecord and the reads both build keys here, so their
        /// entries line up.
        /// </summary>
        private static string GetCacheKey_Records(int? giftID, int? userID)
        { return string.Format("CGiftRecords:GID-{0}:UID-{1}", giftID, userID); }
    }

    /// <summary>
    /// Plain data for one exchange: the gift, the user and display name, the price, the count and
    /// the creation time.
    /// </summary>
    public class ConvertibleGiftExchangeRecord : SPBEntity
    {
        private int _RecordID;
        private int _GiftID;
        private int _UserID;
        private string _UserDisplayName;
        private int _Price;
        private int _TotalCount;
        private DateTime _DateCreated;

        public int RecordID
        {
            get { return this._RecordID; }
            set { this._RecordID = value; }
        }

        public int GiftID
        {
            get { return this._GiftID; }
            set { this._GiftID = value; }
        }

        public int UserID
        {
            get { return this._UserID; }
            set { this._UserID = value; }
        }

        public string UserDisplayName
        {
            get { return this._UserDisplayName; }
            set { this._UserDisplayName = value; }
        }

        public int Price
        {
            get { return this._Price; }
            set { this._Price = value; }
        }

        public int TotalCount
        {
            get { return this._TotalCount; }
            set { this._TotalCount = value; }
        }

        public DateTime DateCreated
        {
            get { return this._DateCreated; }
            set { this._DateCreated = value; }
        }
    }
}
