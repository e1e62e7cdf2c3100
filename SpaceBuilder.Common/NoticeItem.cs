using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A kind of notice a user can receive, such as a new comment on one of their photos.
    /// </summary>
    [Serializable]
    public class NoticeItem : SPBEntity
    {
        public int ItemID { get; set; }

        /// <summary>
        /// One of the keys in NoticeItemKeys.
        /// </summary>
        public string ItemKey { get; set; }
    }
}
