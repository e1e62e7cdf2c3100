using SpaceBuilder.Caching;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Reads users through UserDataProvider and caches each one by its ID.
    /// </summary>
    public static class Users
    {
        /// <summary>
        /// The user, or null when no user has this ID. isRealTime takes a cached copy only while
        /// it is fresh.
        /// </summary>
        public static User GetUser(int userID, bool isRealTime)
        {
            string cacheKey = GetCacheKey_User(userID);
            User user = CacheRepository.Get(cacheKey, isRealTime) as User;
            if (user == null)
            {
                user = UserDataProvider.Instance().GetUser(userID);
                CacheRepository.Add(cacheKey, user, CachingExpirationTypes.SingleObject);
            }
            return user;
        }

        /// <summary>
        /// The user with this name (in any letter case), or null. The name's user is cached for
        /// its ID; the user returned is the one GetUser(ID) gives.
        /// </summary>
        public static User GetUser(string userName, bool isRealTime)
        {
            string cacheKey = "UserName:" + userName.ToLowerInvariant();
            User user = CacheRepository.Get(cacheKey, isRealTime) as User;
            if (user == null)
            {
                user = UserDataProvider.Instance().GetUser(userName);
                CacheRepository.Add(cacheKey, user, CachingExpirationTypes.SingleObject);
            }
            return user == null ? null : GetUser(user.UserID, isRealTime);
        }

        /// <summary>
        /// Saves user.DatabaseQuotaUsed and keeps the cached user in step.
        /// </summary>
        public static void UpdateDatabaseQuotaUsed(User user)
        {
            UserDataProvider.Instance().UpdateDatabaseQuotaUsed(user.UserID, user.DatabaseQuotaUsed);
            CacheRepository.AddOrReplace(GetCacheKey_User(user.UserID), user, CachingExpirationTypes.SingleObject);
        }

        private static string GetCacheKey_User(int userID)
        {
            return "User:" + userID;
        }
    }
}
