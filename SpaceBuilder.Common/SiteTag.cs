using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A tag name as used across the site: how many items and members use it.
    /// </summary>
    [Serializable]
    public class SiteTag
    {
        public string TagName { get; set; }
        public int ItemCount { get; set; }
        public int UserCount { get; set; }
        public DateTime LastModified { get; set; }
    }
}
