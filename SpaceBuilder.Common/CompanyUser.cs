using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The account of a company, with its contact details.
    /// </summary>
    [Serializable]
    public class CompanyUser : User
    {
        public CompanyUser()
        {
            UserType = UserTypes.Company;
        }

        public string LinkTel { get; set; }

        /// <summary>
        /// The company's contact person.
        /// </summary>
        public string Linkman { get; set; }

        /// <summary>
        /// The contact person's position.
        /// </summary>
        public string LinkmanDuty { get; set; }

        public string Fax { get; set; }
        public string AreaCode { get; set; }
        public string Address { get; set; }
        public string Postcode { get; set; }
        public string PersonalHomepage { get; set; }
    }
}
