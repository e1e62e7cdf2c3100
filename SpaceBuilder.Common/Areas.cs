using System.Collections.Generic;
using SpaceBuilder.Caching;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Lookups of the areas (regions) and their names per language. They read the cache first and,
    /// on a miss, load from ServiceDataProvider.
    /// </summary>
    public static class Areas
    {
        /// <summary>
        /// The area with this code; null for an empty, unknown or deleted code. All areas are
        /// loaded and cached together.
        /// </summary>
        public static Area GetArea(string areaCode, bool isRealTime)
        {
            if (string.IsNullOrEmpty(areaCode))
                return null;

            Area area;
            if (!GetAllAreas(isRealTime).TryGetValue(areaCode.Trim(), out area))
                return null;
            return area.IsDeletedInDataBase ? null : area;
        }

        /// <summary>
        /// The area's name per language code. readFromWriteDB reads past a stale cache entry from
        /// the writable database, as the administration does.
        /// </summary>
        public static Dictionary<string, string> GetAreaNameRes(string areaCode, bool readFromWriteDB)
        {
            string cacheKey = GetCacheKey_AreaNameRes(areaCode);
            Dictionary<string, string> areaNameRes = CacheRepository.Get(cacheKey, readFromWriteDB) as Dictionary<string, string>;
            if (areaNameRes == null)
            {
                areaNameRes = ServiceDataProvider.Instance().GetAreaNameRes(areaCode, readFromWriteDB);
                CacheRepository.Add(cacheKey, areaNameRes, CachingExpirationTypes.UntilOriginalDataChange);
            }
            return areaNameRes;
        }

        /// <summary>
        /// All areas keyed by AreaCode.
        /// </summary>
        private static Dictionary<string, Area> GetAllAreas(bool isRealTime)
        {
            string cacheKey = GetCacheKey_AllAreas();
            Dictionary<string, Area> areas = CacheRepository.Get(cacheKey, isRealTime) as Dictionary<string, Area>;
            if (areas == null)
            {
                int maxDepth;
                List<Area> allAreas = ServiceDataProvider.Instance().GetAllAreas(isRealTime, out maxDepth);
                areas = new Dictionary<string, Area>();
                foreach (Area area in allAreas)
                {
                    areas[area.AreaCode] = area;
                }
                CacheRepository.Add(cacheKey, areas, CachingExpirationTypes.UntilOriginalDataChange);
            }
            return areas;
        }

        private static string GetCacheKey_AllAreas()
        {
            return "Areas";
        }

        private static string GetCacheKey_AreaNameRes(string areaCode)
        {
            return string.Format("AreaNameRes:{0}", areaCode);
        }
    }
}
