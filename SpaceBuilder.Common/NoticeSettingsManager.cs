/*
 * Serves notice items and notice settings from CacheRepository and loads them from
 * NoticeDataProvider on a cache miss. Each loaded result is stored with UntilChanged expiry.
 * Site-wide settings are kept per notice way and user type. A member's settings fall back to a
 * copy of the site-wide ones when the member has none stored. A static counter is embedded in
 * every member key: updating the site-wide settings bumps it, so all cached member entries are
 * missed and rebuilt. Updating one member's settings writes to the store and then drops only that
 * member's entry.
 */
using System.Collections.Generic;
using System.Threading;
using SpaceBuilder.Caching;

namespace SpaceBuilder.Common
{
    public class NoticeSettingsManager
    {
        public static Dictionary<string, NoticeItem> GetNoticeItems(UserTypes userType)
        {
            string cacheKey = GetCacheKey_NoticeItems((int)userType);
            Dictionary<string, NoticeItem> noticeItems = CacheRepository.Get(cacheKey, false) as Dictionary<string, NoticeItem>;
            if (noticeItems == null)
            {
                noticeItems = NoticeDataProvider.Instance().GetNoticeItems(userType);
                CacheRepository.Add(cacheKey, noticeItems, CachingExpirationTypes.UntilChanged);
            }
            return noticeItems;
        }

        /// <summary>
        /// Searches the Person items first and then the Company items, so a key present in both
        /// yields the Person item. An item flagged IsDeletedInDataBase is reported as null, just
        /// like a missing key.
        /// </summary>
        public static NoticeItem GetNoticeItem(string itemKey)
        {
            Dictionary<string, NoticeItem> noticeItems = GetNoticeItems(UserTypes.Person);
            NoticeItem noticeItem = null;
            if (noticeItems.ContainsKey(itemKey)) noticeItem = noticeItems[itemKey];
            else
            {
                noticeItems = GetNoticeItems(UserTypes.Company);
                if (noticeItems.ContainsKey(itemKey)) noticeItem = noticeItems[itemKey];
            }
            if (noticeItem == null) return null;
            else if (noticeItem.IsDeletedInDataBase) return null;
            return noticeItem;
        }

        public static Dictionary<int, NoticeItem> GetGlobalNoticeSettings(string noticeWayCode, UserTypes userType, bool isRealTime)
        {
            string cacheKey = GetCacheKey_GlobalNoticeSettingss(noticeWayCode, (int)userType);
            Dictionary<int, NoticeItem> noticeItems = CacheRepository.Get(cacheKey, isRealTime) as Dictionary<int, NoticeItem>;
            if (noticeItems == null)
            {
                noticeItems = NoticeDataProvider.Instance().GetGlobalNoticeItemSettingss(isRealTime, noticeWayCode, userType);
                CacheRepository.Add(cacheKey, noticeItems, CachingExpirationTypes.UntilChanged);
            }
            return noticeItems;
        }

        /// <summary>
        /// The store is written first and then read back with isRealTime true. The cache therefore
        /// holds the stored version rather than the caller's dictionary.
        /// </summary>
        public static void UpdateGlobalNoticeSettings(string noticeWayCode, UserTypes userType, Dictionary<int, NoticeItem> noticeItems)
        {
            NoticeDataProvider.Instance().UpdateGlobalNoticeItemSettingss(noticeWayCode, noticeItems);
            string cacheKey = GetCacheKey_GlobalNoticeSettingss(noticeWayCode, (int)userType);
            Dictionary<int, NoticeItem> storedNoticeItems = NoticeDataProvider.Instance().GetGlobalNoticeItemSettingss(true, noticeWayCode, userType);
            CacheRepository.AddOrReplace(cacheKey, storedNoticeItems, CachingExpirationTypes.UntilChanged);
            // The members' cached settings were built from the old ones: their keys change.
            Interlocked.Increment(ref globalSettingsVersion);
        }

