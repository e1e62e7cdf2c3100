using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Who may see one privacy item: everyone, friends only, or the owner only.
    /// </summary>
    [Serializable]
    public class PrivacyItemSettings
    {
        /// <summary>
        /// One of the keys in PrivacyItemKeys.
        /// </summary>
        public string ItemKey { get; set; }
        public PrivacyDegree PrivacyDegree { get; set; }
    }
}
