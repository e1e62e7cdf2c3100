using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A piece of a member's information whose visibility the member sets, such as the e-mail
    /// address on the profile.
    /// </summary>
    [Serializable]
    public class PrivacyItem
    {
        public int ItemID { get; set; }

        /// <summary>
        /// One of the keys in PrivacyItemKeys.
        /// </summary>
        public string ItemKey { get; set; }
    }
}
