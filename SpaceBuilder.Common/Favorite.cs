using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// An item (e.g. a user) a member keeps among his favorites.
    /// </summary>
    [Serializable]
    public class Favorite : ExtendedAttributes
    {
        public int FavoriteID { get; set; }

        /// <summary>
        /// The member who keeps the favorite.
        /// </summary>
        public int UserID { get; set; }
        public int ItemID { get; set; }

        /// <summary>
        /// The item's name as shown in the favorites.
        /// </summary>
        public string DisplayName { get; set; }
        public PrivacyStatuses PrivacyStatus { get; set; } = PrivacyStatuses.Public;
        public DateTime DateCreated { get; set; } = DateTime.Now;
    }
}
