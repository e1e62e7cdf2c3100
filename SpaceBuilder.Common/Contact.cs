using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// An address book entry. Contacts.ConvertUserToContact fills one from a member's profile;
    /// the fields match the ContactItemMappedCSV columns.
    /// </summary>
    [Serializable]
    public class Contact
    {
        #region Identity

        public string DisplayName { get; set; }
        public string Nickname { get; set; }

        /// <summary>
        /// The member's gender as PersonUser stores it.
        /// </summary>
        public int Gender { get; set; }
        public string Remark { get; set; }
        public DateTime DateCreated { get; set; }

        #endregion

        #region Personal contact

        public string PersonEmail { get; set; }
        public string Mobile { get; set; }
        public string MsnIM { get; set; }
        public string YahooIM { get; set; }
        public string QQIM { get; set; }
        public string SkypeIM { get; set; }
        public string HomeTel { get; set; }
        public string HomeFax { get; set; }
        public string PersonAddress { get; set; }
        public string PersonPostcode { get; set; }

        /// <summary>
        /// The area's name.
        /// </summary>
        public string PersonArea { get; set; }
        public string PersonWebAddress { get; set; }

        #endregion

        #region Work

        public string Title { get; set; }
        public string CompanyName { get; set; }
        public string WorkTel { get; set; }
        public string CompanyFax { get; set; }
        public string CompanyAddress { get; set; }

        /// <summary>
        /// The area's name.
        /// </summary>
        public string CompanyArea { get; set; }
        public string CompanyPostcode { get; set; }
        public string CompanyWebAddress { get; set; }

        #endregion
    }
}
