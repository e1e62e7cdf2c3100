/*
 * Manages user categories for one storage key, keeping a single shared manager per key string that
 * reads and writes categories through the data provider. Single categories and per-user ID lists
 * are also held in CacheRepository. Reads try the cache first, fall back to the provider and then
 * fill the cache. List queries fetch IDs first and resolve each one through GetUserCategory, which
 * drops missing or deleted categories. Writes go to the provider and then patch the cached
 * entries, and a deletion marks the cached object instead of removing it. Ranked and paged public
 * queries share a cached BlockPagingID built from up to 2000 IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpaceBuilder.Caching;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// 应用中心-用户分类管理业务逻辑
    /// </summary>
    public class UserCategoryManager
    {
        /// <summary>
        /// 获取指定应用的ID方案
        /// </summary>
        private static volatile Dictionary<string, UserCategoryManager> userCategoryManagers = new Dictionary<string, UserCategoryManager>();
        /// <summary>
        /// 获取指定应用的ID方案
        /// </summary>
        public static UserCategoryManager Instance(string userCategoryItemKey)
        {
            // This check runs outside the lock on the current dictionary and is the fast path once
            // a manager exists for the key.
            if (userCategoryManagers.ContainsKey(userCategoryItemKey))
                return userCategoryManagers[userCategoryItemKey];
            else
            {
                lock (lockObject)
                {
                    // The key is checked again inside the lock so that two threads asking for the
                    // same new key end up with one manager.
                    if (userCategoryManagers.ContainsKey(userCategoryItemKey))
                        return userCategoryManagers[userCategoryItemKey];
                    // The constructor throws for a key with no non-empty parts, and in that case
                    // nothing is added to the dictionary.
                    UserCategoryManager userCategoryManager = new UserCategoryManager(userCategoryItemKey);

                    // A new dictionary is published whole, so the check before the lock never
                    // reads one that is being written.
                    userCategoryManagers = new Dictionary<string, UserCategoryManager>(userCategoryManagers) { { userCategoryItemKey, userCategoryManager } };

                    return userCategoryManager;
                }
            }
        }
        /// <summary>
        /// 数据库前缀
        /// </summary>
        protected string databasePrefix = "spb";
        /// <summary>
        /// 保存数据的表名关键词
        /// </summary>
        private string userCategoryItemKey;
        /// <summary>
        /// Holds the first comma-separated part of the key and is passed to the provider on every
        /// call.
        /// </summary>
        protected string tableKeyword;

        private UserCategoryDataProvider dataProvider;

        /// <summary>
        /// For the key "Blog,5", tableKeyword becomes "Blog" and the prefix comes from application
        /// 5's configuration when both exist. For the key "Blog", the prefix stays "spb".
        /// </summary>
        protected UserCategoryManager(string userCategoryItemKey)
        {
            this.userCategoryItemKey = userCategoryItemKey;
            // RemoveEmptyEntries turns ",Blog" into ["Blog"] and "," into an empty array, and an
            // empty array throws below.
            string[] details = userCategoryItemKey.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (details.Length < 1)
                throw new Exception(userCategoryItemKey + " does not implement userCategoryItemKey or is not configured correctly");

            this.tableKeyword = details[0];
            // The prefix is looked up only when there are exactly two parts. With three or more
            // parts the default prefix is kept.
            if (details.Length == 2)
            {
                int applicationID = -1;
                // A failed parse leaves applicationID at 0, so the check below skips the
                // application lookup.
                int.TryParse(details[1], out applicationID);
                if (applicationID > 0)
                {
                    Application app = Applications.GetApplication(applicationID);
                    if (app != null && app.Configuration != null)
                    {
                        this.databasePrefix = app.Configuration.DatabasePrefix;
                    }
                }
            }

            // One provider instance is fetched here and used for the create, update, delete and
            // query calls.
            dataProvider = UserCategoryDataProvider.Instance();
        }

        #region CreateUpdateDelete方法

        /// <summary>
        /// 新增用户分类
        /// </summary>
        /// <param name="userCategory">用户分类</param>
        public virtual void CreateUserCategory(UserCategory userCategory)
        {
            if (userCategory != null)
            {
                // A non-empty password is stored only as a SHA256 hash with a freshly generated
                // salt, while an empty one is passed on unchanged.
                if (!string.IsNullOrEmpty(userCategory.Password))
                {

                    string passwordSalt = UserCategoryDataProvider.Instance().GenerateSalt();
                    userCategory.Password = UserCategoryDataProvider.Instance().EncodePassword(userCategory.Password, UserPasswordFormats.SHA256, passwordSalt);
                }
            }

            dataProvider.CreateUpdateUserCategory(databasePrefix, tableKeyword, userCategory, DataProviderAction.Create);

            // 在缓存中更新用户分类id
            string userCategoriesCacheKey = GetCacheKey_UserCategories(userCategory.UserID);
            // The cached ID list is patched only if it is already cached; otherwise the next
            // GetUserCategories call loads it from the provider. The new ID goes to the front and
            // uses CategoryID as it stands after the provider call.
            List<int> categoryIDs = CacheRepository.Get(userCategoriesCacheKey, true) as List<int>;
            if (categoryIDs != null)
            {
                categoryIDs.Insert(0, userCategory.CategoryID);
                CacheRepository.AddOrReplace(userCategoriesCacheKey, categoryIDs, CachingExpirationTypes.UsualObjectCollection);
            }
            //在缓存中更新用户分类
            CacheRepository.Add(GetCacheKey_SingleUserCategory(userCategory.CategoryID), userCategory, CachingExpirationTypes.UsualSingleObject);
        }

        /// <summary>
        /// 更新用户分类
        /// </summary>
        /// <param name="userCategory">用户分类</param>
        public virtual void UpdateUserCategory(UserCategory userCategory)
        {
            if (userCategory != null)
            {
                // A non-empty Password is hashed here unless it is the stored one, which is
                // already hashed.
                UserCategory storedCategory = dataProvider.GetUserCategory(databasePrefix, tableKeyword, userCategory.CategoryID);
                // The password is hashed when it is non-empty and either no stored row exists or
                // it differs from the stored value, so an already-hashed password sent back
                // unchanged is not hashed again.
                if (!string.IsNullOrEmpty(userCategory.Password) && (storedCategory == null || userCategory.Password != storedCategory.Password))
                {

                    string passwordSalt = UserCategoryDataProvider.Instance().GenerateSalt();
                    userCategory.Password = UserCategoryDataProvider.Instance().EncodePassword(userCategory.Password, UserPasswordFormats.SHA256, passwordSalt);
                }
                dataProvider.CreateUpdateUserCategory(databasePrefix, tableKeyword, userCategory, DataProviderAction.Update);
                // The passed object becomes the cached copy, which replaces any earlier entry for
                // that ID.
                CacheRepository.AddOrReplace(GetCacheKey_SingleUserCategory(userCategory.CategoryID), userCategory, CachingExpirationTypes.UsualSingleObject);

                // 在缓存中更新用户分类id
                string userCategoriesCacheKey = GetCacheKey_UserCategories(userCategory.UserID);
                List<int> categoryIDs = CacheRepository.Get(userCategoriesCacheKey, true) as List<int>;
                // An update can change DisplayOrder, so the cached IDs are re-sorted by it. For
                // example, IDs [7,3] with orders 2 and 1 become [3,7]. IDs that no longer resolve
                // drop out of the stored list.
                if (categoryIDs != null && categoryIDs.Count > 0)
                {
                    List<UserCategory> userCategories = PopulateUserCategoriesFromIDs(categoryIDs, true);
                    userCategories = userCategories.OrderBy(n => n.DisplayOrder).ToList();
                    categoryIDs = userCategories.Select(n => n.CategoryID).ToList();
                    CacheRepository.AddOrReplace(userCategoriesCacheKey, categoryIDs, CachingExpirationTypes.UsualObjectCollection);
                }

            }
        }

        /// <summary>
        /// 删除用户分类
        /// </summary>
        /// <param name="categoryID">分类ID</param>
        /// <param name="userID">用户id</param>
        public virtual void DeleteUserCategory(int categoryID, int userID)
        {
            // A real-time read is used, so a category that is missing or already marked deleted
            // leads to no provider call.
            UserCategory userCategory = GetUserCategory(categoryID, true);
            if (userCategory != null)
            {
                dataProvider.DeleteUserCategory(databasePrefix, tableKeyword, categoryID);

                // 被删除的数据在缓存中标注为已经被删除
                userCategory.IsDeletedInDataBase = true;
                // The cached entry is kept but flagged, so GetUserCategory returns null for it
                // without asking the provider. The user's cached ID list is left as is, and
                // PopulateUserCategoriesFromIDs filters the ID out.
                CacheRepository.MarkDeletion(GetCacheKey_SingleUserCategory(categoryID), userCategory, CachingExpirationTypes.UsualSingleObject);
            }
        }

        #endregion


        #region Get and Query方法


        /// <summary>
        /// 获取用户分类
        /// </summary>
        /// <param name="categoryID">分类ID</param>
        /// <param name="isRealTime">是否得到最新的数据</param>
        public virtual UserCategory GetUserCategory(int categoryID, bool isRealTime)
        {
            string cacheKey = GetCacheKey_SingleUserCategory(categoryID);
            // isRealTime is passed through to the cache lookup. The provider is consulted only
            // when nothing usable comes back.
            UserCategory userCategory = CacheRepository.Get(cacheKey, isRealTime) as UserCategory;
            if (userCategory == null)
            {
                userCategory = dataProvider.GetUserCategory(databasePrefix, tableKeyword, categoryID);

                CacheRepository.Add(cacheKey, userCategory, CachingExpirationTypes.UsualSingleObject);
            }

            // An entry flagged IsDeletedInDataBase is reported as null, the same as a missing
            // category.
            return userCategory == null ? null : userCategory.IsDeletedInDataBase ? null : userCategory;

        }

        /// <summary>
        /// 获取用户分类集合
        /// </summary>
        /// <param name="userID">用户ID</param>
        /// <param name="isRealTime">是否得到最新的数据</param>
        /// <returns>List<UserCategory></returns>
        public virtual List<UserCategory> GetUserCategories(int userID, bool isRealTime)
        {
            string userCategoriesCacheKey = GetCacheKey_UserCategories(userID);
            List<int> categoryIDs = CacheRepository.Get(userCategoriesCacheKey, isRealTime) as List<int>;
            if (categoryIDs == null)
            {
                // On a cache miss, the ID list comes from the provider in the provider's order and
                // is cached for later calls.
                categoryIDs = dataProvider.GetUserCategoryIDs(databasePrefix, tableKeyword, userID);
                CacheRepository.Add(userCategoriesCacheKey, categoryIDs, CachingExpirationTypes.UsualObjectCollection);
            }

            // IDs that no longer resolve are skipped, so the result can be shorter than the ID
            // list.
            return PopulateUserCategoriesFromIDs(categoryIDs, isRealTime);
        }

        /// <summary>
        /// 删除用户全部的分类
        /// </summary>
        /// <param name="userID">用户ID</param>
        public void DeleteUserCategories(int userID)
        {
            // The IDs come from the provider rather than the cache, so categories missing from a
            // stale cached list are still deleted. Each one goes through DeleteUserCategory so
            // that its cache entry gets flagged.
            List<int> categoryIDs = dataProvider.GetUserCategoryIDs(databasePrefix, tableKeyword, userID);
            foreach (int categoryID in categoryIDs)
            {
                DeleteUserCategory(categoryID, userID);
            }
        }


        /// <summary>
        /// 按指定的方式查询
        /// </summary>
        /// <param name="sortBy">排序方式</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="pageIndex">页索引</param>
        public virtual PagingDataSet<UserCategory> GetUserCategories(UserCategorySortBy sortBy, int pageSize, int pageIndex)
        {
            //得到分类id
            BlockPagingID categoryBlockPagingID = GetCategoryIDsSortBy(sortBy, PrivacyStatusesForDisplay.Public);

            //得到当页的分类数据
            IList<UserCategory> userCategories = PopulateUserCategoriesFromIDs(categoryBlockPagingID.GetPagingIDs(pageSize, pageIndex), false);

            // TotalRecords comes from the ID block, so the page itself can hold fewer than
            // pageSize items after deleted or missing categories are filtered out.
            return new PagingDataSet<UserCategory>(userCategories) { PageIndex = pageIndex, PageSize = pageSize, TotalRecords = categoryBlockPagingID.TotalRecords };
        }

        /// <summary>
        /// 按指定的方式查询排行榜分类
        /// </summary>
        public IList<UserCategory> GetTopCategoriesSortBy(UserCategorySortBy sortBy, int topNumber)
        {
            //得到分类id
            BlockPagingID categoryBlockPagingID = GetCategoryIDsSortBy(sortBy, PrivacyStatusesForDisplay.Public);

            //得到前topNumber条分类数据
            return PopulateUserCategoriesFromIDs(categoryBlockPagingID.GetTopIDs(topNumber), false);
        }

        /// <summary>
        /// One block is cached per key, sort order and privacy status, and no method in this class
        /// replaces it after creates, updates or deletes.
        /// </summary>
        private BlockPagingID GetCategoryIDsSortBy(UserCategorySortBy sortBy, PrivacyStatusesForDisplay? privacyStatusesForDisplay)
        {
            //得到查询id的条数
            int pagerQueryCount = 2000;

            // For key "K", sortBy value 2 and Public the key is "K_UserCategorySortBy:S-2-P:Public".
            string cacheKey = string.Format("{0}_UserCategorySortBy:S-{1}-P:{2}", userCategoryItemKey, (int)sortBy, privacyStatusesForDisplay.ToString());
            // The cache is read with false as the second argument, whatever the caller passes
            // elsewhere.
            BlockPagingID categoryBlockPagingID = CacheRepository.Get(cacheKey, false) as BlockPagingID;

            if (categoryBlockPagingID == null)
            {

                // The provider is asked for at most pagerQueryCount IDs, so paging and top lists
                // work within that block.
                categoryBlockPagingID = dataProvider.GetCategoryIDsSortBy(databasePrefix, tableKeyword, sortBy, privacyStatusesForDisplay, pagerQueryCount);

                CacheRepository.Add(cacheKey, categoryBlockPagingID, CachingExpirationTypes.UsualObjectCollection);
            }
            return categoryBlockPagingID;
        }


        /// <summary>
        /// 管理员后台查询指定的分类
        /// </summary>
        public PagingDataSet<UserCategory> GetUserCategoriesForAdmin(int pageSize, int pageIndex, int userID, string subjectKeywords)
        {
            int pagerQueryCount = 2000;
            // The admin query goes straight to the provider with the page arguments and is not
            // cached. Its categories are then resolved in real time.
            BlockPagingID blockPagingID = dataProvider.GetCategoryIDsForAdmin(databasePrefix, tableKeyword, pagerQueryCount, pageSize, pageIndex, userID, subjectKeywords);

            //得到当页的分类数据
            IList<UserCategory> userCategories = PopulateUserCategoriesFromIDs(blockPagingID.GetAll(), true);


            return new PagingDataSet<UserCategory>(userCategories) { PageIndex = pageIndex, PageSize = pageSize, TotalRecords = blockPagingID.TotalRecords };
        }


        #endregion

        /// <summary>
        /// 验证密码
        /// </summary>
        public bool ValidPrivacyPassword(string password,string storedPassword)
        {
            string passwordSalt = UserCategoryDataProvider.Instance().GenerateSalt();
            // A stored password that is null or empty never validates.
            if (string.IsNullOrEmpty(storedPassword))
                return false;
            else
            {
                return UserCategoryDataProvider.Instance().CheckPassword(password, storedPassword, UserPasswordFormats.SHA256, passwordSalt);
            }
        }

        #region 辅助方法

        /// <summary>
        /// 由ID列表中得到用户分类集合
        /// </summary>
        private List<UserCategory> PopulateUserCategoriesFromIDs(List<int> categoryIDs, bool isRealTime)
        {
            List<UserCategory> userCategories = new List<UserCategory>();
            // IDs are resolved one at a time in list order, so a cold cache costs one provider
            // read per ID.
            foreach (int categoryID in categoryIDs)
            {
                UserCategory userCategory = GetUserCategory(categoryID, isRealTime);
                if (userCategory != null)
                    userCategories.Add(userCategory);
            }
            return userCategories;
        }

        /// <summary>
        /// 更新目录下帖子的统计缓存
        /// </summary>
        public void UpdateCategoryItemCountCache(int categoryID, int count)
        {
            // Only the cached copy is adjusted. If the category is not cached, the change is not
            // applied here, and a later load reads the provider's value.
            string cacheKey = GetCacheKey_SingleUserCategory(categoryID);
            UserCategory userCategory = CacheRepository.Get(cacheKey, true) as UserCategory;
            if (userCategory != null)
            {
                //更新用户分类缓存
                userCategory.ItemCount += count;

                // For example, a cached ItemCount of 10 with count -1 is stored back as 9.
                CacheRepository.AddOrReplace(cacheKey, userCategory, CachingExpirationTypes.UsualSingleObject);
            }

        }

        #endregion

        #region caching
        /// <summary>
        /// 用户分类Key
        /// </summary>
        private string GetCacheKey_SingleUserCategory(int categoryID)
        {
            // For the key "Blog" and ID 42, the cache key is "Blog_UC-C:42".
            return string.Format("{0}_UC-C:{1}", userCategoryItemKey, categoryID);
        }


        /// <summary>
        /// 用户查询的cachekey
        /// </summary>
        private string GetCacheKey_UserCategories(int userID)
        {
            // For the key "Blog" and user 7, the cache key is "Blog_UCs-U:7".
            return string.Format("{0}_UCs-U:{1}", userCategoryItemKey, userID);
        }

        #endregion

        /// <summary>
        /// A single lock is shared by all keys and guards only the creation and publishing of
        /// managers in Instance.
        /// </summary>
        private static object lockObject = new object();

    }
}