        public static void UpdateUserNoticeSettings(string noticeWayCode, int userID, Dictionary<int, NoticeItem> noticeItems)
        {
             NoticeDataProvider.Instance().UpdateUserNoticeItemSettingss(noticeWayCode, userID, noticeItems);
             // Removing the entry under the current version makes the next GetUserNoticeSettings
             // call rebuild it from the store.
             CacheRepository.Remove(GetCacheKey_UserNoticeSettings(noticeWayCode, userID));
        }

        public static Dictionary<int, NoticeItem> GetUserNoticeSettings(string noticeWayCode, int userID, bool isRealTime)
        {
            string cacheKey = GetCacheKey_UserNoticeSettings(noticeWayCode, userID);
            Dictionary<int, NoticeItem> noticeItems = CacheRepository.Get(cacheKey, isRealTime) as Dictionary<int, NoticeItem>;
            if (noticeItems == null)
            {
                noticeItems = new Dictionary<int, NoticeItem>();
                User user = Users.GetUser(userID, false);
                // For an unknown user the empty dictionary is returned without being cached, so
                // every call repeats the lookup.
                if (user == null) return noticeItems;
                Dictionary<int, NoticeItem> userNoticeItems = NoticeDataProvider.Instance().GetUserNoticeItemSettingss(noticeWayCode, userID);
                Dictionary<int, NoticeItem> globalNoticeItems = NoticeSettingsManager.GetGlobalNoticeSettings(noticeWayCode, user.UserType, isRealTime);
                // A member without stored settings gets a new dictionary copied from the site-wide
                // one. Adding or removing entries in it does not change the cached site-wide
                // dictionary.
                if (userNoticeItems == null || userNoticeItems.Count==0)
                {
                    noticeItems = new Dictionary<int, NoticeItem>(globalNoticeItems);
                }
                else
                {
                    // Stored member settings are used as they are; site-wide items missing from
                    // them are not merged in.
                    noticeItems = userNoticeItems;
                }
                CacheRepository.Add(cacheKey, noticeItems, CachingExpirationTypes.UntilChanged);
            }
            return noticeItems;
        }

        public static Dictionary<string, string> GetItemNameRes(int itemID)
        {
            string cacheKey = GetCacheKeyOfItemNameRes(itemID);
            Dictionary<string, string> nameRes = CacheRepository.Get(cacheKey, false) as Dictionary<string, string>;
            if (nameRes == null)
            {
                nameRes = NoticeDataProvider.Instance().GetItemNameRes(itemID);
                CacheRepository.Add(cacheKey, nameRes, CachingExpirationTypes.UntilChanged);
            }
            return nameRes;
        }

        /// <summary>
        /// For example, itemID 7 gives "NoticeItemNameRes:7".
        /// </summary>
        static string GetCacheKeyOfItemNameRes(int itemID)
        {
            return string.Format("NoticeItemNameRes:{0}", itemID);
        }

        /// <summary>
        /// Counts the updates of the site's settings; it is part of each member's key.
        /// </summary>
        static int globalSettingsVersion;

        /// <summary>
        /// With way code "a", user 5 and version 2 the key is
        /// "UserNoticeSettings::Code-a:UserID-5:2". Entries cached under version 1 are never read
        /// again. The counter is static, so it is shared by the whole process.
        /// </summary>
        static string GetCacheKey_UserNoticeSettings(string noticeWayCode, int userID)
        {
             return string.Format("UserNoticeSettings::Code-{0}:UserID-{1}:{2}", noticeWayCode, userID, globalSettingsVersion);
        }

        static string GetCacheKey_GlobalNoticeSettingss(string noticeWayCode, int userType)
        {
            return string.Format("GlobalNoticeSettingss::Code-{0}:UserType-{1}", noticeWayCode, userType);
        }

        /// <summary>
        /// The verbatim string is concatenated, not formatted, so "{0}" stays literal: user type 1
        /// gives "NoticeItems:UserType-{0}1".
        /// </summary>
        static string GetCacheKey_NoticeItems(int userType)
        {
           return @"NoticeItems:UserType-{0}" + userType;
        }
    }
}
