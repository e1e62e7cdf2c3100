using System.Collections.Generic;
using SpaceBuilder.Caching;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Manager of members' categories for items that sit in several categories at once (e.g. a
    /// friend in several friend groups). The categories themselves are handled as by
    /// UserCategoryManager; the links between items and categories come from
    /// MultiUserCategoryDataProvider.
    /// </summary>
    public class MultiUserCategoryManager : UserCategoryManager
    {
        private static Dictionary<string, MultiUserCategoryManager> multiUserCategoryManagers = new Dictionary<string, MultiUserCategoryManager>();
        private static object multiLockObject = new object();

        /// <summary>
        /// One manager per key, of the form "tableKeyword[,applicationID]" as for
        /// UserCategoryManager.
        /// </summary>
        public static new MultiUserCategoryManager Instance(string multiUserCategoryItemKey)
        {
            if (multiUserCategoryManagers.ContainsKey(multiUserCategoryItemKey))
                return multiUserCategoryManagers[multiUserCategoryItemKey];

            lock (multiLockObject)
            {
                MultiUserCategoryManager manager = new MultiUserCategoryManager(multiUserCategoryItemKey);
                multiUserCategoryManagers[multiUserCategoryItemKey] = manager;
                return manager;
            }
        }

        private string multiUserCategoryItemKey;

        private MultiUserCategoryManager(string multiUserCategoryItemKey)
            : base(multiUserCategoryItemKey)
        {
            this.multiUserCategoryItemKey = multiUserCategoryItemKey;
        }

        /// <summary>
        /// The categories an item sits in, in the order the provider returns their IDs. Missing or
        /// deleted categories are skipped.
        /// </summary>
        public List<UserCategory> GetUserCategoriesOfItem(int itemID, bool isRealTime)
        {
            string cacheKey = GetCacheKey_UserCategoriesOfItem(itemID);
            List<int> categoryIDs = CacheRepository.Get(cacheKey, isRealTime) as List<int>;
            if (categoryIDs == null)
            {
                categoryIDs = MultiUserCategoryDataProvider.Instance().GetUserCategoriesOfItem(databasePrefix, tableKeyword, itemID);
                CacheRepository.Add(cacheKey, categoryIDs, CachingExpirationTypes.UsualObjectCollection);
            }

            List<UserCategory> userCategories = new List<UserCategory>();
            foreach (int categoryID in categoryIDs)
            {
                UserCategory userCategory = GetUserCategory(categoryID, isRealTime);
                if (userCategory != null)
                    userCategories.Add(userCategory);
            }
            return userCategories;
        }

        /// <summary>
        /// For key "Friend" and item 7 this gives "Friend_UCs-I:7".
        /// </summary>
        private string GetCacheKey_UserCategoriesOfItem(int itemID)
        {
            return string.Format("{0}_UCs-I:{1}", multiUserCategoryItemKey, itemID);
        }
    }
}
