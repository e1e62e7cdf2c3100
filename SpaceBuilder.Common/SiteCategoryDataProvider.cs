namespace SpaceBuilder.Common
{
	using System;
	using System.Collections.Generic;
	using System.Data;

	public abstract class SiteCategoryDataProvider
	{
		#region Static Instance methods

		public static readonly string SiteCategoryDataProviderName = "SiteCategoryDataProvider";
		private static SiteCategoryDataProvider _defaultInstance = null;
        //try get default provider from config
		static SiteCategoryDataProvider()
		{
			CreateDefaultCommonProvider();			
		}

	
		public static SiteCategoryDataProvider Instance()
		{
			return _defaultInstance;
		}

		// Loads a custom provider specified by the default provider setting
		private static void CreateDefaultCommonProvider()
		{
			SPBConfig cfg = SPBConfig.Instance();
			Provider sp = cfg.Providers[SiteCategoryDataProviderName];
			_defaultInstance = DataProviders.CreateInstance(sp) as SiteCategoryDataProvider;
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

        protected static SiteCategory PopulateSiteCategoryFromIDataReader(IDataReader dr)
        {
            SiteCategory o = new SiteCategory();

            o.CategoryID = Convert.ToInt32(dr["CategoryID"]);
            o.ParentID = Convert.ToInt32(dr["ParentID"]);
            o.ApplicationID = Convert.ToInt32(dr["ApplicationID"]);
            o.CategoryName = Convert.ToString(dr["CategoryName"]);
            o.Description = Convert.ToString(dr["Description"]);
            o.DisplayOrder = Convert.ToInt32(dr["DisplayOrder"]);
            o.Depth = Convert.ToInt32(dr["Depth"]);
            o.ChildCount = Convert.ToInt32(dr["ChildCount"]);
            o.ItemCount = Convert.ToInt32(dr["ItemCount"]);
            o.SetSerializerData(CommonDataProvider.PopulateSerializerDataFromIDataReader(dr));

            return o;
        }


        protected static T PopulateSiteCategoryFromIDataReader<T>(IDataReader dr) where T : SiteCategory,new()
        {
            T o = new T();

            o.CategoryID = Convert.ToInt32(dr["CategoryID"]);
            o.ParentID = Convert.ToInt32(dr["ParentID"]);
            o.ApplicationID = Convert.ToInt32(dr["ApplicationID"]);
            o.CategoryName = Convert.ToString(dr["CategoryName"]);
            o.Description = Convert.ToString(dr["Description"]);
            o.DisplayOrder = Convert.ToInt32(dr["DisplayOrder"]);
            o.Depth = Convert.ToInt32(dr["Depth"]);
            o.ChildCount = Convert.ToInt32(dr["ChildCount"]);
            o.ItemCount = Convert.ToInt32(dr["ItemCount"]);
            o.SetSerializerData(CommonDataProvider.PopulateSerializerDataFromIDataReader(dr));

            return o;
        }
        #endregion
	}

}
