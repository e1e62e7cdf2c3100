using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// An invitation one member sends another; its events carry the application it belongs to.
    /// </summary>
    [Serializable]
    public class Invitation
    {
        public int ApplicationID { get; set; }
    }
}
