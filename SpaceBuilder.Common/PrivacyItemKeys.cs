/*
 * Supplies the fixed string keys that name privacy items, reached through one shared instance;
 * each method returns its own name as the key, which is the value that ItemKey holds in
 * PrivacyItem and PrivacyItemSettings.
 */
namespace SpaceBuilder.Common
{
    /// <summary>
    /// Keys of the privacy settings. Parts add their own keys as extension methods.
    /// </summary>
    public class PrivacyItemKeys
    {
        private static readonly PrivacyItemKeys instance = new PrivacyItemKeys();

        /// <summary>
        /// Private, so the static field holds the only instance.
        /// </summary>
        private PrivacyItemKeys()
        {
        }

        public static PrivacyItemKeys Instance()
        {
            return instance;
        }

        /// <summary>
        /// The settings dictionaries are keyed by these strings, so renaming one stops it matching
        /// settings already stored under the old key.
        /// </summary>
        public string UserProfile_Email()
        {
            return "UserProfile_Email";
        }

        public string UserProfile_Mobile()
        {
            return "UserProfile_Mobile";
        }

        public string UserProfile_Msn()
        {
            return "UserProfile_Msn";
        }

        public string UserProfile_YahooIM()
        {
            return "UserProfile_YahooIM";
        }

        public string UserProfile_QQ()
        {
            return "UserProfile_QQ";
        }

        public string UserProfile_Skype()
        {
            return "UserProfile_Skype";
        }

        public string UserProfile_PersonalContactInfo()
        {
            return "UserProfile_PersonalContactInfo";
        }

        public string UserProfile_BusinessContactInfo()
        {
            return "UserProfile_BusinessContactInfo";
        }
    }
}
