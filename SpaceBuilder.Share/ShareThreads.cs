using SpaceBuilder.Caching;

namespace SpaceBuilder.Share
{
    /// <summary>
    /// The site's shares (one per shared URL), read through ShareDataProvider and cached by ID.
    /// </summary>
    public static class ShareThreads
    {
        /// <summary>
        /// The share, or null when none has this ID or it was deleted. isRealTime takes a cached
        /// copy only while it is fresh.
        /// </summary>
        public static ShareThread GetThread(int threadID, bool isRealTime)
        {
            string cacheKey = "ShareThread:" + threadID;
            ShareThread thread = CacheRepository.Get(cacheKey, isRealTime) as ShareThread;
            if (thread == null)
            {
                thread = ShareDataProvider.Instance().GetShareThread(threadID);
                CacheRepository.Add(cacheKey, thread, CachingExpirationTypes.SingleObject);
            }
            else if (thread.IsDeletedInDataBase)
                return null;

            return thread;
        }
    }
}
