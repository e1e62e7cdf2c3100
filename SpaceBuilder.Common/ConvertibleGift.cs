using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A gift members can exchange their points for.
    /// </summary>
    [Serializable]
    public class ConvertibleGift : SPBEntity
    {
        public int GiftID { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        /// <summary>
        /// The points one gift costs.
        /// </summary>
        public int Price { get; set; }

        /// <summary>
        /// The gift's image in ConvertibleGifts' file storage.
        /// </summary>
        public string ImageFileName { get; set; }
        public bool IsEnabled { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime LastModified { get; set; }

        /// <summary>
        /// How many gifts there are in all, and how many of them have been exchanged.
        /// </summary>
        public int TotalCount { get; set; }
        public int ExchangedCount { get; set; }
    }
}
