using System.Collections.Generic;
using SpaceBuilder.Caching;
using SpaceBuilder.Common;

namespace SpaceBuilder.Share
{
    /// <summary>
    /// Members' own shares, read through ShareDataProvider and cached by ID.
    /// </summary>
    public static class UserShareThreads
    {
        /// <summary>
        /// The member's share, or null when none has this ID or it was deleted. isRealTime takes a
        /// cached copy only while it is fresh.
        /// </summary>
        public static UserShareThread GetThread(int userThreadID, bool isRealTime)
        {
            string cacheKey = GetCacheKey_UserShareThread(userThreadID);
            UserShareThread thread = CacheRepository.Get(cacheKey, isRealTime) as UserShareThread;
            if (thread == null)
            {
                thread = ShareDataProvider.Instance().GetUserShareThread(userThreadID);
                CacheRepository.Add(cacheKey, thread, CachingExpirationTypes.SingleObject);
            }
            else if (thread.IsDeletedInDataBase)
                return null;

            return thread;
        }

        /// <summary>
        /// Deletes every share of the member, and drops them and his unfiltered listing from the
        /// cache.
        /// </summary>
        public static void DeleteUser(int userID)
        {
            Dictionary<int, int> userThreadIDs = ShareDataProvider.Instance().GetThreadID2UserThreadIDDictionaryOfUser(userID);
            foreach (KeyValuePair<int, int> pair in userThreadIDs)
            {
                ShareDataProvider.Instance().DeleteUserShareThread(pair.Key, pair.Value);
                CacheRepository.Remove(GetCacheKey_UserShareThread(pair.Value));
            }
            CacheRepository.Remove(GetCacheKey_MyUserShareThreadIDs(userID, null, null, string.Empty));
        }

        /// <summary>
        /// The cache key of a member's listing of his shares under these filters.
        /// </summary>
        public static string GetCacheKey_MyUserShareThreadIDs(int ownerUserID, MediaTypes? mediaType, int? applicationID, string tagName)
        {
            return string.Format("MyUserShareThreadIDs:{0}:M-{1}:A-{2}:T-{3}", ownerUserID, mediaType, applicationID, tagName);
        }

        private static string GetCacheKey_UserShareThread(int userThreadID)
        {
            return "UserShareThread:" + userThreadID;
        }
    }
}
