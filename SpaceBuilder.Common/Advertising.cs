using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// An advertisement, shown in the advertising positions it is linked to.
    /// </summary>
    [Serializable]
    public class Advertising : SPBEntity
    {
        public int AdvertisingID { get; set; }

        /// <summary>
        /// The area (e.g. the channel or a member's space) the advertisement is shown in.
        /// </summary>
        public int PresentAreaID { get; set; }

        /// <summary>
        /// The owner of the space the advertisement belongs to; unused in the channel.
        /// </summary>
        public int OwnerID { get; set; }
    }
}
