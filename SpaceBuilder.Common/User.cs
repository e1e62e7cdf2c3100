using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A site account. Users.GetUser returns a PersonUser or a CompanyUser according to UserType.
    /// </summary>
    [Serializable]
    public class User : UserIdentifier
    {
        public int UserID { get; set; }

        public UserTypes UserType { get; set; }

        /// <summary>
        /// CommonName when the user gave one, otherwise NickName, otherwise UserName.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(CommonName))
                    return CommonName;
                if (!string.IsNullOrEmpty(NickName))
                    return NickName;
                return UserName;
            }
        }

        /// <summary>
        /// The language code the user reads the site in, such as "zh-CN"; empty for the site's
        /// default language.
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// The e-mail address shown on the profile.
        /// </summary>
        public string PublicEmail { get; set; }

        public string Mobile { get; set; }
        public string MsnIM { get; set; }
        public string YahooIM { get; set; }
        public string QQIM { get; set; }
        public string SkypeIM { get; set; }

        /// <summary>
        /// Content administrators have no storage limit and see and manage all content.
        /// </summary>
        public bool IsContentAdministrator { get; set; }

        /// <summary>
        /// The user's rank; 0 for none.
        /// </summary>
        public int Rank { get; set; }

        /// <summary>
        /// Storage the user may use, in KB.
        /// </summary>
        public int DatabaseQuota { get; set; }

        /// <summary>
        /// Storage the user uses, in KB.
        /// </summary>
        public int DatabaseQuotaUsed { get; set; }
    }
}
