/*
 * Puts a cache in front of VoteDataProvider for vote sections keyed by present area and owner,
 * refreshing the cached entry after each create and delete so later lookups can skip the store.
 */
using SpaceBuilder.Caching;

namespace SpaceBuilder.Vote
{
    public class VoteSections
    {
        public static void CreateSection(VoteSection section)
        {
            VoteDataProvider.Instance().CreateSection(section);
            CacheRepository.AddOrReplace(GetCacheKey_SingleVoteSection(section.PresentAreaID, section.OwnerID), section, CachingExpirationTypes.UntilAppRestart);
        }

        public static void DeleteSection(int presentAreaID, int ownerID)
        {
            var section = GetSection(presentAreaID, ownerID, true);

            if (section != null)
            {
                VoteDataProvider.Instance().DeleteSection(presentAreaID, ownerID);
                // The section stays cached with this flag set, so GetSection reports it as null
                // without going back to the store.
                section.IsDeletedInDataBase = true;

                CacheRepository.AddOrReplace(GetCacheKey_SingleVoteSection(section.PresentAreaID, section.OwnerID), section, CachingExpirationTypes.UntilAppRestart);
            }

        }

        public static VoteSection GetSection(int presentAreaID, int ownerID, bool isRealTime)
        {
            string cacheKey = GetCacheKey_SingleVoteSection(presentAreaID, ownerID);

            // On a miss, the section is loaded from the provider and cached.
            VoteSection ret = CacheRepository.Get(cacheKey, isRealTime) as VoteSection;
            if (ret == null)
            {
                ret = VoteDataProvider.Instance().GetSection(presentAreaID, ownerID);
                CacheRepository.Add(cacheKey, ret, CachingExpirationTypes.Default);
            }
            // Cached sections flagged as deleted read as null.
            return ret == null ? null : (ret.IsDeletedInDataBase ? null : ret);
        }

        private static string GetCacheKey_SingleVoteSection(int presentAreaID, int ownerID)
        {
            // For example, area 3 and owner 7 give "SingleVoteSection:P-3:O-7".
            return string.Format("SingleVoteSection:P-{0}:O-{1}", presentAreaID.ToString(), ownerID.ToString());
        }
    }
}
