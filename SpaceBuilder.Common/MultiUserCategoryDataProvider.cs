/*
 * Abstract base for a data provider that stores user categories in tables chosen by a database
 * prefix and table keyword, and records which categories each item belongs to. The static
 * constructor reads the provider entry registered under the name constant from the SPB
 * configuration. It builds one shared instance through DataProviders.CreateInstance, and
 * Instance() returns that object. Because the result is cast with "as", Instance() returns null if
 * the configured type does not derive from this class. PopulateUserCategoryFromIDataReader turns
 * the reader's current row into a UserCategory for concrete providers to use.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using SpaceBuilder.Utils;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Class MultiUserCategoryDataProvider
    /// </summary>
    public abstract class MultiUserCategoryDataProvider : UserCategoryDataProvider
    {
        /// <summary>
        /// Key used to look up this provider's entry in config.Providers.
        /// </summary>
        public static readonly string MultiUserCategoryDataProviderName = "MultiUserCategoryDataProvider";
        /// <summary>
        /// Assigned once by the static constructor and shared by every caller of Instance().
        /// </summary>
        private static MultiUserCategoryDataProvider _defaultInstance = null;

        #region abstract

        public abstract override void CreateUpdateUserCategory(string databasePrefix, string tableKeyword, UserCategory userCategory, DataProviderAction action);

        public abstract override void DeleteUserCategory(string databasePrefix, string tableKeyword, int categoryID);

        public abstract override UserCategory GetUserCategory(string databasePrefix, string tableKeyword, int categoryID);

        public abstract override List<int> GetUserCategoryIDs(string databasePrefix, string tableKeyword, int userID);

        public abstract void UpdateUserCategoriesOfItem(string databasePrefix, string tableKeyword, int itemID, List<int> categoryIDs);

        public abstract List<int> GetUserCategoriesOfItem(string databasePrefix, string tableKeyword, int itemID);

        #endregion

        /// <summary>
        /// Runs once, before the first access to any static member, so the instance already exists
        /// when Instance() is first called.
        /// </summary>
        static MultiUserCategoryDataProvider()
        {
            CreateDefaultMultiUserCategoryDataProvider();
        }

        /// <summary>
        /// Gets an instance of the Common Provider.
        /// </summary>
        /// <returns>An instance of the Common Provider.</returns>
        public static MultiUserCategoryDataProvider Instance()
        {
            return _defaultInstance;
        }

        /// <summary>
        /// Use the web.config file to call an instance of the provider.
        /// </summary>
        private static void CreateDefaultMultiUserCategoryDataProvider()
        {
            SPBConfig config = SPBConfig.Instance();
            Provider provider = config.Providers[MultiUserCategoryDataProviderName];
            _defaultInstance = DataProviders.CreateInstance(provider) as MultiUserCategoryDataProvider;
        }


        /// <summary>
        /// Maps the row the reader is positioned on, so the caller must already have called Read().
        /// Every named column must exist, and the integer and date columns must be non-null,
        /// because Convert throws on DBNull for those types.
        /// </summary>
        public static UserCategory PopulateUserCategoryFromIDataReader(SqlDataReader dr)
        {
            UserCategory category = new UserCategory();
            category.UserID = Convert.ToInt32(dr["UserID"]);
            category.CategoryID = Convert.ToInt32(dr["CategoryID"]);
            category.CategoryName = Convert.ToString(dr["CategoryName"]);
            category.Description = Convert.ToString(dr["Description"]);
            category.DisplayOrder = Convert.ToInt32(dr["DisplayOrder"]);
            category.ItemCount = Convert.ToInt32(dr["ItemCount"]);
            category.MostRecentUpdateDate = Convert.ToDateTime(dr["MostRecentUpdateDate"]);
            category.DateCreated = Convert.ToDateTime(dr["DateCreated"]);
            // The stored integer is cast straight to the enum without a range check.
            category.PrivacyStatus = (PrivacyStatuses)Convert.ToInt32(dr["PrivacyStatus"]);

            // Extra serialized properties come from the same row through CommonDataProvider.
            category.SetSerializerData(CommonDataProvider.PopulateSerializerDataFromIDataReader(dr));

            return category;
        }
    }
}
