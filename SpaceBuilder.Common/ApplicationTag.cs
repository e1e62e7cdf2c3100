using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A tag of an application's items.
    /// </summary>
    [Serializable]
    public class ApplicationTag
    {
        public string TagName { get; set; }

        /// <summary>
        /// The member who created the tag, and his display name.
        /// </summary>
        public int UserID { get; set; }
        public string Author { get; set; }

        /// <summary>
        /// The owner (e.g. a club) whose items the tag belongs to.
        /// </summary>
        public int OwnerID { get; set; }

        /// <summary>
        /// The number of items that carry the tag.
        /// </summary>
        public int ItemCount { get; set; }
        public DateTime LastModified { get; set; }
    }
}
