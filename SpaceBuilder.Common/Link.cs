using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A link in a link category, of a member's own links or of the site's.
    /// </summary>
    [Serializable]
    public class Link : SPBEntity
    {
        public int LinkID { get; set; }
        public int CategoryID { get; set; }

        /// <summary>
        /// The category's name, read with the link.
        /// </summary>
        public string CategoryName { get; set; }

        /// <summary>
        /// The member the link belongs to; unused for site links.
        /// </summary>
        public int OwnerID { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// The link's image, for image links.
        /// </summary>
        public string ImageUrl { get; set; }

        /// <summary>
        /// The title attribute and the target of the link.
        /// </summary>
        public string LinkTitle { get; set; }
        public string LinkHref { get; set; }
        public int DisplayOrder { get; set; }
        public bool IsEnabled { get; set; } = true;
        public LinkTypes LinkType { get; set; } = LinkTypes.Text;
    }
}
