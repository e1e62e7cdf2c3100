/*
 * Serializable data holder for a link category that adds an owner, ID, name, description and
 * display order onto SPBEntity. CategoryID and DisplayOrder start at 0, and the name and
 * description start empty, so they are not null unless a caller assigns null.
 */
using System;

namespace SpaceBuilder.Common
{
    [Serializable]
    public class LinkCategory : SPBEntity
    {
        private int ownerID;
        private int categoryID = 0;
        private string categoryName = string.Empty;
        private string description = string.Empty;
        private int displayOrder = 0;

        #region ----Public Properties------------------------------
        public int OwnerID
        {
            get { return ownerID; }
            set { ownerID = value; }
        }
        public int CategoryID
        {
            get { return categoryID; }
            set { categoryID = value; }
        }
        public string CategoryName
        {
            get { return categoryName; }
            set { categoryName = value; }
        }
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        /// <summary>
        /// 显示顺序
        /// </summary>
        public int DisplayOrder
        {
            get { return displayOrder; }
            set { displayOrder = value; }
        }


        #endregion
    }
}
