/*
 * Defines the abstract data-access operations for favorites and holds one shared default
 * implementation. The default is built once, from the provider entry named by
 * FavoriteDataProviderName in SPBConfig, and created by DataProviders. It is cast with "as", so an
 * object of another type leaves Instance() returning null. Subclasses implement the abstract
 * operations, which all take a database prefix and table keyword, and can map reader rows with
 * PopulateFavoriteFromIDataReader.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using SpaceBuilder.Framework;
using SpaceBuilder.Utility;

namespace SpaceBuilder.Common
{
    public abstract class FavoriteDataProvider
    {
        #region ----Private static--------------------------------------
        public static readonly string FavoriteDataProviderName = "FavoriteDataProvider";
        private static volatile FavoriteDataProvider _defaultInstance = null;
        /// <summary>
        /// A static constructor runs once before the type is first used, so Instance() never sees
        /// the default before creation was attempted.
        /// </summary>
        static FavoriteDataProvider()
        {
            CreateDefaultFavoriteDataProvider();
        }
        public static FavoriteDataProvider Instance()
        {
            return _defaultInstance;
        }
        #endregion

        #region ----Private static--------------------------------------
        private static void CreateDefaultFavoriteDataProvider()
        {
            SPBConfig config = SPBConfig.Instance();
            Provider favoriteProvider = config.Providers[FavoriteDataProviderName];
            _defaultInstance = DataProviders.CreateInstance(favoriteProvider) as FavoriteDataProvider;
        }
        #endregion

        #region ----Provider Overrides----------------------------------
        public abstract void CreateUpdateFavorite(string databasePrefix, string tableKeyword, Favorite favorite, DataProviderAction action);
        public abstract void DeleteFavorite(string databasePrefix, string tableKeyword, int favoriteID);
        public abstract Favorite GetFavorite(string databasePrefix, string tableKeyword, int favoriteID);
        public abstract void BatchDeleteFavorites(string databasePrefix, string tableKeyword, int itemID);
        public abstract Dictionary<int, int> GetItemIDFavoriteIDsOfUserID(string databasePrefix, string tableKeyword, int userID);
        public abstract BlockPagingID GetFavorites(string databasePrefix, string tableKeyword, int maxRecords, int pageSize, int pageIndex
            , int? userID, int? itemID, PrivacyStatusesForDisplay? privacyStatusForDisplay);

        #endregion

        #region ----Protected Methods------------------------------------
        /// <summary>
        /// Reads the reader's current row by column name, so every listed column must be in the
        /// result set; extra serialized data is added through CommonDataProvider.
        /// </summary>
        protected static Favorite PopulateFavoriteFromIDataReader(SqlDataReader dr)
        {
            Favorite favorite = new Favorite();
            favorite.FavoriteID = Convert.ToInt32(dr["FavoriteID"]);
            favorite.UserID = Convert.ToInt32(dr["UserID"]);
            favorite.ItemID = Convert.ToInt32(dr["ItemID"]);
            favorite.DisplayName = Convert.ToString(dr["DisplayName"]);
            favorite.PrivacyStatus = (PrivacyStatuses)Convert.ToInt32(dr["PrivacyStatus"]);
            favorite.DateCreated = Convert.ToDateTime(dr["DateCreated"]);
            favorite.SetSerializerData(CommonDataProvider.PopulateSerializerDataFromIDataReader(dr));
            return favorite;
        }
        #endregion
    }
}
