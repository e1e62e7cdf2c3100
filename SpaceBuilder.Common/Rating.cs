using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// One member's rating of an item.
    /// </summary>
    [Serializable]
    public class Rating
    {
        /// <summary>
        /// The rater and his display name.
        /// </summary>
        public int UserID { get; set; }
        public string Author { get; set; }

        /// <summary>
        /// The rated item (e.g. a photo's ThreadID).
        /// </summary>
        public int ItemID { get; set; }

        /// <summary>
        /// The rating given.
        /// </summary>
        public int Rate { get; set; }
    }
}
