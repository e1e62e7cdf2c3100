/*
 * Keeps users' friend records and a layered cache of them in step. Each friendship is handled as
 * two directed records, one per member. Every write raises FriendEvents before and after the
 * FriendDataProvider call, then patches cached data in place: single Friend records by ID, each
 * user's SimpleFriend list, and the BlockPagingID ID lists whose keys CacheKeyGenerator builds
 * from user, category and friendliness values. Reads look in CacheRepository first, fall back to
 * the provider, and store what it returns. Friendliness degrees and connection paths come from
 * sorted path lists cached per user and depth.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using SpaceBuilder.Caching;
using SpaceBuilder.Common;

namespace SpaceBuilder.Common
{
    public static class Friends
    {
        /// <summary>
        /// Record cap handed to the provider whenever it builds a user's friend ID list on a cache
        /// miss.
        /// </summary>
        private static readonly int MaxRecords = 10000;
        private static readonly int CachablePageCount = 20;
        /// <summary>
        /// Page size used by the short GetMyFriends overload and by GetFriends.
        /// </summary>
        private static readonly int CommonPageSize = 15;

        /// <summary>
        /// Builds one Friend object for each direction but sends only the userID-side object to the
        /// provider. The provider's return value becomes the reverse record's ID. After that, both
        /// records and every already-cached list that should now hold them are patched directly, so
        /// no cache entry has to be dropped.
        /// </summary>
        public static void CreateFriend(int userID, int friendUserID)
        {
            // Only userID's SimpleFriend list is checked, so a pair already linked from userID's
            // side is left untouched.
            if (IsFriend(userID, friendUserID)) return;

            Friend friend = new Friend();
            friend.UserID = userID;
            friend.FriendUserID = friendUserID;


            Friend otherFriend = new Friend();
            otherFriend.UserID = friendUserID;
            otherFriend.FriendUserID = userID;

            // The Before event fires ahead of the write and the After event only once it returns.
            // If the provider throws, neither the After event nor any cache patching happens.
            FriendEvents.BeforeFriendChange(friend, ObjectState.Create);

            FriendDataProvider dataProvider = FriendDataProvider.Instance();
            // The otherFriend object never goes through the provider itself; its ID is taken from
            // this call's return value.
            otherFriend.FriendID = dataProvider.CreateUpdateDeleteFriend(friend, DataProviderAction.Create);
            FriendEvents.AfterFriendChange(friend, ObjectState.Create);

            // Caching both records lets GetFriend(id, ...) serve either direction without a
            // provider read.
            CacheRepository.Add(GetCacheKey_Friend(friend.FriendID), friend, CachingExpirationTypes.RelativelyStatic);
            CacheRepository.Add(GetCacheKey_Friend(otherFriend.FriendID), otherFriend, CachingExpirationTypes.RelativelyStatic);

            //更新自己的List
            String key = GetCacheKey_AllSimpleFriends(friend.UserID);
            // Lists are patched only when already cached. An absent list is loaded in full from
            // the provider on its next read, and that load includes the new row.
            List<SimpleFriend> items = CacheRepository.Get(key, true) as List<SimpleFriend>;
            if (items != null)
            {
                items.Add(new SimpleFriend(friend));
                CacheRepository.AddOrReplace(key, items, CachingExpirationTypes.ActiveDependency);
            }
            //更新对方的List
            key = GetCacheKey_AllSimpleFriends(otherFriend.UserID);
            items = CacheRepository.Get(key, true) as List<SimpleFriend>;
            if (items != null)
            {
                items.Add(new SimpleFriend(otherFriend));
                CacheRepository.AddOrReplace(key, items, CachingExpirationTypes.ActiveDependency);
            }
            //更新所有相关的缓存数据
            KeyValuePair<string, List<string>> cu = new KeyValuePair<string, List<string>>("U", new List<string> { friend.UserID.ToString() });
            // The record's category IDs plus "0", which is the key GetBlockPagingIDCacheKey builds
            // for a null category. With no categories, only the "0" lists are touched.
            List<string> iNewC = friend.Categories.Select(n => n.CategoryID.ToString()).ToList();
            iNewC.Add("0");
            KeyValuePair<string, List<string>> cc = new KeyValuePair<string, List<string>>("C", iNewC);
            // The empty entry matches the key a null friendliness formats to. The record therefore
            // goes into both its friendliness-filtered lists and the unfiltered ones.
            KeyValuePair<string, List<string>> cf = new KeyValuePair<string, List<string>>("F", new List<string> { friend.Friendliness.ToString(), string.Empty });
            var cacheKeyBlockIDs = CacheKeyGenerator.Generate("FriendsBlockIDs", cu, cc, cf);
            //只在cache的首部插入此值
            foreach (var ck in cacheKeyBlockIDs)
            {
                // InsertIntoFirst puts the new ID at the head, so the newest friend leads each
                // cached list it belongs to.
                var iBlockIDs = CacheRepository.Get(ck, true) as BlockPagingID;
                if (iBlockIDs != null)
                {
                    iBlockIDs.InsertIntoFirst(friend.FriendID);
                    CacheRepository.AddOrReplace(ck, iBlockIDs, CachingExpirationTypes.ActiveDependency);
                }
            }
            // The other member's cached lists get the reverse record's ID in the same way.
            cu = new KeyValuePair<string, List<string>>("U", new List<string> { otherFriend.UserID.ToString() });
            // cc and cf are reused from the userID-side record, so the other member's lists are
            // matched on that record's categories and friendliness.
            foreach (var ck in CacheKeyGenerator.Generate("FriendsBlockIDs", cu, cc, cf))
            {
                var iBlockIDs = CacheRepository.Get(ck, true) as BlockPagingID;
                if (iBlockIDs != null)
                {
                    iBlockIDs.InsertIntoFirst(otherFriend.FriendID);
                    CacheRepository.AddOrReplace(ck, iBlockIDs, CachingExpirationTypes.ActiveDependency);
                }
            }

        }

        /// <summary>
        /// Friendliness is part of the FriendsBlockIDs key, so the caller passes the previous
        /// value. The ID is removed from the lists keyed by the old friendliness and put at the
        /// head of the lists keyed by the new one.
        /// </summary>
        public static void UpdateFriend(Friend friend, Friendliness oldFriendliness)
        {
            FriendEvents.BeforeFriendChange(friend, ObjectState.Update);

            FriendDataProvider dataProvider = FriendDataProvider.Instance();
            dataProvider.CreateUpdateDeleteFriend(friend, DataProviderAction.Update);

            FriendEvents.AfterFriendChange(friend, ObjectState.Update);

            //更新所有相关的缓存数据
            KeyValuePair<string, List<string>> cu = new KeyValuePair<string, List<string>>("U", new List<string> { friend.UserID.ToString() });
            List<string> iNewC = friend.Categories.Select(n => n.CategoryID.ToString()).ToList();
            iNewC.Add("0");
            KeyValuePair<string, List<string>> cc = new KeyValuePair<string, List<string>>("C", iNewC);
            // No empty entry here: the unfiltered-by-friendliness lists already hold the ID and
            // keep it in place, and the insert pass below skips them too.
            KeyValuePair<string, List<string>> cf = new KeyValuePair<string, List<string>>("F", new List<string> { oldFriendliness.ToString() });

            var cacheKeyBlockIDs = CacheKeyGenerator.Generate("FriendsBlockIDs", cu, cc, cf);
            foreach (var ck in cacheKeyBlockIDs)
            {
                var iBlockIDs = CacheRepository.Get(ck, true) as BlockPagingID;
                if (iBlockIDs != null)
                {
                    iBlockIDs.Remove(friend.FriendID);
                    CacheRepository.AddOrReplace(ck, iBlockIDs, CachingExpirationTypes.ActiveDependency);
                }
            }

            // Keys for the new friendliness. If it equals the old one, the ID is simply removed
            // from the same lists and moved to their head.
            cf = new KeyValuePair<string, List<string>>("F", new List<string> { friend.Friendliness.ToString() });

            cacheKeyBlockIDs = CacheKeyGenerator.Generate("FriendsBlockIDs", cu, cc, cf);
            //只在cache的首部插入此值
            foreach (var ck in cacheKeyBlockIDs)
            {
                var iBlockIDs = CacheRepository.Get(ck, true) as BlockPagingID;
                if (iBlockIDs != null)
                {
                    iBlockIDs.InsertIntoFirst(friend.FriendID);
                    CacheRepository.AddOrReplace(ck, iBlockIDs, CachingExpirationTypes.ActiveDependency);
                }
            }

            #region 更新SimpleFriend中对亲密度的变更
            // The user's own SimpleFriend entry is replaced by one built from the updated record,
            // so the cached list carries the new friendliness.
            String key = GetCacheKey_AllSimpleFriends(friend.UserID);
            List<SimpleFriend> simpleFriends = CacheRepository.Get(key, true) as List<SimpleFriend>;
            if (simpleFriends != null)
            {
                simpleFriends.RemoveAll(n => n.FriendID == friend.FriendID);
                simpleFriends.Add(new SimpleFriend(friend));
                CacheRepository.AddOrReplace(key, simpleFriends, CachingExpirationTypes.ActiveDependency);
            }

            key = GetCacheKey_AllSimpleFriends(friend.FriendUserID);
            simpleFriends = CacheRepository.Get(key, true) as List<SimpleFriend>;
            // The reverse record is found through the other member's list and GetFriend. Its
            // SimpleFriend entry is rebuilt from whatever that record currently holds; this method
            // does not change that record.
            Friend friend2 = GetFriend(friend.FriendUserID, friend.UserID);
            if (simpleFriends != null)
            {
                simpleFriends.RemoveAll(n => n.FriendID == friend2.FriendID);
                simpleFriends.Add(new SimpleFriend(friend2));
                CacheRepository.AddOrReplace(key, simpleFriends, CachingExpirationTypes.ActiveDependency);
            }
            #endregion

            // The cached single record is replaced last, after all the list patches.
            CacheRepository.AddOrReplace(GetCacheKey_Friend(friend.FriendID), friend, CachingExpirationTypes.RelativelyStatic);
        }

        /// <summary>
        /// Returns quietly when the record is missing or already marked deleted. Otherwise it
        /// removes both directions from the store and from every cached list either could sit in.
        /// </summary>
        public static void DeleteFriend(int friendID)
        {
            Friend friend = GetFriend(friendID, true);
            if (friend == null)
                return;

            FriendDataProvider dataProvider = FriendDataProvider.Instance();
            // Both members' groups and friendliness are read before the delete drops the groups' links.
            Friend reverse = GetFriend(friend.FriendUserID, friend.UserID) ?? friend;
            // Duplicates from the two directions are kept. "0" is appended further down, before
            // the keys are generated.
            List<string> iNewC = friend.Categories.Concat(reverse.Categories).Select(n => n.CategoryID.ToString()).ToList();

            FriendEvents.BeforeFriendChange(friend, ObjectState.Delete);
            // The provider's delete returns the reverse record's ID, which the cache cleanup below
            // needs.
            int reverseFriendID = dataProvider.CreateUpdateDeleteFriend(friend, DataProviderAction.Delete);
            FriendEvents.AfterFriendChange(friend, ObjectState.Delete);

            // GetFriend treats a flagged record as absent. Keeping this flagged copy in the cache
            // makes later lookups return null without a provider read, while the reverse record is
            // simply evicted.
            friend.IsDeletedInDataBase = true;

            CacheRepository.MarkDeletion(GetCacheKey_Friend(friend.FriendID), friend, CachingExpirationTypes.RelativelyStatic);
            CacheRepository.Remove(GetCacheKey_Friend(reverseFriendID));

            //清除SimpleFriend中的对应的值
            List<string> cacheKeys = new List<string>();
            cacheKeys.Add(GetCacheKey_AllSimpleFriends(friend.UserID));
            cacheKeys.Add(GetCacheKey_AllSimpleFriends(friend.FriendUserID));
            foreach (String key in cacheKeys)
            {
                List<SimpleFriend> simpleFriends = CacheRepository.Get(key, true) as List<SimpleFriend>;
                if (simpleFriends != null)
                {
                    // Each list holds only one of the two IDs, but testing both lets one predicate
                    // serve both users' lists.
                    simpleFriends.RemoveAll(n => n.FriendID == friend.FriendID || n.FriendID == reverseFriendID);
                    CacheRepository.AddOrReplace(key, simpleFriends, CachingExpirationTypes.ActiveDependency);
                }
            }

            //清除所有相关的缓存数据
            KeyValuePair<string, List<string>> cu = new KeyValuePair<string, List<string>>("U", new List<string> { friend.UserID.ToString(), friend.FriendUserID.ToString() });
            iNewC.Add("0");
            KeyValuePair<string, List<string>> cc = new KeyValuePair<string, List<string>>("C", iNewC);
            // U covers both users, and F covers both directions' friendliness plus the empty
            // unfiltered entry. The generated keys therefore reach every list either record could
            // have been inserted into.
            KeyValuePair<string, List<string>> cf = new KeyValuePair<string, List<string>>("F", new List<string> { friend.Friendliness.ToString(), reverse.Friendliness.ToString(), string.Empty });

            var cacheKeyBlockIDs = CacheKeyGenerator.Generate("FriendsBlockIDs", cu, cc, cf);
            foreach (var ck in cacheKeyBlockIDs)
            {
                var iBlockIDs = CacheRepository.Get(ck, true) as BlockPagingID;
                if (iBlockIDs != null)
                {
                    iBlockIDs.Remove(friend.FriendID);
                    iBlockIDs.Remove(reverseFriendID);
                    CacheRepository.AddOrReplace(ck, iBlockIDs, CachingExpirationTypes.ActiveDependency);
                }
            }
        }


        /// <summary>
        /// Membership is read from MultiUserCategoryManager here, not written. The old and new sets
        /// are compared as strings, and the ID is moved only between the FriendsBlockIDs lists that
        /// differ. For example, old {3,5} and new {5,8} give intersect {5}, insert {8} and delete
        /// {3}. A null newC counts as empty, so every old category is deleted.
        /// </summary>
        public static void UpdateFriendToGroup(int friendID, List<int> newC)
        {
            List<UserCategory> oldC = MultiUserCategoryManager.Instance(MultiUserCategoryItemKeys.Instance().Friend()).GetUserCategoriesOfItem(friendID, true);
            if (newC == null)
                newC = new List<int>();

            var iNewC = newC.Select(n => n.ToString()).ToList();
            var iOldC = oldC.Select(n => n.CategoryID.ToString()).ToList();

            var v_Intersect = iNewC.Select(n => n.ToString()).ToList().Intersect(iOldC).ToList();
            var iInsert = iNewC.Except(v_Intersect).ToList();
            var iDelete = iOldC.Except(v_Intersect).ToList();


            Friend friend = GetFriend(friendID, true);
            if (friend != null)
            {

                // Only removed categories are keyed, without "0". The unfiltered lists still hold
                // the friend and need no change.
                if (iDelete.Count > 0)
                {
                    KeyValuePair<string, List<string>> cu = new KeyValuePair<string, List<string>>("U", new List<string> { friend.UserID.ToString() });
                    KeyValuePair<string, List<string>> cc = new KeyValuePair<string, List<string>>("C", iDelete);
                    KeyValuePair<string, List<string>> cf = new KeyValuePair<string, List<string>>("F", new List<string> { friend.Friendliness.ToString(), string.Empty });

                    var cacheKeyBlockIDs = CacheKeyGenerator.Generate("FriendsBlockIDs", cu, cc, cf);
                    foreach (var ck in cacheKeyBlockIDs)
                    {
                        var iBlockIDs = CacheRepository.Get(ck, true) as BlockPagingID;
                        if (iBlockIDs != null)
                        {
                            iBlockIDs.Remove(friend.FriendID);
                            CacheRepository.AddOrReplace(ck, iBlockIDs, CachingExpirationTypes.ActiveDependency);
                        }
                    }
                }

                // Newly joined category lists get the ID at their head, as in CreateFriend.
                if (iInsert.Count > 0)
                {
                    KeyValuePair<string, List<string>> cu = new KeyValuePair<string, List<string>>("U", new List<string> { friend.UserID.ToString() });
                    KeyValuePair<string, List<string>> cc = new KeyValuePair<string, List<string>>("C", iInsert);
                    KeyValuePair<string, List<string>> cf = new KeyValuePair<string, List<string>>("F", new List<string> { friend.Friendliness.ToString(), string.Empty });

                    var cacheKeyBlockIDs = CacheKeyGenerator.Generate("FriendsBlockIDs", cu, cc, cf);
                    //只在cache的首部插入此值
                    foreach (var ck in cacheKeyBlockIDs)
                    {
                        var iBlockIDs = CacheRepository.Get(ck, true) as BlockPagingID;
                        if (iBlockIDs != null)
                        {
                            iBlockIDs.InsertIntoFirst(friend.FriendID);
                            CacheRepository.AddOrReplace(ck, iBlockIDs, CachingExpirationTypes.ActiveDependency);
                        }
                    }
                }

            }
        }



        /// <summary>
        /// On a cache miss, the provider is read and its result is added under the record key.
        /// Records flagged by DeleteFriend come back as null, the same as missing ones.
        /// </summary>
        public static Friend GetFriend(int friendID, bool isRealTime)
        {
            string key = GetCacheKey_Friend(friendID);
            Friend friend = CacheRepository.Get(key, isRealTime) as Friend;
            if (friend == null)
            {
                friend = FriendDataProvider.Instance().GetFriend(friendID);
                CacheRepository.Add(key, friend, CachingExpirationTypes.RelativelyStatic);
            }

            return friend == null ? null : (friend.IsDeletedInDataBase ? null : friend);
        }

        /// <summary>
        /// Finds the record pointing from userID to toUserID by scanning userID's SimpleFriend
        /// list. Returns null when no entry matches.
        /// </summary>
        public static Friend GetFriend(int userID, int toUserID)
        {
            List<SimpleFriend> friends = GetAllSimpleFriends(userID, null, true);
            foreach (SimpleFriend friend in friends)
            {
                if (friend.FriendUserID == toUserID)
                    return GetFriend(friend.FriendID, true);
            }

            return null;
        }

        /// <summary>
        /// The full list per user is cached once, and the category filter is applied on every call.
        /// A null or non-positive categoryID returns the list exactly as held in the cache, while a
        /// positive one returns a new filtered list.
        /// </summary>
        public static List<SimpleFriend> GetAllSimpleFriends(int userID, int? categoryID, bool isRealTime)
        {
            string key = GetCacheKey_AllSimpleFriends(userID);

            List<SimpleFriend> friends = CacheRepository.Get(key, isRealTime) as List<SimpleFriend>;
            if (friends == null)
            {
                friends = FriendDataProvider.Instance().GetSimpleFriends(userID, isRealTime);
                CacheRepository.Add(key, friends, CachingExpirationTypes.RelativelyStatic);
            }

            if (categoryID != null && categoryID.Value > 0)
                return friends.Where(n => n.CategoryIDs.Contains(categoryID.Value)).ToList();
            else
                return friends;
        }

        /// <summary>
        /// Projects the friend list to the users on the other side of each record.
        /// </summary>
        public static List<int> GetFriendUserIDs(int userID)
        {
            var friends = GetAllSimpleFriends(userID, null, true);
            if (friends != null)
                return friends.Select(n => n.FriendUserID).ToList();
            else
                return null;
        }

        /// <summary>
        /// Uses the plain "FriendIDs:" list, not the filtered FriendsBlockIDs lists. topNumber IDs
        /// are taken before hidden records are dropped, so fewer than topNumber friends can come
        /// back.
        /// </summary>
        public static IList<Friend> GetTopFriends(int userID, bool includeHidden, int topNumber)
        {
            BlockPagingID blockPagingID = GetBlockPagingID_Friend(userID, false);
            return PopulateFriendsFromIDs(blockPagingID.GetTopIDs(topNumber), includeHidden, false);

        }

        /// <summary>
        /// Unfiltered by keyword, with the default page size.
        /// </summary>
        public static PagingDataSet<Friend> GetMyFriends(int userID, int? categoryID, Friendliness? friendliness, int pageIndex)
        {
            return GetMyFriends(string.Empty, userID, categoryID, friendliness, pageIndex, CommonPageSize);
        }

        /// <summary>
        /// Without a keyword, a page is cut from the cached ID list for this user, category and
        /// friendliness, which the write methods keep patched. With a keyword, the user's
        /// SimpleFriend list is filtered in memory and paged as loaded records. Hidden friends are
        /// included on both paths.
        /// </summary>
        public static PagingDataSet<Friend> GetMyFriends(string keyword, int userID, int? categoryID, Friendliness? friendliness, int pageIndex, int pageSize)
        {
            IList<int> pagingFriendIDs = null;
            int totalRecords = 0;
            IList<Friend> pagingFriends = null;
            if (string.IsNullOrEmpty(keyword))
            {
                string cacheKey = GetBlockPagingIDCacheKey(userID, categoryID, friendliness);

                BlockPagingID blockPagingID = CacheRepository.Get(cacheKey, true) as BlockPagingID;
                if (blockPagingID == null)
                {
                    // The list is cached with the same ActiveDependency type that the write
                    // methods use when they replace it.
                    blockPagingID = FriendDataProvider.Instance().GetFriendIDs(userID, categoryID, friendliness, MaxRecords, MaxRecords, 1);
                    CacheRepository.Add(cacheKey, blockPagingID, CachingExpirationTypes.ActiveDependency);
                }

                totalRecords = blockPagingID.TotalRecords;
                pagingFriendIDs = blockPagingID.GetPagingIDs(pageSize, pageIndex);
                pagingFriends = PopulateFriendsFromIDs(pagingFriendIDs, true, true);
            }
            else
            {
                // Matching is case-insensitive through lowercasing both sides. A friend matches
                // when any of the four names contains the keyword and, if friendliness is given,
                // that value is equal too.
                keyword = keyword.ToLower();
                var allSimpleFriends = GetAllSimpleFriends(userID, categoryID, true);
                var filterFriends = allSimpleFriends.Where(n => (friendliness == null || n.Friendliness == friendliness)
                                                                && (n.NoteName.ToLower().Contains(keyword)
                                                                    || n.CommonName.ToLower().Contains(keyword)
                                                                    || n.UserName.ToLower().Contains(keyword)
                                                                    || n.NickName.ToLower().Contains(keyword)))
                                                    .Select(n => GetFriend(n.FriendID, true))
                                                    .Where(n => n != null)
                                                    .ToList();
                BlockPagingData<Friend> paging = new BlockPagingData<Friend>(filterFriends);
                pagingFriends = paging.GetPagingDatas(pageSize, pageIndex);
                totalRecords = paging.TotalRecords;
            }

            return new PagingDataSet<Friend>(pagingFriends) { PageIndex = pageIndex, PageSize = pageSize, TotalRecords = totalRecords };
        }

        /// <summary>
        /// Hidden records are left out of the page, but TotalRecords counts the whole list
        /// including them. A page can therefore hold fewer items than PageSize.
        /// </summary>
        public static PagingDataSet<Friend> GetFriends(int userID, int pageIndex)
        {
            BlockPagingID blockPagingID = GetBlockPagingID_Friend(userID, false);

            List<int> pagingIDs = blockPagingID.GetPagingIDs(CommonPageSize, pageIndex);

            return new PagingDataSet<Friend>(PopulateFriendsFromIDs(pagingIDs, false, false)) { PageIndex = pageIndex, PageSize = CommonPageSize, TotalRecords = blockPagingID.TotalRecords };
        }

        /// <summary>
        /// None of the write methods here patch this key, so friendship changes appear in it only
        /// after the Volatile entry is gone and the list is rebuilt from the provider.
        /// </summary>
        private static BlockPagingID GetBlockPagingID_Friend(int userID, bool isRealTime)
        {
            string key = GetCacheKey_FriendIDs(userID);

            BlockPagingID blockPagingID = CacheRepository.Get(key, isRealTime) as BlockPagingID;
            if (blockPagingID == null)
            {
                blockPagingID = FriendDataProvider.Instance().GetFriendIDs(MaxRecords, userID);
                CacheRepository.Add(key, blockPagingID, CachingExpirationTypes.Volatile);
            }

            return blockPagingID;
        }

        /// <summary>
        /// Each friend's user is loaded and kept if online. The result is cached as Volatile, so it
        /// reflects online status as of the time it was built.
        /// </summary>
        public static IList<PersonUser> GetOnlineFriends(int userID)
        {
            string key = GetCacheKey_OnlineFriends(userID);

            IList<PersonUser> onlineFriends = CacheRepository.Get(key, false) as IList<PersonUser>;
            if (onlineFriends == null)
            {

                onlineFriends = new List<PersonUser>();
                List<int> userIDs = GetFriendUserIDs(userID);
                foreach (int friendUserID in userIDs)
                {
                    PersonUser friend = Users.GetUser(friendUserID, false) as PersonUser;
                    if (friend != null && friend.IsOnline)
                        onlineFriends.Add(friend);
                }

                CacheRepository.Add(key, onlineFriends, CachingExpirationTypes.Volatile);
            }

            return onlineFriends;
        }

        /// <summary>
        /// The result is stored under both argument orders, so a later call with the users swapped
        /// hits the cache too.
        /// </summary>
        public static IList<PersonUser> GetMutualFriends(int fromUserID, int toUserID)
        {
            string key = GetCacheKey_MutualFriends(fromUserID, toUserID);
            string key2 = GetCacheKey_MutualFriends(toUserID, fromUserID);

            IEnumerable<int> mutualFriendIDs = CacheRepository.Get(key, false) as IEnumerable<int>;
            if (mutualFriendIDs == null)
                mutualFriendIDs = CacheRepository.Get(key2, false) as IEnumerable<int>;

            if (mutualFriendIDs == null)
            {
                List<int> fromFriendUserIDs = GetFriendUserIDs(fromUserID);
                List<int> toFriendUserIDs = GetFriendUserIDs(toUserID);
                // Intersect is deferred. The cached value is this query over the two lists taken
                // here, and each enumeration recomputes the same result from them.
                mutualFriendIDs = fromFriendUserIDs.Intersect<int>(toFriendUserIDs);

                CacheRepository.Add(key, mutualFriendIDs, CachingExpirationTypes.Volatile);
                CacheRepository.Add(key2, mutualFriendIDs, CachingExpirationTypes.Volatile);
            }

            IList<PersonUser> mutualFriends = new List<PersonUser>();
            foreach (int userID in mutualFriendIDs)
            {
                PersonUser friend = Users.GetUser(userID, false) as PersonUser;
                if (friend != null)
                    mutualFriends.Add(friend);
            }

            return mutualFriends;
        }

        /// <summary>
        /// Keeps the order of friendIDs and skips IDs whose record is missing or flagged deleted.
        /// Hidden records are also skipped unless includeHidden is set.
        /// </summary>
        private static IList<Friend> PopulateFriendsFromIDs(IEnumerable<int> friendIDs, bool includeHidden, bool isRealTime)
        {
            IList<Friend> friends = new List<Friend>();
            foreach (int friendID in friendIDs)
            {
                Friend friend = GetFriend(friendID, isRealTime);
                if (friend != null && (includeHidden || (!includeHidden && !friend.IsHidden)))
                    friends.Add(friend);
            }

            return friends;
        }

        /// <summary>
        /// A null friend list counts as no friendship.
        /// </summary>
        public static bool IsFriend(int userID, int toUserID)
        {
            List<int> userIDs = GetFriendUserIDs(userID);
            return userIDs == null ? false : userIDs.Contains(toUserID);
        }

        /// <summary>
        /// Looks only at paths of up to three steps that end at toUserID, taking them in their
        /// cached sort order. A degree-1 path with Distance -1, 0, 1, 2, 4 or 8 returns the
        /// matching closeness, and a degree-2 or degree-3 path returns Degree2 or Degree3. A path
        /// fitting neither switch falls through to the next path, for example a degree-1 path with
        /// Distance 3, or one with Distance 10 or more, which reaches the degree switch and matches
        /// no case. If nothing matches, Degree31 is returned.
        /// </summary>
        public static Friendliness GetFriendliness(int userID, int toUserID)
        {
            if (userID == toUserID)
            {
                return Friendliness.Yourself;
            }
            else
            {
                List<FriendConnectPath> paths = GetConnectPaths(userID, 3, toUserID);
                for (int i = 0; i < paths.Count; i++)
                {
                    if (paths[i].ToUserID == toUserID)
                    {

                        if (paths[i].Degree == 1 && paths[i].Distance < 10)
                        {
                            switch (paths[i].Distance)
                            {
                                case -1:
                                    return Friendliness.Degree1;
                                case 0:
                                    return Friendliness.BosomFriend;
                                case 1:
                                    return Friendliness.GoodFriend;
                                case 2:
                                    return Friendliness.Friend;
                                case 4:
                                    return Friendliness.Acquaintance;
                                case 8:
                                    return Friendliness.WithoutMeet;
                            }
                        }
                        else
                        {
                            switch (paths[i].Degree)
                            {
                                case 2:
                                    return Friendliness.Degree2;
                                case 3:
                                    return Friendliness.Degree3;
                            }
                        }
                    }
                }

                return Friendliness.Degree31;
            }
        }

        /// <summary>
        /// Because the cached list is sorted, index 0 is the first path within two steps under
        /// FriendConnectPath's ordering. Returns null when toUserID is not reachable.
        /// </summary>
        public static FriendConnectPath GetConnectPath(int fromUserID, int toUserID)
        {
            List<FriendConnectPath> fromUserPaths = GetConnectPaths(fromUserID, 2, toUserID);
            if (fromUserPaths.Count > 0)
            {
                return fromUserPaths[0];
            }

            return null;
        }

        /// <summary>
        /// When the flag is set, only paths whose degree equals degree exactly are kept, rather
        /// than all paths up to it.
        /// </summary>
        public static List<FriendConnectPath> GetConnectPaths(int fromUserID, int degree, bool onlyThieDegree)
        {
            if (onlyThieDegree)
            {
                List<FriendConnectPath> _ConnectPaths = GetConnectPaths(fromUserID, degree);
                List<FriendConnectPath> _newConnectPaths = new List<FriendConnectPath>();

                foreach (FriendConnectPath _path in _ConnectPaths)
                {
                    if (_path.Degree == degree)
                        _newConnectPaths.Add(_path);
                }

                return _newConnectPaths;
            }
            else
            {
                return GetConnectPaths(fromUserID, degree);
            }
        }

        /// <summary>
        /// Pages in memory with a 1-based index. For example, pageIndex 2 and pageSize 10 give
        /// first 10 and last 21, so items 11 to 20 are kept and the loop stops at 21. A pageIndex
        /// below 1 is treated as 1, and totalRecords is always the full count.
        /// </summary>
        public static List<FriendConnectPath> GetConnectPaths(int fromUserID, int degree, bool onlyThieDegree, int pageIndex, int pageSize, out int totalRecords)
        {
            List<FriendConnectPath> allConnectPaths = GetConnectPaths(fromUserID, degree, onlyThieDegree);
            List<FriendConnectPath> realConnectPaths = new List<FriendConnectPath>();

            if (pageIndex < 1) pageIndex = 1;
            int index = 1, first = (pageIndex - 1) * pageSize, last = first + pageSize + 1;

            foreach (FriendConnectPath _Path in allConnectPaths)
            {
                if (index >= last)
                    break;

                if (index > first && index < last)
                {
                    realConnectPaths.Add(_Path);
                }

                index++;
            }

            totalRecords = allConnectPaths.Count;

            return realConnectPaths;
        }

        public static List<FriendConnectPath> GetConnectPaths(int fromUserID, int degree)
        {
            return GetConnectPaths(fromUserID, degree, 0);
        }

        /// <summary>
        /// Paths to every target are fetched once per user and depth, sorted before caching as
        /// Dynamic, and then filtered per call. One cached list thus serves every toUserID, and 0
        /// returns the whole list.
        /// </summary>
        public static List<FriendConnectPath> GetConnectPaths(int fromUserID, int degree, int toUserID)
        {
            string key = GetCacheKey_FriendConnectPaths(fromUserID, degree);
            List<FriendConnectPath> _ConnectPaths = CacheRepository.Get(key, false) as List<FriendConnectPath>;
            if (_ConnectPaths == null)
            {
                FriendDataProvider dataProvider = FriendDataProvider.Instance();
                _ConnectPaths = dataProvider.GetConnectPaths(fromUserID, degree, 0);
                _ConnectPaths.Sort();
                CacheRepository.Add(key, _ConnectPaths, CachingExpirationTypes.Dynamic);
            }

            if (toUserID == 0)
            {
                return _ConnectPaths;
            }
            else
            {
                List<FriendConnectPath> newPaths = new List<FriendConnectPath>();
                for (int i = 0; i < _ConnectPaths.Count; i++)
                {
                    if (_ConnectPaths[i].ToUserID == toUserID)
                        newPaths.Add(_ConnectPaths[i]);
                }

                return newPaths;
            }
        }

        /// <summary>
        /// A null isFriend returns every favorite user. true or false keeps only favorites whose
        /// ItemID is, or is not, in userID's friend list.
        /// </summary>
        public static IList<Favorite> GetFavoriteUsers(int userID, bool? isFriend)
        {
            IList<Favorite> favoriteUsers = FavoriteManager.Instance(FavoriteItemKeys.Instance().Users()).GetFavoritesOfUser(userID);
            IList<Favorite> _FavoriteUsers = new List<Favorite>();

            foreach(Favorite _Favorite in favoriteUsers)
            {
                if (isFriend != null)
                {
                    if (isFriend.Value == Friends.IsFriend(userID, _Favorite.ItemID))
                        _FavoriteUsers.Add(_Favorite);
                }
                else
                {
                    _FavoriteUsers.Add(_Favorite);
                }
            }

            return _FavoriteUsers;
        }


        #region CacheKey Functions

        private static string GetCacheKey_AllSimpleFriends(int userID)
        {
            return string.Format("AllSimpleFriends::U-{0}", userID);
        }

        private static string GetCacheKey_FriendConnectPaths(int fromUserID, int degree)
        {
            return string.Format("FriendConnectPaths::{0}-{1}", fromUserID, degree);
        }

        /// <summary>
        /// The key is ordered by its two user IDs, which is why GetMutualFriends writes both
        /// orders.
        /// </summary>
        private static string GetCacheKey_MutualFriends(int userID, int userID2)
        {
            return string.Format("MutualFriends:{0}:{1}", userID, userID2);
        }

        private static string GetCacheKey_OnlineFriends(int userID)
        {
            return "OnlineFriends:" + userID;
        }

        private static string GetCacheKey_FriendIDs(int userID)
        {
            return "FriendIDs:" + userID;
        }

        private static string GetCacheKey_Friend(int friendID)
        {
            return "Friend:" + friendID;
        }

        /// <summary>
        /// A null categoryID gives the "0" key and a null friendliness formats as an empty string:
        /// the unfiltered keys that the update methods patch through their "0" C and empty F entries.
        /// </summary>
        private static string GetBlockPagingIDCacheKey(int userID, int? categoryID, Friendliness? friendliness)
        {
            return CacheKeyGenerator.Generate("FriendsBlockIDs"
                , new Dictionary<string, string>{{"U",userID.ToString()}
                ,{"C",(categoryID ?? 0).ToString()}
                ,{"F",friendliness.ToString()}});
        }
        #endregion
    }
}
