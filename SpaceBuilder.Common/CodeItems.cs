using System.Collections.Generic;
using SpaceBuilder.Caching;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Lookups of the items of code sets. They read the cache first and, on a miss, load from
    /// ServiceDataProvider.
    /// </summary>
    public static class CodeItems
    {
        /// <summary>
        /// The code item's name per language code.
        /// </summary>
        public static Dictionary<string, string> GetCodeItemNameRes(string codeSetCode, int itemID)
        {
            string cacheKey = GetCacheKey_CodeItemNameRes(codeSetCode, itemID);
            Dictionary<string, string> codeItemNameRes = CacheRepository.Get(cacheKey, false) as Dictionary<string, string>;
            if (codeItemNameRes == null)
            {
                codeItemNameRes = ServiceDataProvider.Instance().GetCodeItemNameRes(codeSetCode, itemID);
                CacheRepository.Add(cacheKey, codeItemNameRes, CachingExpirationTypes.UntilOriginalDataChange);
            }
            return codeItemNameRes;
        }

        /// <summary>
        /// Code set "Job" and item 3 give "CodeItemNameRes:Job-3".
        /// </summary>
        private static string GetCacheKey_CodeItemNameRes(string codeSetCode, int itemID)
        {
            return string.Format("CodeItemNameRes:{0}-{1}", codeSetCode, itemID);
        }
    }
}
