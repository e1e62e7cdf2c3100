/*
 * Defines the abstract contract for storing and reading site categories, along with one shared
 * default instance of it. On first use of the class, the static constructor looks up the provider
 * entry named by SiteCategoryDataProviderName in SPBConfig and has DataProviders build it.
 * Instance then returns that same object on every call. Concrete subclasses implement the abstract
 * members and use the protected reader-mapping helpers to turn result rows into SiteCategory
 * objects.
 */
namespace SpaceBuilder.Common
{
	using System;
	using System.Collections.Generic;
	using System.Data;

	public abstract class SiteCategoryDataProvider
	{
		#region Static Instance methods

		/// <summary>
		/// Key used to find this provider's entry in SPBConfig.Providers.
		/// </summary>
		public static readonly string SiteCategoryDataProviderName = "SiteCategoryDataProvider";
		/// <summary>
		/// Set once by the static constructor; it is null if the created object cannot be cast to
		/// this class, because the assignment uses as.
		/// </summary>
		private static SiteCategoryDataProvider _defaultInstance = null;
        //try get default provider from config
		static SiteCategoryDataProvider()
		{
			CreateDefaultCommonProvider();			
		}

	
		/// <summary>
		/// Returns the cached provider and creates nothing. If the static constructor throws, the
		/// first access to the class fails with a TypeInitializationException.
		/// </summary>
		public static SiteCategoryDataProvider Instance()
		{
			return _defaultInstance;
		}

		// Loads a custom provider specified by the default provider setting
		private static void CreateDefaultCommonProvider()
		{
			SPBConfig cfg = SPBConfig.Instance();
			Provider siteCategoryProvider = cfg.Providers[SiteCategoryDataProviderName];
			_defaultInstance = DataProviders.CreateInstance(siteCategoryProvider) as SiteCategoryDataProvider;
        }

		#endregion

		#region Resolve Abstractions

        public abstract SiteCategory CreateUpdate(SiteCategory siteCategory, DataProviderAction action);
        public abstract void Delete(int categoryID, List<int> allChildCategoryIDs);
        public abstract void Merge(int fromCategoryID, int toCategoryID);
        public abstract void Move(int fromCategoryID, int toCategoryID);
        public abstract List<SiteCategory> GetSiteCategories(bool readFromWriteDB, int applicationID, out int maxDepth);
        public abstract List<T> GetSiteCategories<T>(bool readFromWriteDB, int applicationID, out int maxDepth) where T : SiteCategory, new();
        public abstract void UpdateSiteCategoryDepth(int CategoryID, int Depth);

        public abstract Dictionary<string, string> GetSiteCategorieNameRes(int categoryID);

        public abstract void UpdateSiteCategorieNameRes(int categoryID, Dictionary<string, string> siteCategorieNameRes);

        #endregion
        #region Static Methods

        /// <summary>
        /// Maps the current row of an open reader into a new SiteCategory. Every listed column must
        /// be present. Convert.ToInt32 throws on DBNull, while Convert.ToString turns DBNull into
        /// an empty string. The row is then passed to CommonDataProvider to restore the extended
        /// property bag.
        /// </summary>
        protected static SiteCategory PopulateSiteCategoryFromIDataReader(IDataReader dr)
        {
            SiteCategory siteCategory = new SiteCategory();

            siteCategory.CategoryID = Convert.ToInt32(dr["CategoryID"]);
            siteCategory.ParentID = Convert.ToInt32(dr["ParentID"]);
            siteCategory.ApplicationID = Convert.ToInt32(dr["ApplicationID"]);
            siteCategory.CategoryName = Convert.ToString(dr["CategoryName"]);
            siteCategory.Description = Convert.ToString(dr["Description"]);
            siteCategory.DisplayOrder = Convert.ToInt32(dr["DisplayOrder"]);
            siteCategory.Depth = Convert.ToInt32(dr["Depth"]);
            siteCategory.ChildCount = Convert.ToInt32(dr["ChildCount"]);
            siteCategory.ItemCount = Convert.ToInt32(dr["ItemCount"]);
            siteCategory.SetSerializerData(CommonDataProvider.PopulateSerializerDataFromIDataReader(dr));

            return siteCategory;
        }


        /// <summary>
        /// Same mapping as the non-generic overload, but it creates T through its parameterless
        /// constructor, so subclasses of SiteCategory come back as their own type. A change to the
        /// column list in one overload has to be repeated in the other.
        /// </summary>
        protected static T PopulateSiteCategoryFromIDataReader<T>(IDataReader dr) where T : SiteCategory,new()
        {
            T siteCategory = new T();

            siteCategory.CategoryID = Convert.ToInt32(dr["CategoryID"]);
            siteCategory.ParentID = Convert.ToInt32(dr["ParentID"]);
            siteCategory.ApplicationID = Convert.ToInt32(dr["ApplicationID"]);
            siteCategory.CategoryName = Convert.ToString(dr["CategoryName"]);
            siteCategory.Description = Convert.ToString(dr["Description"]);
            siteCategory.DisplayOrder = Convert.ToInt32(dr["DisplayOrder"]);
            siteCategory.Depth = Convert.ToInt32(dr["Depth"]);
            siteCategory.ChildCount = Convert.ToInt32(dr["ChildCount"]);
            siteCategory.ItemCount = Convert.ToInt32(dr["ItemCount"]);
            siteCategory.SetSerializerData(CommonDataProvider.PopulateSerializerDataFromIDataReader(dr));

            return siteCategory;
        }
        #endregion
	}

}
