using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A tag a member gave to his own items of one application.
    /// </summary>
    [Serializable]
    public class UserTag
    {
        public int UserID { get; set; }
        public string TagName { get; set; }
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// The number of the member's items that carry the tag.
        /// </summary>
        public int ItemCount { get; set; }
    }
}
