using System.Collections.Generic;
using System.Data.SqlClient;
using SpaceBuilder;
using SpaceBuilder.Caching;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Static lookups that read the cache first and, on a miss, load from ServiceDataProvider and
    /// cache the result.
    /// </summary>
    public class CodeSets
    {
        #region Functions

        public static Dictionary<string, string> GetCodeSetNameRes(string codeSetCode)
        {
            string cacheKey = GetCacheKeyOfCodeSetNameRes(codeSetCode);
            Dictionary<string, string> _codeSetNameRes = CacheRepository.Get(cacheKey, false) as Dictionary<string, string>;

            if (_codeSetNameRes == null)
            {
                _codeSetNameRes = ServiceDataProvider.Instance().GetCodeSetNameRes(codeSetCode);

                CacheRepository.Add(cacheKey, _codeSetNameRes, CachingExpirationTypes.UntilOriginalDataChange);
            }

            return _codeSetNameRes;
        }

        #endregion

        #region Functions

        private static string GetCacheKeyOfCodeSetNameRes(string codeSetCode)
        {
            return string.Format("CodeSetNameRes:{0}", codeSetCode);
        }

        public static string GetCacheKeyOfCodeSets()
        {
            // One shared key for the whole dictionary. Single code sets use the "CodeSet:" prefix
            // instead, so the two entries never share a key.
            return "CodeSets";
        }

        public static string GetCacheKeyOfSingleCodeSet(string codeSetCode)
        {
            return string.Format("CodeSet:{0}", codeSetCode);
        }

        #endregion
                
        #region Get
        /// <summary>
        /// 获取代码集
        /// </summary>
        /// <param name="codeSetCode"></param>
        /// <returns></returns>
        public static CodeSet GetCodeSet(string codeSetCode)
        {
            string cacheKey = GetCacheKeyOfSingleCodeSet(codeSetCode);
            CodeSet _codeset = CacheRepository.Get(cacheKey, false) as CodeSet;
            if (_codeset == null)
            {
                _codeset = ServiceDataProvider.Instance().GetCodeSet(codeSetCode);

                // Single code sets expire on the next bulk update. The name resources and the full
                // dictionary expire when their source data changes.
                CacheRepository.Add(cacheKey, _codeset, CachingExpirationTypes.UntilNextBulkUpdate);
            }

            // A code set flagged IsDeletedInDataBase stays cached but is reported as null, the
            // same as one that does not exist.
            if (_codeset == null)
                return null;
            else
                return _codeset.IsDeletedInDataBase ? null : _codeset;
        }

        public static Dictionary<string, CodeSet> GetCodeSets()
        {
            string cacheKey = GetCacheKeyOfCodeSets();
            Dictionary<string, CodeSet> _codesets = CacheRepository.Get(cacheKey, false) as Dictionary<string, CodeSet>;

            if (_codesets == null)
            {
                _codesets = ServiceDataProvider.Instance().GetCodeSets();

                CacheRepository.Add(cacheKey, _codesets, CachingExpirationTypes.UntilOriginalDataChange);
            }

            return _codesets;
        }

        #endregion
    }
}
