using System.Collections.Generic;
using SpaceBuilder.Caching;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Members' tags of one kind of item (a UserTagItemKeys key), through UserTagDataProvider.
    /// </summary>
    public class UserTagManager
    {
        private static Dictionary<string, UserTagManager> userTagManagers = new Dictionary<string, UserTagManager>();
        private static readonly object lockObject = new object();

        private string databasePrefix = "spb";
        private string userTagItemKey;

        private UserTagManager(string userTagItemKey)
        {
            this.userTagItemKey = userTagItemKey;
        }

        /// <summary>
        /// The manager of the tags of one kind of item; one is kept per key.
        /// </summary>
        public static UserTagManager Instance(string userTagItemKey)
        {
            lock (lockObject)
            {
                UserTagManager userTagManager;
                if (!userTagManagers.TryGetValue(userTagItemKey, out userTagManager))
                {
                    userTagManager = new UserTagManager(userTagItemKey);
                    userTagManagers[userTagItemKey] = userTagManager;
                }
                return userTagManager;
            }
        }

        /// <summary>
        /// The member's tag of that name (compared without case), or null.
        /// </summary>
        public UserTag GetUserTag(string tagName, int userID, bool isRealTime)
        {
            string cacheKey = string.Format("UserTags:{0}:{1}", userTagItemKey, userID);
            Dictionary<string, UserTag> userTags = CacheRepository.Get(cacheKey, isRealTime) as Dictionary<string, UserTag>;
            if (userTags == null)
            {
                userTags = UserTagDataProvider.Instance().GetUserTags(databasePrefix, userTagItemKey, userID);
                CacheRepository.Add(cacheKey, userTags, CachingExpirationTypes.UsualObjectCollection);
            }

            UserTag userTag;
            userTags.TryGetValue(tagName.ToLower(), out userTag);
            return userTag;
        }

        /// <summary>
        /// The names of the tags the item carries. isRealTime takes a cached list only while it is
        /// fresh.
        /// </summary>
        public List<string> GetUserTagsOfItem(int itemID, bool isRealTime)
        {
            string cacheKey = string.Format("UserTagsOfItem:{0}:{1}", userTagItemKey, itemID);
            List<string> tagNames = CacheRepository.Get(cacheKey, isRealTime) as List<string>;
            if (tagNames == null)
            {
                tagNames = UserTagDataProvider.Instance().GetUserTagsOfItem(databasePrefix, userTagItemKey, itemID);
                CacheRepository.Add(cacheKey, tagNames, CachingExpirationTypes.UsualObjectCollection);
            }
            return tagNames;
        }
    }
}
