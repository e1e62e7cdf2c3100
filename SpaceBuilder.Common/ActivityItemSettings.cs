using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Whether activities of one type may be sent and received, site-wide or for one member.
    /// </summary>
    [Serializable]
    public class ActivityItemSettings
    {
        public int ItemID { get; set; }
        public string ItemKey { get; set; }
        public bool IsAllowReceiving { get; set; }
        public bool IsAllowSending { get; set; }

        public ActivityItemSettings Clone()
        {
            return (ActivityItemSettings)MemberwiseClone();
        }
    }
}
