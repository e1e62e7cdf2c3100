using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A kind of recommendation within an application.
    /// </summary>
    [Serializable]
    public class RecommendationType
    {
        public int TypeID { get; set; }
        public int ApplicationID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
