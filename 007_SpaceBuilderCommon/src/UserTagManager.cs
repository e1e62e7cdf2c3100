using System.Collections.Generic;
using SpaceBuilder.Caching;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Members' tags of one kind of item (a UserTagItemKeys key, which is also the table key of
    /// its spb_{key}UserTags and spb_{key}sInUserTags tables), read through UserTagDataProvider.
    /// </summary>
    public class UserTagManager
    {
        private static readonly Dictionary<string, UserTagManager> managers = new Dictionary<string, UserTagManager>();
        private static readonly object lockObject = new object();

        private readonly string databasePrefix = "spb";
        private readonly string userTagItemKey;

        private UserTagManager(string userTagItemKey)
        {
            this.userTagItemKey = userTagItemKey;
        }

        public static UserTagManager Instance(string userTagItemKey)
        {
            lock (lockObject)
            {
                UserTagManager manager;
                if (!managers.TryGetValue(userTagItemKey, out manager))
                {
                    manager = new UserTagManager(userTagItemKey);
                    managers[userTagItemKey] = manager;
                }
                return manager;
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
        /// The names of the tags the item carries.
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
