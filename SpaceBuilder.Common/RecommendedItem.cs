using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// An item of an application recommended under a recommendation type until its deadline.
    /// </summary>
    [Serializable]
    public class RecommendedItem : ExtendedAttributes
    {
        public int CommendID { get; set; }
        public int CommendTypeID { get; set; }
        public int ApplicationID { get; set; }
        public int ItemID { get; set; }
        public string ItemName { get; set; }
        public int CommenderUserID { get; set; }
        public string Commender { get; set; }

        /// <summary>
        /// The author of the recommended item.
        /// </summary>
        public int AuthorUserID { get; set; }
        public string Author { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime Deadline { get; set; }
        public int DisplayOrder { get; set; }
    }
}
