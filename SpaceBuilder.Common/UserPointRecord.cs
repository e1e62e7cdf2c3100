using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A change of a user's points: what it was for and how many points it gave or took.
    /// </summary>
    [Serializable]
    public class UserPointRecord
    {
        public int UserID { get; set; }

        public string ItemName { get; set; }

        public string Description { get; set; }

        public int Points { get; set; }
    }
}
