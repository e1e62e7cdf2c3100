using SpaceBuilder.Caching;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The gifts members can exchange their points for. Gifts read the cache first and, on a
    /// miss, load from ServiceDataProvider.
    /// </summary>
    public static class ConvertibleGifts
    {
        /// <summary>
        /// The file storage provider that keeps the gifts' images.
        /// </summary>
        public static readonly string StorageProviderName = "ConvertibleGiftStorage";

        /// <summary>
        /// Null for an unknown or deleted gift.
        /// </summary>
        public static ConvertibleGift GetGift(int giftID, bool isRealTime)
        {
            string cacheKey = GetCacheKey_Gift(giftID);
            ConvertibleGift gift = CacheRepository.Get(cacheKey, isRealTime) as ConvertibleGift;
            if (gift == null)
            {
                gift = ServiceDataProvider.Instance().GetGift(giftID);
                CacheRepository.Add(cacheKey, gift, CachingExpirationTypes.SingleObject);
            }
            return gift == null ? null : gift.IsDeletedInDataBase ? null : gift;
        }

        private static string GetCacheKey_Gift(int giftID)
        {
            return string.Format("ConvertibleGift:{0}", giftID);
        }
    }
}
