using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Base of the site's entities.
    /// </summary>
    [Serializable]
    public class SPBEntity
    {
        /// <summary>
        /// Set when the object has been deleted from the store; a cached copy with this flag
        /// stands for "deleted" and reads as absent.
        /// </summary>
        public bool IsDeletedInDataBase { get; set; }
    }
}
