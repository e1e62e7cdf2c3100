using System;
using System.Collections.Generic;
using System.Data;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Base contract for members' own tags of an application's items and the site-wide tags they
    /// add up to. The tables are named from the database prefix and the item table key passed to
    /// every member. Its one instance is built from the "UserTagDataProvider" entry of SPBConfig's
    /// providers on first use of the type.
    /// </summary>
    public abstract class UserTagDataProvider
    {
        public static readonly string UserTagDataProviderName = "UserTagDataProvider";
        private static UserTagDataProvider _defaultInstance = null;

        static UserTagDataProvider()
        {
            CreateDefaultUserTagDataProvider();
        }

        /// <summary>
        /// Null if the configured type is not a UserTagDataProvider, because of the "as" cast.
        /// </summary>
        public static UserTagDataProvider Instance()
        {
            return _defaultInstance;
        }

        private static void CreateDefaultUserTagDataProvider()
        {
            SPBConfig config = SPBConfig.Instance();
            Provider tagProvider = config.Providers[UserTagDataProviderName];
            _defaultInstance = DataProviders.CreateInstance(tagProvider) as UserTagDataProvider;
        }

        #region UserTag

        /// <summary>
        /// Returns false when the tag was not created.
        /// </summary>
        public abstract bool CreateUserTag(string databasePrefix, string userTagItemTableKey, UserTag userTag);
        public abstract void DeleteUserTag(string databasePrefix, string userTagItemTableKey, string tagName);

        /// <summary>
        /// A member's tags, keyed by the lower-cased tag name.
        /// </summary>
        public abstract Dictionary<string, UserTag> GetUserTags(string databasePrefix, string userTagItemTableKey, int userID);

        #endregion

        #region ItemsInUserTag

        public abstract List<string> GetUserTagsOfItem(string databasePrefix, string userTagItemTableKey, int itemID);

        /// <summary>
        /// Replaces the item's tags with tagNames.
        /// </summary>
        public abstract void UpdateUserTagsOfItem(string databasePrefix, string userTagItemTableKey, int itemID, List<string> tagNames);
        public abstract void DeleteInUserTagsOfItem(string databasePrefix, string userTagItemTableKey, int itemID);

        #endregion

        #region SiteTag

        public abstract void DeleteSiteTag(string databasePrefix, string userTagItemTableKey, string siteTagName);

        /// <summary>
        /// pageIndex is 1-based.
        /// </summary>
        public abstract BlockPagingData<SiteTag> GetSiteTagsForAdmin(string databasePrefix, string userTagItemTableKey, string tagNameFilter, SiteTagsSortBy sortBy, int maxRecords, int pageSize, int pageIndex);
        public abstract List<SiteTag> GetSiteTagsSortBy(string databasePrefix, string userTagItemTableKey, int maxRecords, SiteTagsSortBy sortBy, string tagNameFilter);

        #endregion

        #region Helper methods

        /// <summary>
        /// Reads UserID, TagName and DateCreated, and ItemCount only when the result set carries
        /// it (hasItemCount).
        /// </summary>
        protected static UserTag PopulateUserTagFromIDataReader(IDataReader dr, bool hasItemCount)
        {
            UserTag userTag = new UserTag();
            userTag.UserID = Convert.ToInt32(dr["UserID"]);
            userTag.TagName = Convert.ToString(dr["TagName"]);
            userTag.DateCreated = Convert.ToDateTime(dr["DateCreated"]);
            if (hasItemCount)
                userTag.ItemCount = Convert.ToInt32(dr["ItemCount"]);
            return userTag;
        }

        /// <summary>
        /// Reads TagName and the columns the site tag listings sort by.
        /// </summary>
        protected static SiteTag PopulateSiteTagFromIDataReader(IDataReader dr)
        {
            SiteTag siteTag = new SiteTag();
            siteTag.TagName = Convert.ToString(dr["TagName"]);
            siteTag.ItemCount = Convert.ToInt32(dr["ItemCount"]);
            siteTag.UserCount = Convert.ToInt32(dr["UserCount"]);
            siteTag.LastModified = Convert.ToDateTime(dr["LastModified"]);
            return siteTag;
        }

        #endregion
    }
}
