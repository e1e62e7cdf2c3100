using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Whether one special user may see one privacy item of the owner.
    /// </summary>
    [Serializable]
    public class SpecialPrivacyItemSettings
    {
        public SpecialPrivacyItemSettings()
        { }

        /// <summary>
        /// Derived from the owner's ordinary setting: allowed for Public, for Friend only when
        /// the two are friends, never for Private.
        /// </summary>
        public SpecialPrivacyItemSettings(PrivacyItemSettings privacyItemSettings, bool isFriend)
        {
            ItemKey = privacyItemSettings.ItemKey;
            switch (privacyItemSettings.PrivacyDegree)
            {
                case PrivacyDegree.Public:
                    IsAllowed = true;
                    break;
                case PrivacyDegree.Friend:
                    IsAllowed = isFriend;
                    break;
                default:
                    IsAllowed = false;
                    break;
            }
        }

        public string ItemKey { get; set; }
        public bool IsAllowed { get; set; }
    }
}
