/*
 * Reads and writes members' privacy data through a read-through cache. The loading methods first
 * ask CacheRepository for a keyed entry and, on a miss, load it from PrivacyDataProvider and store
 * it with UntilChanged expiry. Every update method writes to the provider first. All of them
 * except the global one then re-read the current entry with isRealTime set to true, edit or
 * rebuild it, and store it with AddOrReplace. Settings are layered: the site's global settings
 * fill items a member has not set, and a member's special settings toward another member are
 * seeded from that member's own settings. The static globalSettingsVersion counter is part of the
 * keys of the layered entries, so bumping it makes them rebuild on their next read.
 */
using System.Collections.Generic;
using System.Threading;
using SpaceBuilder.Caching;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Has only static members and no state of its own apart from globalSettingsVersion; all other
    /// data lives in CacheRepository and the data provider.
    /// </summary>
    public class Privacys
    {
        #region GetPrivacyItems
        /// <summary>
        /// 取得隐私信息项集合
        /// </summary>
        /// <param name="isRealTime"></param>
        /// <returns></returns>
        public static List<PrivacyItem> GetPrivacyItems(bool isRealTime)
        {
            List<PrivacyItem> items = null;

            // A miss, or an entry of another type, gives null through the as cast and leads to a
            // load.
            items = CacheRepository.Get(GetCacheKey_PrivacyItems, isRealTime) as List<PrivacyItem>;
            if ( items == null)
            {
                // Unlike most loaders here, isRealTime is passed on to the provider as well as to
                // the cache.
                items = PrivacyDataProvider.Instance().GetPrivacyItems(isRealTime);
                CacheRepository.Add(GetCacheKey_PrivacyItems, items, CachingExpirationTypes.UntilChanged);
            }
            return items;
        }
        #endregion

        #region GetItemNameRes
        /// <summary>
        /// 取得隐私信息项的本地化键值
        /// </summary>
        /// <param name="itemID"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetItemNameRes(int itemID)
        {
            // Both resource lookups pass false for isRealTime, and their keys carry no version
            // number.
            string cacheKey=GetCacheKeyOfItemNameRes(itemID);

            Dictionary<string, string> valueList = CacheRepository.Get(cacheKey, false) as Dictionary<string, string>;
            if (valueList == null)
            {
                valueList = PrivacyDataProvider.Instance().GetItemNameRes(itemID);
                CacheRepository.Add(cacheKey, valueList, CachingExpirationTypes.UntilChanged);
            }

            return valueList;
        }
        #endregion

        #region GetDescriptionRes
        /// <summary>
        /// 取得隐私信息项的本地化键值
        /// </summary>
        /// <param name="itemID"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetDescriptionRes(int itemID)
        {
            // The key prefix differs from the name resources, so item 7 has one name entry and one
            // description entry.
            string cacheKey = GetCacheKeyOfDescriptionRes(itemID);

            Dictionary<string, string> valueList = CacheRepository.Get(cacheKey, false) as Dictionary<string, string>;
            if (valueList == null)
            {
                valueList = PrivacyDataProvider.Instance().GetDescriptionRes(itemID);
                CacheRepository.Add(cacheKey, valueList, CachingExpirationTypes.UntilChanged);
            }

            return valueList;
        }
        #endregion

        #region GetGlobalPrivacySettingss
        /// <summary>
        /// 取得全局隐私设置集合
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, PrivacyItemSettings> GetGlobalPrivacySettingss(bool isRealTime)
        {
            Dictionary<string, PrivacyItemSettings> privacySettingss = null;

            // The global key carries no version number, so UpdateGlobalPrivacySettingss replaces
            // this entry directly.
            privacySettingss = CacheRepository.Get(GetCacheKey_GlobalPrivacyItemSettingss, isRealTime) as Dictionary<string, PrivacyItemSettings>;
            if (privacySettingss == null)
            {
                // isRealTime is used only for the cache lookup; the provider call takes no flag.
                privacySettingss = PrivacyDataProvider.Instance().GetGlobalPrivacyItemSettingss();
                CacheRepository.Add(GetCacheKey_GlobalPrivacyItemSettingss, privacySettingss, CachingExpirationTypes.UntilChanged);
            }
            return privacySettingss;
        }
        #endregion

        #region UpdateGlobalPrivacySettingss
        /// <summary>
        /// 更新全局设置集合
        /// </summary>
        /// <param name="privacyItemSettingss"></param>
        public static void UpdateGlobalPrivacySettingss(List<PrivacyItemSettings> privacyItemSettingss)
        {
            // If the provider call throws, the cache entry and the version counter are left
            // unchanged.
            PrivacyDataProvider.Instance().UpdateGlobalPrivacyItemSettingss( privacyItemSettingss);
            CacheRepository.AddOrReplace(GetCacheKey_GlobalPrivacyItemSettingss, privacyItemSettingss, CachingExpirationTypes.UntilChanged); 
            // The members' cached settings were built from the old ones: their keys change.
            Interlocked.Increment(ref globalSettingsVersion);
        }
        #endregion

        #region UpdateUserPrivacyItemSettingss
        /// <summary>
        /// 更新用户的隐私设置集合
        /// </summary>
        /// <param name="userID"></param>
        public static void UpdateUserPrivacySettingss(int userID,List<PrivacyItemSettings> privacyItemSettingss)
        {
            PrivacyDataProvider.Instance().UpdateUserPrivacyItemSettingss(userID, privacyItemSettingss);

            // The data provider is written first. The cache is then rebuilt as a load rebuilds it:
            // the items given here over the global defaults, in a new dictionary, so that the
            // global one stays as it is. The entry is written only when loading the current
            // settings returned a dictionary.
            Dictionary<string, PrivacyItemSettings> currentPrivacyItemSettingss=GetUserPrivacyItemSettingss(userID, true);
            // The dictionary loaded above only decides whether the entry is written; its contents
            // are discarded and rebuilt below.
            if (currentPrivacyItemSettingss != null)
            {
                // Because the copy starts from the global settings, items the member set before
                // but left out of this list take the global values in the cached entry.
                currentPrivacyItemSettingss = new Dictionary<string, PrivacyItemSettings>(GetGlobalPrivacySettingss(true));

                foreach (PrivacyItemSettings privacySettings in privacyItemSettingss)
                {
                    // The indexer replaces instead of throwing, so a duplicate ItemKey keeps the
                    // last one: Blog:Friend then Blog:Private caches Blog as Private.
                    currentPrivacyItemSettingss[privacySettings.ItemKey] = privacySettings;
                }

                // The key carries the current version, so the entry lands under the key that the
                // next read builds.
                string cacheKey = GetCacheKey_UserPrivacyItemSettingss(userID);
                CacheRepository.AddOrReplace(cacheKey, currentPrivacyItemSettingss, CachingExpirationTypes.UntilChanged);
            }
        }
        #endregion

        #region GetUserPrivacyItemSettingss
        /// <summary>
        /// 取得用户的隐私设置集合
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>

        public static Dictionary<string, PrivacyItemSettings> GetUserPrivacyItemSettingss(int userID, bool isRealTime)
        {
            // The key is built once and used for both the lookup and the Add, so both use the same
            // version number.
            string cacheKey = GetCacheKey_UserPrivacyItemSettingss(userID);
            Dictionary<string, PrivacyItemSettings> privacySettingss = CacheRepository.Get(cacheKey, isRealTime) as Dictionary<string, PrivacyItemSettings>;

            if (privacySettingss == null)
            {
                privacySettingss = PrivacyDataProvider.Instance().GetUserPrivacyItemSettingss(userID);
                Dictionary<string, PrivacyItemSettings> globalPrivacySettingss = GetGlobalPrivacySettingss(isRealTime);

                // With no stored settings, the cached entry is the very dictionary instance that
                // GetGlobalPrivacySettingss returned, not a copy; UpdateUserPrivacySettingss makes
                // a new dictionary for that reason.
                if (privacySettingss == null || privacySettingss.Count == 0)
                {
                    privacySettingss = globalPrivacySettingss;
                }
                else
                {
                    //找出新的隐私项目
                    foreach (KeyValuePair<string, PrivacyItemSettings> privacyItemSetting in globalPrivacySettingss)
                    {
                        // The member's own values win and global items only fill gaps: member
                        // {Blog: Friend} over global {Blog: Public, Photo: Public} gives {Blog:
                        // Friend, Photo: Public}.
                        if (!privacySettingss.ContainsKey(privacyItemSetting.Key)) privacySettingss.Add(privacyItemSetting.Key, privacyItemSetting.Value);
                    }
                }

                // The merged result is cached, so a global item added later appears here only
                // after the key changes or the entry is replaced.
                CacheRepository.Add(cacheKey, privacySettingss, CachingExpirationTypes.UntilChanged);
            }

            return privacySettingss;
        }
        #endregion

        #region UpdateUserSpecialPrivacySettingss
        /// <summary>
        /// 更新用户特别的隐私设置集合
        /// </summary>
        /// <param name="userID"></param>
        public static void UpdateUserSpecialPrivacyItemSettingss(int userID, int toUserID,string toUserDisplayName,List<SpecialPrivacyItemSettings> specialPrivacyItemSettingss)
        {
            // After the provider write, two cache entries are kept in line: the pair's item
            // settings and the owner's special-user dictionary.
            PrivacyDataProvider.Instance().UpdateUserSpecialPrivacyItemSettingss(userID, toUserID,toUserDisplayName, specialPrivacyItemSettingss);

            //保存到缓存
            Dictionary<string, SpecialPrivacyItemSettings> orgSpecialPrivacyItemSettingss=GetUserSpecialPrivacyItemSettingss(userID, toUserID, true);

            //更新集合
            foreach(SpecialPrivacyItemSettings item in specialPrivacyItemSettingss) orgSpecialPrivacyItemSettingss[item.ItemKey] = item;

            string cacheKey=GetCacheKey_UserSpecialPrivacyItemSettingss(userID, toUserID);
            CacheRepository.AddOrReplace(cacheKey, orgSpecialPrivacyItemSettingss, CachingExpirationTypes.UntilChanged);

            //特别用户
            Dictionary<int, SpecialPrivacyUser> specialPrivacyUsers = GetSpecialPrivacyUsers(userID, true);
            // Being in this dictionary is what makes Validate use the pair's special settings; an
            // existing entry for toUserID is replaced.
            specialPrivacyUsers[toUserID] = new SpecialPrivacyUser() { UserID = userID, ToUserID = toUserID, ToUserDisplayName = toUserDisplayName };
            CacheRepository.AddOrReplace(GetCacheKey_SpecialPrivacyUsers(userID), specialPrivacyUsers, CachingExpirationTypes.UntilChanged);
        }
        #endregion

        #region DeleteSpecialPrivacyUser
        /// <summary>
        /// 删除用户特别的隐私设置集合
        /// </summary>
        /// <param name="userID"></param>
        public static void DeleteSpecialPrivacyUser(int userID,int toUserID)
        {
            PrivacyDataProvider.Instance().DeleteSpecialPrivacyUser(userID, toUserID);

            //保存到缓存
            Dictionary<int, SpecialPrivacyUser> specialPrivacyUsers = GetSpecialPrivacyUsers(userID, true);
            // Removing an absent member does nothing. The pair's special item settings stay
            // cached, but Validate reads them only while toUserID is in this dictionary.
            if (specialPrivacyUsers.ContainsKey(toUserID)) specialPrivacyUsers.Remove(toUserID);

            CacheRepository.AddOrReplace(GetCacheKey_SpecialPrivacyUsers(userID), specialPrivacyUsers, CachingExpirationTypes.UntilChanged);
        }
        #endregion

        #region GetUserPrivacyItemSettingss
        /// <summary>
        /// 取得用户特别的隐私设置集合
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="toUserID"></param>
        /// <returns></returns>
        public static Dictionary<string, SpecialPrivacyItemSettings> GetUserSpecialPrivacyItemSettingss(int userID, int toUserID, bool isRealTime)
        {
            string cacheKey = GetCacheKey_UserSpecialPrivacyItemSettingss(userID,toUserID);
            Dictionary<string, SpecialPrivacyItemSettings> privacyItemSettingss = null;

            privacyItemSettingss = CacheRepository.Get(cacheKey, isRealTime) as Dictionary<string, SpecialPrivacyItemSettings>;

            if (privacyItemSettingss == null)
            {
                privacyItemSettingss = PrivacyDataProvider.Instance().GetUserSpecialPrivacyItemSettingss(userID, toUserID);

                // The owner's merged settings, global defaults included, are the seed, so this
                // call also loads or builds that entry.
                Dictionary<string,PrivacyItemSettings> privacySettingss = GetUserPrivacyItemSettingss(userID,isRealTime);

                // Friendship is checked once per load and passed to each seeded entry, so a later
                // change in friendship shows only after the entry is rebuilt.
                bool isFriend = Friends.IsFriend(userID, toUserID);

                if (privacyItemSettingss == null || privacyItemSettingss.Count == 0)
                {
                    // The provider may return null or an empty dictionary; both take the seeding
                    // path.
                    if (privacyItemSettingss == null) privacyItemSettingss = new Dictionary<string, SpecialPrivacyItemSettings>();

                    //使用常规的隐私项设置作为特定隐私设置
                    SpecialPrivacyItemSettings specialPrivacyItemSettings;
                    foreach (KeyValuePair<string, PrivacyItemSettings> privacyItem in privacySettingss)
                    {
                        specialPrivacyItemSettings = new SpecialPrivacyItemSettings(privacyItem.Value, isFriend);
                        privacyItemSettingss.Add(privacyItem.Key, specialPrivacyItemSettings);
                    }
                }
                else
                {
                    //找出新的隐私项目
                    foreach (KeyValuePair<string, PrivacyItemSettings> privacyItem in privacySettingss)
                    {
                        // Stored special settings win; only items missing from them are seeded
                        // from the owner's settings.
                        if (!privacyItemSettingss.ContainsKey(privacyItem.Key))privacyItemSettingss.Add(privacyItem.Key, new SpecialPrivacyItemSettings(privacyItem.Value, isFriend));
                    }
                }

                CacheRepository.Add(cacheKey, privacyItemSettingss, CachingExpirationTypes.UntilChanged);
            }

            return privacyItemSettingss;
        }
        #endregion

        #region GetSpecialPrivacyUsers
        /// <summary>
        /// 取得特别的用户集合
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="isRealTime"></param>
        /// <returns></returns>
        public static Dictionary<int, SpecialPrivacyUser> GetSpecialPrivacyUsers(int userID,bool isRealTime)
        {
            string cacheKey = GetCacheKey_SpecialPrivacyUsers(userID);
            Dictionary<int, SpecialPrivacyUser> specialPrivacyUsers = null;

            specialPrivacyUsers = CacheRepository.Get(cacheKey, isRealTime) as Dictionary<int, SpecialPrivacyUser>;
            if (specialPrivacyUsers == null)
            {
                // The dictionary is keyed by the other member's ID, which Validate and the update
                // methods look up.
                specialPrivacyUsers = PrivacyDataProvider.Instance().GetSpecialPrivacyUsers(userID);

                CacheRepository.Add(cacheKey, specialPrivacyUsers, CachingExpirationTypes.UntilChanged);
            }

            return specialPrivacyUsers;
        }
        #endregion

        #region CreateStopedUser
        /// <summary>
        /// 创建屏蔽用户
        /// </summary>
        /// <param name="stopedUser"></param>
        public static void CreateStopedUser(StopedUser stopedUser)
        {
            PrivacyDataProvider.Instance().CreateStopedUser(stopedUser);

            //保存到缓存
            Dictionary<int, StopedUser> stopedUsers = GetStopedUsers(stopedUser.UserID,true);

            // Keyed by ToUserID, so stopping the same member twice replaces the entry instead of
            // throwing.
            stopedUsers[stopedUser.ToUserID] = stopedUser;

            // The key uses the stopping member's ID, matching what
            // GetStopedUsers(stopedUser.UserID) read above.
            string cacheKey = GetCacheKey_StopedUser(stopedUser.UserID);
            CacheRepository.AddOrReplace(cacheKey, stopedUsers, CachingExpirationTypes.UntilChanged);
        }
        #endregion

        #region DeleteStopedUser
        /// <summary>
        /// 删除屏蔽用户
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="toUserID"></param>
        public static void DeleteStopedUser(int userID,int toUserID)
        {
            PrivacyDataProvider.Instance().DeleteStopedUser(userID, toUserID);

            //保存到缓存
            Dictionary<int, StopedUser> stopedUsers = GetStopedUsers(userID, true);

            // Dictionary.Remove returns false instead of throwing when toUserID was not on the
            // list.
            stopedUsers.Remove(toUserID);

            string cacheKey = GetCacheKey_StopedUser(userID);
            CacheRepository.AddOrReplace(cacheKey, stopedUsers, CachingExpirationTypes.UntilChanged);
        }
        #endregion

        #region GetStopedUsers
        /// <summary>
        /// 取得屏蔽的用户
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="isRealTime"></param>
        /// <returns></returns>
        public static Dictionary<int, StopedUser> GetStopedUsers(int userID, bool isRealTime)
        {
            string cacheKey = GetCacheKey_StopedUser(userID);
            Dictionary<int, StopedUser> stopedUsers = null;

            stopedUsers = CacheRepository.Get(cacheKey, isRealTime) as Dictionary<int, StopedUser>;
            if (stopedUsers == null)
            {
                // The result is keyed by the stopped member's ID, which IsStopedUser checks.
                stopedUsers = PrivacyDataProvider.Instance().GetStopedUsers(userID);

                CacheRepository.Add(cacheKey, stopedUsers, CachingExpirationTypes.UntilChanged);
            }

            return stopedUsers;
        }
        #endregion

        #region GetPrivacyItemSettings
        /// <summary>
        /// 取得指定用户对指定隐私项的设置
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="itemKey"></param>
        /// <param name="isRealTime"></param>
        /// <returns></returns>
        public static PrivacyItemSettings GetPrivacyItemSettings(int userID,string itemKey,bool isRealTime)
        {
            // Null comes back both when no dictionary was loaded and when the item key is unknown,
            // so callers cannot tell the two apart.
            Dictionary<string, PrivacyItemSettings> itemSettingss = GetUserPrivacyItemSettingss(userID, isRealTime);
            if (itemSettingss == null) return null;

            if (itemSettingss.ContainsKey(itemKey))
                return itemSettingss[itemKey];
            else
                return null;
        }
        #endregion

        #region IsStopedUser
        /// <summary>
        /// 判断是否为屏蔽用户
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="toUserID"></param>
        /// <param name="isRealTime"></param>
        /// <returns></returns>
        public static bool IsStopedUser(int userID,int toUserID,bool isRealTime)
        {
            Dictionary<int, StopedUser> stopedUsers = GetStopedUsers(userID,isRealTime);

            // Direction matters: this asks whether toUserID is on userID's stopped list, not the
            // reverse.
            if (stopedUsers != null && stopedUsers.ContainsKey(toUserID))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region Validate
        /// <summary>
        /// 验证指定用户的某个隐私项设置
        /// </summary>
        /// <param name="userID">当前用户</param>
        /// <param name="toUser">隐私相关用户</param>
        /// <param name="itemKey">隐私项Key</param>
        /// <returns>是否允许访问</returns>
        public static bool Validate(int userID,User toUser,string itemKey)
        {
            //管理员有最大的权限
            if (toUser!=null&&toUser.IsContentAdministrator) return true;

            //屏蔽用户不允许访问
            if (toUser!=null && IsStopedUser(userID, toUser.UserID, false)) return false;

            //自已有全部权限
            if (toUser!=null && toUser.UserID == userID) return true;
            //优先特别的隐私用户
            Dictionary<int, SpecialPrivacyUser> specialPrivacyUsers = GetSpecialPrivacyUsers(userID,false);
            // The checks run in order: an administrator is allowed even when on the stopped list.
            // With toUser null, the first three checks and this branch are skipped, so an
            // anonymous viewer gets only Public items.
            if (toUser!=null && specialPrivacyUsers.ContainsKey(toUser.UserID))
            {
                Dictionary<string, SpecialPrivacyItemSettings> specialPrivacyItemSettings = GetUserSpecialPrivacyItemSettingss(userID, toUser.UserID,false);
                // A special member is refused an item missing from the special settings; there is
                // no fallback to the regular settings.
                if (specialPrivacyItemSettings.ContainsKey(itemKey)) return specialPrivacyItemSettings[itemKey].IsAllowed; else return false;
            }
            else
            {
                Dictionary<string, PrivacyItemSettings> privacySettings = GetUserPrivacyItemSettingss(userID,false);

                if (privacySettings.ContainsKey(itemKey))
                {
                    // Owner 3 marks Blog as Friend. Viewer 5, who is not an administrator, not
                    // stopped and not special, is allowed only if Friends.IsFriend(3, 5) is true.
                    switch (privacySettings[itemKey].PrivacyDegree)
                    {
                        case PrivacyDegree.Public:
                            return true;
                        case PrivacyDegree.Friend:
                            bool isFriend = (toUser!=null &&Friends.IsFriend(userID, toUser.UserID));
                            if (isFriend) return true; else { return false; }
                        case PrivacyDegree.Private:
                            return false;
                        default:
                            // Any other degree value is refused.
                            return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Item 7 gives "PrivacyItemNameRes:7".
        /// </summary>
        private static string GetCacheKeyOfItemNameRes(int itemID)
        {
            return string.Format("PrivacyItemNameRes:{0}", itemID);
        }

        private static string GetCacheKeyOfDescriptionRes(int itemID)
        {
            return string.Format("PrivacyDescriptionRes:{0}", itemID);
        }
        #endregion

        #region private methods
        /// <summary>
        /// The stopped and special-user keys carry no version, so a global settings update leaves
        /// these entries cached.
        /// </summary>
        private static string GetCacheKey_StopedUser(int userID)
        {
            return "StopedUsers:" + userID;
        }

        private static string GetCacheKey_SpecialPrivacyUsers(int userID)
        {
            return "SpecialPrivacyUsers:" + userID;
        }

        /// <summary>
        /// Counts the updates of the site's settings; it is part of each member's keys.
        /// </summary>
        private static int globalSettingsVersion;

        private static string GetCacheKey_UserSpecialPrivacyItemSettingss(int userID,int toUserID)
        {
            // The pair order matters: owner 3 toward member 5 gives
            // "UserSpecialPrivacyItemSettingss:3-5:0" before any update of the site's settings,
            // which is a different key from 5 toward 3.
            return string.Format("UserSpecialPrivacyItemSettingss:{0}-{1}:{2}", userID, toUserID, globalSettingsVersion);
        }

        /// <summary>
        /// Member 5 after two global updates gives "UserPrivacyItemSettingss:5:2". Entries under
        /// older numbers are no longer looked up.
        /// </summary>
        private static string GetCacheKey_UserPrivacyItemSettingss(int userID)
        {
            return "UserPrivacyItemSettingss:" + userID + ":" + globalSettingsVersion;
        }

        /// <summary>
        /// A constant key: one global entry is shared by all members.
        /// </summary>
        private static string GetCacheKey_GlobalPrivacyItemSettingss
        {
            get
            {
                return "GlobalPrivacyItemSettingss";
            }
        }

        /// <summary>
        /// A constant key: the item list is one shared entry, not held per member.
        /// </summary>
        private static string GetCacheKey_PrivacyItems
        {
            get
            {
                return "PrivacyItems";
            }
        }
        #endregion
     
    }
}
