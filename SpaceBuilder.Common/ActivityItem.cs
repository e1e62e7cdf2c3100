using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// An activity type: the kind of event (a new photo, a new share, ...) that produces member
    /// activities.
    /// </summary>
    [Serializable]
    public class ActivityItem
    {
        public int ItemID { get; set; }

        /// <summary>
        /// The key the ActivityItemKeys registry hands out for this type.
        /// </summary>
        public string ItemKey { get; set; }

        /// <summary>
        /// The application the activities of this type belong to.
        /// </summary>
        public int ApplicationID { get; set; }
    }
}
