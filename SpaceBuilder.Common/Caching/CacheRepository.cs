using System;
using System.Web;
using System.Web.Caching;
using SpaceBuilder.Common;

namespace SpaceBuilder.Caching
{
    /// <summary>
    /// The site's object cache, kept in ASP.NET's cache (HttpRuntime.Cache, which also works
    /// outside ASP.NET). Each entry lives for the period of its CachingExpirationTypes.
    /// </summary>
    public static class CacheRepository
    {
        /// <summary>
        /// What the cache holds under a key: the value and when it was written.
        /// </summary>
        private sealed class CacheEntry
        {
            public object Value;
            public DateTime WrittenAt;
            public TimeSpan Period;

            /// <summary>
            /// Written within its period. A sliding entry that reads have kept alive longer is
            /// no longer fresh.
            /// </summary>
            public bool IsFresh
            {
                get { return DateTime.UtcNow - WrittenAt <= Period; }
            }
        }

        /// <summary>
        /// The cached value, or null. A real-time read takes only an entry written within its
        /// period; otherwise any entry still held is returned.
        /// </summary>
        public static object Get(string key, bool isRealTime)
        {
            CacheEntry entry = HttpRuntime.Cache.Get(key) as CacheEntry;
            if (entry == null)
                return null;
            if (isRealTime && !entry.IsFresh)
                return null;
            return entry.Value;
        }

        /// <summary>
        /// Stores the value unless a fresh entry is already held under the key. A null value
        /// stores nothing.
        /// </summary>
        public static void Add(string key, object value, CachingExpirationTypes expirationType)
        {
            if (value == null)
                return;

            CacheEntry entry = HttpRuntime.Cache.Get(key) as CacheEntry;
            if (entry != null && entry.IsFresh)
                return;

            Insert(key, value, expirationType);
        }

        /// <summary>
        /// Stores the value in place of whatever the key holds. A null value removes the entry.
        /// </summary>
        public static void AddOrReplace(string key, object value, CachingExpirationTypes expirationType)
        {
            if (value == null)
            {
                Remove(key);
                return;
            }

            Insert(key, value, expirationType);
        }

        /// <summary>
        /// Keeps a deleted object under its key, flagged IsDeletedInDataBase, so that readers
        /// get the deletion instead of loading the object again.
        /// </summary>
        public static void MarkDeletion(string key, object value, CachingExpirationTypes expirationType)
        {
            SPBEntity entity = value as SPBEntity;
            if (entity != null)
                entity.IsDeletedInDataBase = true;

            AddOrReplace(key, value, expirationType);
        }

        public static void Remove(string key)
        {
            HttpRuntime.Cache.Remove(key);
        }

        private static void Insert(string key, object value, CachingExpirationTypes expirationType)
        {
            bool sliding;
            TimeSpan period = GetPeriod(expirationType, out sliding);

            CacheEntry entry = new CacheEntry();
            entry.Value = value;
            entry.WrittenAt = DateTime.UtcNow;
            entry.Period = period;

            if (sliding)
                HttpRuntime.Cache.Insert(key, entry, null, Cache.NoAbsoluteExpiration, period);
            else
                HttpRuntime.Cache.Insert(key, entry, null, period == TimeSpan.MaxValue ? Cache.NoAbsoluteExpiration : DateTime.UtcNow.Add(period), Cache.NoSlidingExpiration);
        }

        /// <summary>
        /// The period of each expiration type, and whether reads extend it.
        /// </summary>
        private static TimeSpan GetPeriod(CachingExpirationTypes expirationType, out bool sliding)
        {
            switch (expirationType)
            {
                case CachingExpirationTypes.Volatile:
                case CachingExpirationTypes.UntilOneMinute:
                    sliding = false;
                    return TimeSpan.FromMinutes(1);
                case CachingExpirationTypes.Dynamic:
                case CachingExpirationTypes.UntilTwoMinutes:
                    sliding = false;
                    return TimeSpan.FromMinutes(2);
                case CachingExpirationTypes.ShortTermRelatedData:
                case CachingExpirationTypes.UntilMinutesElapsed:
                    sliding = false;
                    return TimeSpan.FromMinutes(5);
                case CachingExpirationTypes.ActiveDependency:
                case CachingExpirationTypes.UseSliding:
                case CachingExpirationTypes.UsualObjectCollection:
                case CachingExpirationTypes.ObjectData:
                    sliding = true;
                    return TimeSpan.FromMinutes(10);
                case CachingExpirationTypes.SingleObject:
                case CachingExpirationTypes.UsualSingleObject:
                    sliding = true;
                    return TimeSpan.FromMinutes(20);
                case CachingExpirationTypes.UserModifiable:
                case CachingExpirationTypes.UserDefinedDataSource:
                    sliding = true;
                    return TimeSpan.FromMinutes(30);
                case CachingExpirationTypes.UntilNextBulkUpdate:
                    sliding = false;
                    return TimeSpan.FromMinutes(30);
                case CachingExpirationTypes.UntilOneHour:
                    sliding = false;
                    return TimeSpan.FromHours(1);
                case CachingExpirationTypes.UntilChanged:
                case CachingExpirationTypes.UntilDataUpdated:
                case CachingExpirationTypes.UntilCollectionChanged:
                case CachingExpirationTypes.UntilGotAndRemovedOrChanged:
                case CachingExpirationTypes.UntilOriginalDataChange:
                    sliding = true;
                    return TimeSpan.FromHours(1);
                case CachingExpirationTypes.RelativelyStatic:
                    sliding = true;
                    return TimeSpan.FromHours(2);
                case CachingExpirationTypes.Immutable:
                    sliding = true;
                    return TimeSpan.FromDays(1);
                case CachingExpirationTypes.UntilAppRestart:
                    sliding = false;
                    return TimeSpan.MaxValue;
                default:
                    // Default, UseAbsolute and UseAsAbsoluteDefaultTime.
                    sliding = false;
                    return TimeSpan.FromMinutes(10);
            }
        }
    }
}
