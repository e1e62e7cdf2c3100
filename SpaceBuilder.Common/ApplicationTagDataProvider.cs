using System;
using System.Collections.Generic;
using System.Data;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Base contract for the tags of an application's items. Each application keeps its tags in
    /// its own tables, named from the database prefix and the table keyword passed to every
    /// member. Its one instance is built from the "ApplicationTagDataProvider" entry of SPBConfig's
    /// providers on first use of the type.
    /// </summary>
    public abstract class ApplicationTagDataProvider
    {
        public static readonly string ApplicationTagDataProviderName = "ApplicationTagDataProvider";
        private static ApplicationTagDataProvider _defaultInstance = null;

        static ApplicationTagDataProvider()
        {
            CreateDefaultApplicationTagDataProvider();
        }

        /// <summary>
        /// Null if the configured type is not an ApplicationTagDataProvider, because of the "as"
        /// cast.
        /// </summary>
        public static ApplicationTagDataProvider Instance()
        {
            return _defaultInstance;
        }

        private static void CreateDefaultApplicationTagDataProvider()
        {
            SPBConfig config = SPBConfig.Instance();
            Provider tagProvider = config.Providers[ApplicationTagDataProviderName];
            _defaultInstance = DataProviders.CreateInstance(tagProvider) as ApplicationTagDataProvider;
        }

        /// <summary>
        /// Returns false when the tag was not created.
        /// </summary>
        public abstract bool CreateApplicationTag(string databasePrefix, string tableKeyword, ApplicationTag applicationTag);
        public abstract void DeleteApplicationTag(string databasePrefix, string tableKeyword, string tagName);
        public abstract ApplicationTag GetApplicationTag(string databasePrefix, string tableKeyword, string tagName);

        /// <summary>
        /// pageIndex is 1-based; tags come newest-modified first.
        /// </summary>
        public abstract BlockPagingData<ApplicationTag> GetApplicationTagNames(string databasePrefix, string tableKeyword, int maxRecords, int pageSize, int pageIndex, int? ownerID, string tagNameFilter);
        public abstract List<ApplicationTag> GetApplicationTagNamesSortBy(string databasePrefix, string tableKeyword, ApplicationTagsSortBy sortBy, int maxRecords, int? ownerID, string tagNameFilter);
        public abstract List<string> GetApplicationTagsOfItem(string databasePrefix, string tableKeyword, int itemID);
        public abstract BlockPagingID GetItemIDsByTagName(string databasePrefix, string tableKeyword, string tagName, int maxRecords);

        /// <summary>
        /// Replaces the item's tags with tagNames.
        /// </summary>
        public abstract void UpdateApplicationTagsOfItem(string databasePrefix, string tableKeyword, int itemID, List<string> tagNames);
        public abstract void DeleteInApplicationTagsOfItem(string databasePrefix, string tableKeyword, int itemID);

        /// <summary>
        /// Reads the columns spb_ApplicationTag_CreateUpdateDelete writes (TagName, UserID, Author,
        /// OwnerID) and the ones the tag listings sort by (ItemCount, LastModified).
        /// </summary>
        protected static ApplicationTag PopulateApplicationTagFromIDataReader(IDataReader dr)
        {
            ApplicationTag tag = new ApplicationTag();
            tag.TagName = Convert.ToString(dr["TagName"]);
            tag.UserID = Convert.ToInt32(dr["UserID"]);
            tag.Author = Convert.ToString(dr["Author"]);
            tag.OwnerID = Convert.ToInt32(dr["OwnerID"]);
            tag.ItemCount = Convert.ToInt32(dr["ItemCount"]);
            tag.LastModified = Convert.ToDateTime(dr["LastModified"]);
            return tag;
        }
    }
}
