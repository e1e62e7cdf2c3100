using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Points booked to a user: positive when given, negative when taken.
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
