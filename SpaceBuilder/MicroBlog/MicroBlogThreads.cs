using SpaceBuilder.Caching;

namespace SpaceBuilder.MicroBlog
{
    /// <summary>
    /// Reads posts through MicroBlogDataProvider and caches each one by its ID.
    /// </summary>
    public static class MicroBlogThreads
    {
        /// <summary>
        /// The post, or null. isRealTime takes a cached copy only while it is fresh.
        /// </summary>
        public static MicroBlogThread GetThread(int threadID, bool isRealTime)
        {
            string cacheKey = "MicroBlogThread:" + threadID;
            MicroBlogThread thread = CacheRepository.Get(cacheKey, isRealTime) as MicroBlogThread;
            if (thread == null)
            {
                thread = MicroBlogDataProvider.Instance().GetThread(threadID);
                CacheRepository.Add(cacheKey, thread, CachingExpirationTypes.SingleObject);
            }
            return thread;
        }
    }
}
