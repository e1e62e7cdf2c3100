using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A user (ToUserID) whom the owner (UserID) has stopped from seeing anything private.
    /// </summary>
    [Serializable]
    public class StopedUser
    {
        public int UserID { get; set; }
        public int ToUserID { get; set; }
    }
}
