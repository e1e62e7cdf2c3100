using System.Collections.Generic;
using SpaceBuilder.Caching;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Manager of the members' favorites of one kind of item, kept in the table spb_{key}Favorites
    /// (see FavoriteItemKeys).
    /// </summary>
    public class FavoriteManager
    {
        private static Dictionary<string, FavoriteManager> favoriteManagers = new Dictionary<string, FavoriteManager>();
        private static object lockObject = new object();

        /// <summary>
        /// Upper bound on the favorite IDs read for one member.
        /// </summary>
        private static readonly int MaxRecords = 10000;

        /// <summary>
        /// One manager per key; the key is the keyword of the favorites' table.
        /// </summary>
        public static FavoriteManager Instance(string favoriteItemKey)
        {
            if (favoriteManagers.ContainsKey(favoriteItemKey))
                return favoriteManagers[favoriteItemKey];

            lock (lockObject)
            {
                FavoriteManager favoriteManager = new FavoriteManager(favoriteItemKey);
                favoriteManagers[favoriteItemKey] = favoriteManager;
                return favoriteManager;
            }
        }

        private string databasePrefix = "spb";
        private string favoriteItemKey;

        private FavoriteManager(string favoriteItemKey)
        {
            this.favoriteItemKey = favoriteItemKey;
        }

        /// <summary>
        /// A member's favorites in the order the provider lists them. Missing or deleted favorites
        /// are skipped.
        /// </summary>
        public IList<Favorite> GetFavoritesOfUser(int userID)
        {
            string cacheKey = GetCacheKey_FavoritesOfUser(userID);
            List<int> favoriteIDs = CacheRepository.Get(cacheKey, false) as List<int>;
            if (favoriteIDs == null)
            {
                favoriteIDs = FavoriteDataProvider.Instance().GetFavorites(databasePrefix, favoriteItemKey, MaxRecords, MaxRecords, 1, userID, null, null).GetAll();
                CacheRepository.Add(cacheKey, favoriteIDs, CachingExpirationTypes.UsualObjectCollection);
            }

            List<Favorite> favorites = new List<Favorite>();
            foreach (int favoriteID in favoriteIDs)
            {
                Favorite favorite = GetFavorite(favoriteID);
                if (favorite != null)
                    favorites.Add(favorite);
            }
            return favorites;
        }

        private Favorite GetFavorite(int favoriteID)
        {
            string cacheKey = GetCacheKey_Favorite(favoriteID);
            Favorite favorite = CacheRepository.Get(cacheKey, false) as Favorite;
            if (favorite == null)
            {
                favorite = FavoriteDataProvider.Instance().GetFavorite(databasePrefix, favoriteItemKey, favoriteID);
                CacheRepository.Add(cacheKey, favorite, CachingExpirationTypes.UsualSingleObject);
            }
            return favorite == null ? null : favorite.IsDeletedInDataBase ? null : favorite;
        }

        private string GetCacheKey_Favorite(int favoriteID)
        {
            return string.Format("{0}_F:{1}", favoriteItemKey, favoriteID);
        }

        private string GetCacheKey_FavoritesOfUser(int userID)
        {
            return string.Format("{0}_Fs-U:{1}", favoriteItemKey, userID);
        }
    }
}
