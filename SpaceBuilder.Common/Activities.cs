/*
 * Wraps the activity data provider with a read-through cache for activity items, member and global
 * activity settings, member activity feeds, favourites and friend-activity inboxes. Reads look in
 * CacheRepository first, load from ActivityDataProvider.Instance() on a miss, and store the
 * result. Writes go to the provider first, then patch any cached feed block in place, by inserting
 * at the front or removing matches, and put it back with AddOrReplace. Feeds are cached as one
 * block of PageSize × CacheablePageCount records fetched as page 1. Pages inside that range are
 * sliced from the block, and later pages go straight to the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using SpaceBuilder.Caching;

namespace SpaceBuilder.Common
{
    public class Activities
    {
        /// <summary>
        /// 抓取補捉類型 [缓存，不动态查询数据库]
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, ActivityItem> GetActivityItems()
        {
            // The catalogue of activity items is loaded once from the provider and then served
            // from the cache under a single fixed key. The false argument is passed on every read
            // of this entry.
            Dictionary<string,ActivityItem> caches = CacheRepository.Get(GetCacheKey_ActivityItems,false) as Dictionary<string,ActivityItem>;

            if (caches == null)
            {
                caches = ActivityDataProvider.Instance().GetActivityItems();

                CacheRepository.Add(GetCacheKey_ActivityItems, caches, CachingExpirationTypes.UserModifiable);
            }

            return caches;

        }

        /// <summary>
        /// 抓取补捉类型 [缓存，不动态查询数据库]
        /// </summary>
        /// <param name="itemKey"></param>
        /// <returns></returns>
        public static ActivityItem GetActivityItem(string itemKey)
        {

            Dictionary<string, ActivityItem> activityItems = GetActivityItems();

            // Checking with ContainsKey turns an unknown key into a null result rather than a
            // KeyNotFoundException. A null itemKey still throws, because Dictionary rejects null
            // keys.
            if (activityItems.ContainsKey(itemKey))
                return activityItems[itemKey];

            return null;
        }

        /// <summary>
        /// 抓取补捉类型 [缓存，不动态查询数据库]
        /// </summary>
        /// <param name="itemID"></param>
        /// <returns></returns>
        public static ActivityItem GetActivityItem(int itemID)
        {
            Dictionary<string, ActivityItem> activityItems = GetActivityItems();

            // This does a linear scan over the cached values, since the dictionary is keyed by
            // item key, not ID. Single throws InvalidOperationException if no item, or more than
            // one item, has this ID, so callers get an exception rather than null here.
            return activityItems.Select(n => n.Value).Single(n => n.ItemID == itemID);
        }


        /// <summary>
        /// 修改会员的活动设置
        /// </summary>
        /// <param name="userActivitySettings"></param>
        /// <returns></returns>
        public static void UpdateUserActivitySettings(UserActivitySettings userActivitySettings)
        {
            // The database is written before the cache, so a provider failure leaves the cached
            // settings untouched. The cached object is then replaced with the caller's instance
            // under the member's settings key.
            ActivityDataProvider.Instance().UpdateUserActivitySettingss(userActivitySettings);
            
            //缓存
            CacheRepository.AddOrReplace(GetCacheKey_UserActivitySettings(userActivitySettings.UserID),
                userActivitySettings, CachingExpirationTypes.UserModifiable);
            
           
        }


        /// <summary>
        /// 抓取会员的个人活动设置
        /// </summary>
        /// <returns></returns>
        public static UserActivitySettings GetUserActivitySettings(int userID, bool isRealTime){

            // Settings are cached per member. On a miss, the base settings come from the provider
            // and their item settings are filled from the member's own item settings, with gaps
            // taken from the global ones.
            string cacheKey = GetCacheKey_UserActivitySettings(userID);
            UserActivitySettings caches = CacheRepository.Get(cacheKey, isRealTime) as UserActivitySettings;

            if (caches == null)
            {
                caches = ActivityDataProvider.Instance().GetUserActivitySettings(userID);

                Dictionary<string, ActivityItemSettings> userActivityItemSettingss =
                    GetUserActivityItemSettings(userID, isRealTime);
                Dictionary<string, ActivityItemSettings> globalActivityItemSettingss =
                    GetGlobalActivityItemSettings(isRealTime);
                // A member with no item settings of their own gets a copy of the global ones, so
                // that changing them never changes the cached global settings.
                if (userActivityItemSettingss == null || userActivityItemSettingss.Count == 0)
                {
                    caches.ActivityItemSettingss = globalActivityItemSettingss.ToDictionary(n => n.Key, n => n.Value.Clone());
                }
                else
                {
                    // The member's dictionary is used as is, and any global entries it lacks are
                    // added into that same dictionary. For example, with 5 global entries and 2 of
                    // the member's own, the 3 missing keys are added as clones. The fill runs only
                    // when the member has fewer entries than the global set.
                    caches.ActivityItemSettingss = userActivityItemSettingss;
                    if (userActivityItemSettingss.Count < globalActivityItemSettingss.Count)
                    {
                        foreach (string key in globalActivityItemSettingss.Keys)
                        {
                            if (!userActivityItemSettingss.ContainsKey(key))
                                userActivityItemSettingss[key] = globalActivityItemSettingss[key].Clone();
                        }

                    }
                }
                
                // The merged result is cached as a whole. Later reads return it without repeating
                // the merge until the entry is replaced or removed.
                CacheRepository.Add(cacheKey, caches, CachingExpirationTypes.UserModifiable);
            }

            return caches;

        }


        /// <summary>
        /// 抓取会员的个人活动项目设置
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, ActivityItemSettings> GetUserActivityItemSettings(int userID, bool isRealTime)
        {
            // A member's own item settings are cached separately from the merged
            // UserActivitySettings, so GetUserActivitySettings can combine them with the global
            // set.
            string cacheKey = GetCacheKey_UserActivityItemSettings(userID);
            Dictionary<string, ActivityItemSettings> caches = null;

            caches = CacheRepository.Get(cacheKey, isRealTime) as Dictionary<string, ActivityItemSettings>;

            if (caches == null)
            {
                caches = ActivityDataProvider.Instance().GetUserActivityItemSettingss(userID);

                // Whatever the provider returns is cached here, including an empty dictionary.
                // GetUserActivitySettings treats null and empty the same way and falls back to the
                // global settings.
                CacheRepository.Add(cacheKey, caches, CachingExpirationTypes.UserModifiable);
            }
            return caches;
        }

        /// <summary>
        /// 抓取全局的活动项目设置
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, ActivityItemSettings> GetGlobalActivityItemSettings(bool isRealTime)
        {
            // The global item settings sit under one fixed key shared by every member. That is why
            // GetUserActivitySettings clones entries before handing them to a member.
            string cacheKey = GetCacheKey_GlobalActivityItemSettingss();
            Dictionary<string, ActivityItemSettings> caches = null;

            caches = CacheRepository.Get(cacheKey, isRealTime) as Dictionary<string, ActivityItemSettings>;

            if (caches == null)
            {
                caches = ActivityDataProvider.Instance().GetGlobalActivityItemSettingss();

                CacheRepository.Add(cacheKey, caches, CachingExpirationTypes.UserModifiable);
            }
            return caches;
        }

        /// <summary>
        /// 修改全局的活动项目设置
        /// </summary>
        /// <param name="activityItemSettingss"></param>
        public static void UpdateGlobalActivityItemSettingss(
            Dictionary<string, ActivityItemSettings> activityItemSettingss)
        {
            // The provider is updated first, then the cached global dictionary is replaced with
            // the caller's instance. Merged member settings already in the cache still hold the
            // clones made earlier.
            ActivityDataProvider.Instance().UpdateGlobalActivityItemSettingss(activityItemSettingss);
            //缓存
            CacheRepository.AddOrReplace(GetCacheKey_GlobalActivityItemSettingss(),
                activityItemSettingss, CachingExpirationTypes.UserModifiable);
        }
        
        #region 会员活动


        /// <summary>
        /// 发表会员活动
        /// </summary>
        /// <param name="activity"></param>
        public static void CreateUserActivity(UserActivity activity)
        {
            // The activity is stored first. Every cached feed block that could include it then
            // gets the new item at its front, so cached first pages show it without a reload.
            ActivityDataProvider.Instance().CreateUserActivity(activity);

            //刷新缓存
            KeyValuePair<string, List<string>> userKeyValue = new KeyValuePair<string, List<string>>("U", new List<string>{activity.LeadingActorUserID.ToString()});
            // An empty string is what ToString gives for a null int? or bool? in
            // GetCacheKey_UserActivities. The empty entries in these lists therefore match feeds
            // built without an application or visibility filter.
            KeyValuePair<string, List<string>> applicationKeyValue = new KeyValuePair<string, List<string>>("P", new List<string> { string.Empty });
            // Visibility gets two values, the empty one for the unfiltered feed and the activity's
            // own IsPublic value for the feed filtered by that flag.
            KeyValuePair<string, List<string>> publicKeyValue = new KeyValuePair<string, List<string>>("A", new List<string> { string.Empty, activity.IsPublic.ToString() });
            List<string> cacheKeyPatterns = CacheKeyGenerator.Generate("UserActivities",
                userKeyValue,
                applicationKeyValue,
                publicKeyValue);
            BlockPagingData<UserActivity> cachePagingActivities;
            // Only blocks already in the cache are touched. A missing block is not created here,
            // and it will be built from the database, new activity included, on its next read.
            foreach (string cacheKeyPattern in cacheKeyPatterns)
            {
                //设置指定的UserID的活动，插入到第一个位置
                cachePagingActivities = CacheRepository.Get(cacheKeyPattern,true) as BlockPagingData<UserActivity>;
                if (cachePagingActivities != null)
                {
                    cachePagingActivities.InsertIntoFirst(activity);

                    // The modified block is written back with the short-term expiration used for
                    // all feed blocks.
                    CacheRepository.AddOrReplace(cacheKeyPattern, cachePagingActivities, CachingExpirationTypes.ShortTermRelatedData);
                }
            }
        }

        /// <summary>
        /// 从别人的动态里删除动态的消息 
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="activityID"></param>
        public static void DeleteUserActivity(int? userID, int activityID)
        {
            // Activity IDs of zero or less are rejected before any database or cache work.
            if (activityID <= 0)
                return;

            ActivityDataProvider.Instance().DeleteUserActivity(userID, activityID);

            //刷新缓存
            KeyValuePair<string, List<string>> userKeyValue = new KeyValuePair<string, List<string>>("U", new List<string> { userID.ToString() });
            KeyValuePair<string, List<string>> applicationKeyValue = new KeyValuePair<string, List<string>>("P", new List<string> { string.Empty });
            KeyValuePair<string, List<string>> publicKeyValue = new KeyValuePair<string, List<string>>("A", new List<string> { string.Empty });
            List<string> cacheKeyPatterns = CacheKeyGenerator.Generate("UserActivities",
                userKeyValue,
                applicationKeyValue,
                publicKeyValue);
            BlockPagingData<UserActivity> cachePagingActivities;
            foreach (string cacheKeyPattern in cacheKeyPatterns)
            {
                cachePagingActivities = CacheRepository.Get(cacheKeyPattern, true) as BlockPagingData<UserActivity>;

                if (cachePagingActivities != null)
                {
                    //从缓存里把数据删除
                    cachePagingActivities.RemoveAll(n => n.ActivityID == activityID);

                    CacheRepository.AddOrReplace(cacheKeyPattern, cachePagingActivities, CachingExpirationTypes.ShortTermRelatedData);
                }
            }
        }

        /// <summary>
        /// 批量删除网站下所有会员的活动
        /// </summary>
        /// <param name="beforeDays">在此日期之间的记录删除</param>
        public static int BatchDeleteUserActivities(int beforeDays)
        {

            // The value -1 makes the provider call span the whole site. Because it is not greater
            // than zero, no cached feed is patched, and cached blocks keep old entries until they
            // expire.
            return BatchDeleteUserActivities(-1, beforeDays);
        }

        /// <summary>
        /// 批量删除指定会员的活动
        /// </summary>
        /// <param name="beforeDays">在此日期之间的记录删除</param>
        public static int BatchDeleteUserActivities(int userID, int beforeDays)
        {

            // Records are deleted in the database first, and the returned count is what the caller
            // receives, whatever happens to the cache.
            int deleteCount = ActivityDataProvider.Instance().BatchDeleteUserActivities(userID, beforeDays);

            //由于太耗时删除，所以只删除缓存
            if (userID > 0)
            {

                //清除缓存
                KeyValuePair<string, List<string>> userKeyValue = new KeyValuePair<string, List<string>>("U", new List<string> { userID.ToString() });
                KeyValuePair<string, List<string>> applicationKeyValue = new KeyValuePair<string, List<string>>("P", new List<string> { string.Empty });
                KeyValuePair<string, List<string>> publicKeyValue = new KeyValuePair<string, List<string>>("A", new List<string> { string.Empty });

                List<string> cacheKeyPatterns = CacheKeyGenerator.Generate("UserActivities", userKeyValue, applicationKeyValue, publicKeyValue);
                BlockPagingData<UserActivity> cachePagingUserActivities;
                foreach (string cacheKeyPattern in cacheKeyPatterns)
                {
                    cachePagingUserActivities = CacheRepository.Get(cacheKeyPattern, true) as BlockPagingData<UserActivity>;
                    if (cachePagingUserActivities != null)
                    {
                        // The cutoff is counted back from the current local time. For example,
                        // beforeDays 7 run at noon removes cached entries created at or before
                        // noon seven days earlier.
                        DateTime beforeDay = DateTime.Now.AddDays(-beforeDays);
                        // Entries are removed from the list that GetAll returns, and the block is
                        // then stored again.
                        cachePagingUserActivities.GetAll().RemoveAll(n => n.DateCreated <= beforeDay);
                        CacheRepository.AddOrReplace(cacheKeyPattern, cachePagingUserActivities, CachingExpirationTypes.ShortTermRelatedData);
                    }
                }

            }

            return deleteCount;

        }

        /// <summary>
        /// 抓取网站下会员的最新动态列表
        /// </summary>
        /// <param name="applicationID"></param>
        /// <returns></returns>
        public static IList<UserActivity> GetTopSiteUserActivities(int? applicationID, int topNumber)
        {
            // The site-wide top list is the unfiltered-user feed restricted to public activities,
            // read without forcing a real-time cache read.
            return GetTopUserActivities(null, applicationID, true, topNumber, false);
        }

        /// <summary>
        /// 抓取网站下会员的最新动态列表
        /// </summary>
        /// <param name="applicationID"></param>
        /// <returns></returns>
        public static PagingDataSet<UserActivity> GetSiteUserActivities(int? applicationID, int pageIndex)
        {
            // Site paging uses the same rule as GetTopSiteUserActivities: no user filter, public
            // activities only, and non-real-time reads.
            return GetUserActivities(null, applicationID, true, pageIndex, false);
        }


        /// <summary>
        /// 获取活动ID翻页集合。（该集合包括有：缓存常规页的组合。还有非缓存的普通查询）
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="applicationID"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public static PagingDataSet<UserActivity> GetUserActivities(int? userID, int? applicationID, bool? isPublic, int pageIndex, bool isRealTime)
        {
            string cacheKey = GetCacheKey_UserActivities(userID, applicationID,isPublic);
            // CacheablePageCount decides which pages come from the cached block. For example, with
            // 5 pages of 20, pages 1 to 5 are sliced from a 100-record block, and page 6 onward is
            // queried directly.
            int cacheablePageCount = UserDomainConfiguration.Instance().CacheablePageCount;  //缓存页数
            List<UserActivity> userActivities;
            BlockPagingData<UserActivity> cachePagingData = null;
            if (pageIndex <= cacheablePageCount)
            {

                cachePagingData = GetUserActivitiesBlockPagingData(userID, applicationID,isPublic,  isRealTime);

                // GetPagingDatas cuts one page of PageSize_UserActivity records out of the cached
                // block for the requested index.
                userActivities = cachePagingData.GetPagingDatas( PageSize_UserActivity, pageIndex);

            }
            else
            {

                //从数据库里直接查询，不走缓存
                cachePagingData = ActivityDataProvider.Instance().GetUserActivityIDs(UserDomainConfiguration.Instance().SecondaryMaxRecords, 
                    PageSize_UserActivity, pageIndex, userID, applicationID, isPublic);

                userActivities = cachePagingData.GetAll();

            }
            
            // TotalRecords comes from whichever block was used, cached or direct, so the pager
            // sees the count reported by the provider query.
            return new PagingDataSet<UserActivity>(userActivities)
            {
                PageIndex = pageIndex,
                PageSize = PageSize_UserActivity,
                TotalRecords = cachePagingData.TotalRecords
            };

        }

        /// <summary>
        /// 抓取热门动态
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="applicationID"></param>
        /// <param name="isPublic"></param>
        /// <param name="topNumber"></param>
        /// <returns></returns>
        public static IList<UserActivity> GetTopUserActivities(int? userID, int? applicationID,bool? isPublic, int topNumber, bool isRealTime)
        {
            // The top list is taken from the front of the same cached block that serves the first
            // pages, so it follows the block's order and is bounded by its size.
            return GetUserActivitiesBlockPagingData(userID,applicationID,isPublic, isRealTime).GetTopDatas(topNumber);
        }


        /// <summary>
        /// Builds or fetches the cached feed block for one combination of user, application and
        /// visibility filters. CreateUserActivity, DeleteUserActivity and BatchDeleteUserActivities
        /// patch these same blocks.
        /// </summary>
        private static BlockPagingData<UserActivity> GetUserActivitiesBlockPagingData(int? userID, int? applicationID, bool? isPublic, bool isRealTime)
        {

            string cacheKey = GetCacheKey_UserActivities(userID, applicationID, isPublic);
            int cacheablePageCount = UserDomainConfiguration.Instance().CacheablePageCount;  //缓存页数
            BlockPagingData<UserActivity> caches = CacheRepository.Get(cacheKey, isRealTime) as BlockPagingData<UserActivity>;

            if (caches == null)
            {
                //从数据库里直接查询，不走缓存
                caches = ActivityDataProvider.Instance().GetUserActivityIDs(UserDomainConfiguration.Instance().SecondaryMaxRecords,
                    PageSize_UserActivity * cacheablePageCount, 1, userID, applicationID, isPublic);

                // Add is used, not AddOrReplace, because this branch only runs after a cache miss
                // for this key.
                CacheRepository.Add(cacheKey, caches, CachingExpirationTypes.ShortTermRelatedData);
            }

            return caches;


        }

        #endregion

        #region 会员热门收藏

        /// <summary>
        /// 获取热门收藏
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="applicationID"></param>
        /// <param name="topNumber"></param>
        /// <returns></returns>
        public static IList<UserActivity> GetTopFavoriteActivities(int userID, int? applicationID, int topNumber)
        {

            // Favourite top lists always use the non-real-time read.
            return GetFavoriteActivitiesBlockPagingData(userID, applicationID, false).GetTopDatas(topNumber);

        }

        private static BlockPagingData<UserActivity> GetFavoriteActivitiesBlockPagingData(int userID, int? applicationID, bool isRealTime)
        {

            // A null applicationID formats as an empty segment, so the unfiltered favourites feed
            // of a member has its own key, separate from each application's.
            string cacheKey = string.Format("FavoriteActivities::{0}-a:{1}", userID, applicationID);
            int cacheablePageCount = UserDomainConfiguration.Instance().CacheablePageCount;  //缓存页数
            BlockPagingData<UserActivity> caches = CacheRepository.Get(cacheKey, isRealTime) as BlockPagingData<UserActivity>;

            if (caches == null)
            {
                //从数据库里直接查询，不走缓存
                caches = ActivityDataProvider.Instance().GetFavoriteActivityIDs(UserDomainConfiguration.Instance().SecondaryMaxRecords,
                    PageSize_UserActivity * cacheablePageCount, 1, userID, applicationID, true);

                CacheRepository.Add(cacheKey, caches, CachingExpirationTypes.ShortTermRelatedData);
            }

            return caches;


        }

        #endregion

        #region 会员间的活动


        /// <summary>
        /// 发表会员的间的活动
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="receiverUserIDs"></param>
        public static void CreateFriendActivity(FriendActivity activity, List<int> receiverUserIDs)
        {
            // Delivery to the listed receivers is left entirely to the provider. No cached inbox
            // block is patched here, so receivers' cached inboxes pick up the new activity only
            // when their entries are rebuilt.
            ActivityDataProvider.Instance().CreateFriendActivity(activity, receiverUserIDs);
        }

        /// <summary>
        /// 从会员间的动态里删除 [注：删除会很耗性能，慎用]
        /// </summary>
        /// <param name="userID">动态属于谁</param>
        /// <param name="activityID"></param>
        public static void DeleteFromFriendActivityInbox(int userID, int activityID)
        {
            // Non-positive activity IDs are rejected before any database or cache work.
            if (activityID <= 0)
                return;

            ActivityDataProvider.Instance().DeleteFromFriendActivityInbox(userID, activityID);

            if (userID > 0)
            {
                //更新缓存
                string cacheKey = GetCacheKey_FriendActivities(userID, null);

                BlockPagingData<FriendActivity> cachePagingData = CacheRepository.Get(cacheKey, true) as BlockPagingData<FriendActivity>;

                if (cachePagingData != null)
                {
                    //从缓存里把数据删除
                    cachePagingData.RemoveAll(n => n.ActivityID == activityID);

                    CacheRepository.AddOrReplace(cacheKey, cachePagingData, CachingExpirationTypes.ShortTermRelatedData);
                }

            }
        }

        /// <summary>
        /// 批量删除网站所有的用倮间的动态
        /// </summary>
        /// <param name="beforeDays">在此日期之间的记录删除</param>
        public static int BatchDeleteFriendActivities(int beforeDays)
        {

            // The value -1 makes the provider delete across the whole site, and the userID > 0
            // check in the next method skips the cache patch.
            return BatchDeleteFromFriendActivityInbox(-1, beforeDays);
        }

        /// <summary>
        /// 批量删除会员间的动态
        /// </summary>
        /// <param name="beforeDays">在此日期之间的记录删除</param>
        public static int BatchDeleteFromFriendActivityInbox(int userID, int beforeDays)
        {

            // The database deletion runs first, and its count is returned regardless of the cache
            // work.
            int deleteCount = ActivityDataProvider.Instance().BatchDeleteFriendActivities(userID, beforeDays);

            //由于太耗时删除，所以只删除缓存
            if (userID > 0)
            {
                string cacheKey = GetCacheKey_FriendActivities(userID, null);
                BlockPagingData<FriendActivity> cachePagingData = CacheRepository.Get(cacheKey, true) as BlockPagingData<FriendActivity>;
                if (cachePagingData != null)
                {
                    // The cutoff is the current local time minus beforeDays days. Cached inbox
                    // entries created at or before it are dropped to match the database deletion.
                    DateTime beforeDay = DateTime.Now.AddDays(-beforeDays);

                    cachePagingData.RemoveAll(n => n.DateCreated <= beforeDay);

                    CacheRepository.AddOrReplace(cacheKey, cachePagingData, CachingExpirationTypes.ShortTermRelatedData);
                }
            }

            return deleteCount;

        }

        /// <summary>
        /// 抓取会会员间的动态信箱
        /// </summary>
        /// <returns></returns>
        public static PagingDataSet<FriendActivity> GetFriendActivities(int userID, int? applicationID, int pageIndex, bool isRealTime)
        {
            // The inbox cache key includes the application filter, so each application view of an
            // inbox has its own block.
            string cacheKey = GetCacheKey_FriendActivities(userID, applicationID);
            int cacheablePageCount = UserDomainConfiguration.Instance().CacheablePageCount;  //缓存页数
            List<FriendActivity> friendActivities;
            BlockPagingData<FriendActivity> cachePagingData = null;
            // Pages up to CacheablePageCount are sliced from one cached block. Later pages run a
            // one-page query that is never cached.
            if (pageIndex <= cacheablePageCount)
            {

                cachePagingData = CacheRepository.Get(cacheKey, isRealTime) as BlockPagingData<FriendActivity>;

                if (cachePagingData == null)
                {

                    //从数据库里直接查询缓存范围内所有数据，有翻页属性
                    cachePagingData = ActivityDataProvider.Instance().GetFriendActivityIDs(UserDomainConfiguration.Instance().SecondaryMaxRecords,
                        PageSize_FriendActivity * cacheablePageCount, 1, userID, applicationID);

                    CacheRepository.Add(cacheKey, cachePagingData, CachingExpirationTypes.ShortTermRelatedData);
                }

                friendActivities = cachePagingData.GetPagingDatas(PageSize_FriendActivity, pageIndex);

            }
            else
            {

                //从数据库里直接查询，不走缓存
                cachePagingData = ActivityDataProvider.Instance().GetFriendActivityIDs(UserDomainConfiguration.Instance().SecondaryMaxRecords, 
                    PageSize_FriendActivity, pageIndex, userID, applicationID);


                friendActivities = cachePagingData.GetAll();

            }

            // The result always reports PageSize_FriendActivity as the page size, and TotalRecords
            // comes from the block used for this request.
            return new PagingDataSet<FriendActivity>(friendActivities)
            {
                PageIndex = pageIndex,
                PageSize = PageSize_FriendActivity,
                TotalRecords = cachePagingData.TotalRecords
            };

        }

        /// <summary>
        /// 从会员间信箱删除某会员发送的动态
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="leadingActorUserID"></param>
        public static void DeteteFriendActivitiesByUser(int userID, int leadingActorUserID)
        {
            // The database rows from this sender are removed from the member's inbox first. The
            // cache patch below runs only for positive member IDs.
            ActivityDataProvider.Instance().DeleteFriendActivitiesByUser(userID, leadingActorUserID);

            if (userID > 0)
            {
                //更新缓存
                string cacheKey = GetCacheKey_FriendActivities(userID, null);

                BlockPagingData<FriendActivity> cachePagingData = CacheRepository.Get(cacheKey, true) as BlockPagingData<FriendActivity>;

                if (cachePagingData != null)
                {
                    //从缓存里把数据删除
                    cachePagingData.RemoveAll(n => n.LeadingActorUserID == leadingActorUserID);

                    CacheRepository.AddOrReplace(cacheKey, cachePagingData, CachingExpirationTypes.ShortTermRelatedData);
                }

            }

        }

        /// <summary>
        /// 从会员间信箱删除某个项目产生的信息
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="activityItemID"></param>
        public static void DeteteFriendActivitiesByActivityItemID(int userID, int activityItemID)
        {
            // All inbox rows produced by the given activity item are removed in the database
            // first.
            ActivityDataProvider.Instance().DeleteFriendActivitiesByActivityItemID(userID, activityItemID);

            if (userID > 0)
            {
                //更新缓存
                string cacheKey = GetCacheKey_FriendActivities(userID, null);

                BlockPagingData<FriendActivity> cachePagingData = CacheRepository.Get(cacheKey, true) as BlockPagingData<FriendActivity>;

                if (cachePagingData != null)
                {
                    //从缓存里把数据删除
                    cachePagingData.RemoveAll(n => n.ActivityItemID == activityItemID);

                    CacheRepository.AddOrReplace(cacheKey, cachePagingData, CachingExpirationTypes.ShortTermRelatedData);
                }

            }

        }


        /// <summary>
        /// 抓取会员的间的热门动态
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="applicationID"></param>
        /// <param name="topNumber"></param>
        /// <returns></returns>
        public static IList<FriendActivity> GetTopFriendActivities(int userID, int? applicationID, int topNumber, bool isRealTime)
        {

            string cacheKey = GetCacheKey_FriendActivities(userID, applicationID);

            int cacheablePageCount = UserDomainConfiguration.Instance().CacheablePageCount;  //缓存页数

            // The top list shares its cache key and block with GetFriendActivities, so either
            // method can fill the block that the other then reads.
            BlockPagingData<FriendActivity> cachePagingData = CacheRepository.Get(cacheKey, isRealTime) as BlockPagingData<FriendActivity>;

            if (cachePagingData == null)
            {

                //从数据库里直接查询缓存范围内所有数据，有翻页属性
                cachePagingData = ActivityDataProvider.Instance().GetFriendActivityIDs(UserDomainConfiguration.Instance().SecondaryMaxRecords,
                    PageSize_FriendActivity * cacheablePageCount, 1, userID, applicationID);

                CacheRepository.Add(cacheKey, cachePagingData, CachingExpirationTypes.ShortTermRelatedData);
            }

            // The top entries come from the front of the cached block, which is sized to cover
            // every cacheable page.
            return cachePagingData.GetTopDatas(topNumber);

        }

        #endregion

        /// <summary>
        /// 根据好友关系及活动设置来获取接收动态的好友列表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="activityItemKey"></param>
        /// <returns></returns>
        public static List<int> GetFriendActivityReceiverUserIDsFromFriends(User user, string activityItemKey)
        {
            // Collects the IDs of the user's friends who should receive an activity of this item
            // type. Each friend is checked against their own activity settings.
            List<int> receiverUserIDs = new List<int>();

            List<int> friendUserIDs = Friends.GetFriendUserIDs(user.UserID);
            UserActivitySettings userActivitySettings;
            foreach (int id in friendUserIDs)
            {
                // Each friend's settings are read through the cached, merged path. A friend with
                // no item settings of their own is judged by the global item settings.
                userActivitySettings = GetUserActivitySettings(id, false);

                // A friend who ignores this user is skipped before the item check.
                if (!userActivitySettings.IgnoredFriendUserIDsForReceiveActivities.Contains(user.UserID))
                {
                    //检查项目的类型权限及分类权限
                    if (userActivitySettings.IsAllowedInActivityItemsOfReceiving(activityItemKey))
                    {
                        receiverUserIDs.Add(id);
                    }
                }
            }

            return receiverUserIDs;

        }

        /// <summary>
        /// 删除指定应用度的活动，只删除总表，各个人的动态信箱是不删除的
        /// </summary>
        /// <param name="relativeItemID"></param>
        public static void DeleteUserAndFriendActivities(int applicationID, int relativeItemID)
        {
            // Deletion is left wholly to the provider, and no cached feed or inbox block is
            // changed here.
            ActivityDataProvider.Instance().DeleteUserAndFriendActivities(applicationID, relativeItemID);
        }

        /// <summary>
        /// 抓取补捉项目名字的语言版本[暂不动态查询数据库]
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> GetItemNameRes(int itemID)
        {

            string cacheKey = GetCacheKey_ActivityItemNameRes(itemID);
            // Name resources are cached per item ID and always read with the non-real-time flag.
            Dictionary<string, string> caches = CacheRepository.Get(cacheKey, false) as Dictionary<string, string>;

            if (caches == null)
            {
                caches = ActivityDataProvider.Instance().GetItemNameRes(itemID);

                CacheRepository.Add(cacheKey, caches, CachingExpirationTypes.UserModifiable);
            }

            return caches;

        }

        #region CacheKey

        private static string GetCacheKey_UserActivitySettings(int userID)
        {
            // The member's merged UserActivitySettings entry sits under this key.
            // UpdateUserActivitySettings replaces the same entry.
            return "UserActivitySettings:" + userID;
        }

        private static string GetCacheKey_UserActivityItemSettings(int userID)
        {
            // This key holds only the member's own item settings, separate from the merged
            // settings object.
            return "UserActivityItemSettingss:" + userID;
        }

        /// <summary>
        /// The fixed key for the whole activity-item catalogue.
        /// </summary>
        private static string GetCacheKey_ActivityItems
        {
            get { return "ActivityItems"; }
        }

        /// <summary>
        /// One shared key for the global item settings, read by every member whose settings need
        /// defaults.
        /// </summary>
        private static string GetCacheKey_GlobalActivityItemSettingss()
        {
            return "GlobalActivityItemSettingss";
        }

        private static string GetCacheKey_ActivityItemNameRes(int itemID)
        {
            return string.Format("ActivityItemNameRes:{0}", itemID);
        }

        private static string GetCacheKey_FriendActivities(int userID, int? applicationID)
        {
            // A null applicationID formats as an empty segment. The delete methods use that null
            // form, so they patch only the unfiltered inbox key.
            return string.Format("FriendActivities::U:{0}-A:{1}", userID, applicationID);
        }

        private static string GetCacheKey_UserActivities(int? userID, int? applicationID, bool? isPublic)
        {
            // The same three markers, U, P and A, appear in the patterns built by the create and
            // delete methods. A null value gives an empty string here, which the empty entries in
            // those pattern lists match.
            Dictionary<string, string> cacheItems = new Dictionary<string, string>();
            cacheItems.Add("U", userID.ToString());
            cacheItems.Add("P", applicationID.ToString());
            cacheItems.Add("A", isPublic.ToString());

            return CacheKeyGenerator.Generate("UserActivities", cacheItems);
            
        }

        #endregion

        /// <summary>
        /// The page size for inbox pages and, multiplied by CacheablePageCount, the size of each
        /// cached inbox block.
        /// </summary>
        private static int PageSize_FriendActivity = 20;
        /// <summary>
        /// The page size for member feeds and favourites, and the multiplier for their cached block
        /// size.
        /// </summary>
        private static int PageSize_UserActivity = 20;
    }
}
