/*
 * Declares the abstract operations for link categories and links: create/update/delete, single
 * reads and ID-list queries. It also gives subclasses two row mappers. The readFromWriteDB flags
 * let callers ask an implementation to read from the writable store instead of the read-only one.
 * Implementations call the protected mappers on each data reader row they return.
 */
using System;
using System.Collections.Generic;
using SpaceBuilder.Common;

namespace SpaceBuilder.Common
{
    public abstract class LinkDataProvider
    {
        #region Category

        public abstract void CreateUpdateLinkCategory(LinkCategory category, DataProviderAction action);
        public abstract void DeleteLinkCategory(int categoryID);
        public abstract LinkCategory GetLinkCategory(bool readFromWriteDB, int categoryID);
        public abstract List<int> GetLinkCategoryIDs(bool readFromWriteDB, int? ownerID);

        #endregion

        #region Link

        public abstract void CreateUpdateLink(Link link, DataProviderAction action);
        public abstract void DeleteLink(int linkID);
        public abstract void DeleteLinksByCategoryID(int categoryID);
        public abstract Link GetLink(bool readFromWriteDB, int linkID);
        public abstract List<int> GetLinkIDsForManage(int ownerID);
        public abstract List<int> GetLinkIDs(int? ownerID, int? categoryID, LinkTypes? linkType);
        
        #endregion

        #region helper methods

        /// <summary>
        /// hasOwnerID says whether the row has a UserID column. When it is false, OwnerID keeps its
        /// default, so result sets without an owner column can use the same mapper.
        /// </summary>
        protected static LinkCategory PopulateLinkCategoryFromIReader(System.Data.IDataReader dr, bool hasOwnerID)
        {
            LinkCategory category = new LinkCategory();
            category.CategoryID = Convert.ToInt32(dr["CategoryID"]);
            category.CategoryName = Convert.ToString(dr["CategoryName"]);
            category.Description = Convert.ToString(dr["Description"]);
            category.DisplayOrder = Convert.ToInt32(dr["DisplayOrder"]);

            if (hasOwnerID) category.OwnerID = Convert.ToInt32(dr["UserID"]);
            return category;
        }

        /// <summary>
        /// Also reads CategoryName, so queries feeding this mapper must return that column
        /// alongside the link columns. hasOwnerID works as in the category mapper.
        /// </summary>
        protected static Link PopulateLinkFromIReader(System.Data.IDataReader dr, bool hasOwnerID)
        {
            Link link = new Link();
            link.LinkID = Convert.ToInt32(dr["LinkID"]);
            link.CategoryID = Convert.ToInt32(dr["CategoryID"]);
            link.Title = Convert.ToString(dr["Title"]);
            link.ImageUrl = Convert.ToString(dr["ImageUrl"]);
            link.LinkTitle = Convert.ToString(dr["LinkTitle"]);
            link.LinkHref = Convert.ToString(dr["LinkHref"]);
            link.DisplayOrder = Convert.ToInt32(dr["DisplayOrder"]);
            link.IsEnabled = Convert.ToBoolean(dr["IsEnabled"]);
            link.LinkType = (LinkTypes)Convert.ToInt32(dr["LinkType"]);
            link.CategoryName = Convert.ToString(dr["CategoryName"]);
            if (hasOwnerID) link.OwnerID = Convert.ToInt32(dr["UserID"]);
            return link;
        }

        #endregion
    }
}
