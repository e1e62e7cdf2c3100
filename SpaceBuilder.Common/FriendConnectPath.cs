using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A path through friends from FromUserID to ToUserID. Degree is the number of steps (1 for a
    /// direct friend); Distance adds up the friendliness along the path, so a smaller distance is a
    /// closer path. Paths sort by Degree, then by Distance.
    /// </summary>
    [Serializable]
    public class FriendConnectPath : IComparable<FriendConnectPath>
    {
        /// <summary>
        /// The user IDs along the path, as text.
        /// </summary>
        public string ConnectPath { get; set; }
        public int FromUserID { get; set; }
        public int ToUserID { get; set; }
        public int Degree { get; set; }
        public int Distance { get; set; }

        public int CompareTo(FriendConnectPath other)
        {
            if (other == null)
                return 1;
            int result = Degree.CompareTo(other.Degree);
            if (result != 0)
                return result;
            return Distance.CompareTo(other.Distance);
        }
    }
}
