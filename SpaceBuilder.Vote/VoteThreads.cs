using SpaceBuilder.Caching;

namespace SpaceBuilder.Vote
{
    /// <summary>
    /// Reads votes through VoteDataProvider and caches each one by its ID.
    /// </summary>
    public static class VoteThreads
    {
        /// <summary>
        /// The vote with its options, or null. isRealTime takes a cached copy only while it is
        /// fresh.
        /// </summary>
        public static VoteThread GetThread(int threadID, bool isRealTime)
        {
            string cacheKey = "VoteThread:T-" + threadID;
            VoteThread thread = CacheRepository.Get(cacheKey, isRealTime) as VoteThread;
            if (thread == null)
            {
                thread = VoteDataProvider.Instance().GetThread(threadID);
                CacheRepository.Add(cacheKey, thread, CachingExpirationTypes.UserDefinedDataSource);
            }
            return thread;
        }
    }
}
