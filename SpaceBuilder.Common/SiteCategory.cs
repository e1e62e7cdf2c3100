using System;
using System.Collections.Generic;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A node of an application's site-wide category tree. SiteCategories builds the tree in
    /// memory: Childs holds the direct children and CumulateItemCount the items of the whole
    /// subtree.
    /// </summary>
    [Serializable]
    public class SiteCategory : ExtendedAttributes
    {
        public int CategoryID { get; set; }

        /// <summary>
        /// 0 marks a root.
        /// </summary>
        public int ParentID { get; set; }
        public int ApplicationID { get; set; }
        public string CategoryName { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public int DisplayOrder { get; set; }

        /// <summary>
        /// 0 for a root, the parent's depth plus one below it.
        /// </summary>
        public int Depth { get; set; }
        public int ChildCount { get; set; }

        /// <summary>
        /// The items of this category itself.
        /// </summary>
        public int ItemCount { get; set; }

        private int? cumulateItemCount;

        /// <summary>
        /// The items of this category and all its descendants; it starts as ItemCount and the
        /// tree building adds the children's counts.
        /// </summary>
        public int CumulateItemCount
        {
            get { return cumulateItemCount ?? ItemCount; }
            set { cumulateItemCount = value; }
        }

        private List<SiteCategory> childs;

        /// <summary>
        /// Created on first read, so callers never get null.
        /// </summary>
        public List<SiteCategory> Childs
        {
            get
            {
                if (childs == null)
                    childs = new List<SiteCategory>();
                return childs;
            }
        }
    }
}
