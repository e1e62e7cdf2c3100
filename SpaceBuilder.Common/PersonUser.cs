using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The account of a person, with the personal and work details of the profile.
    /// </summary>
    [Serializable]
    public class PersonUser : User
    {
        public PersonUser()
        {
            UserType = UserTypes.Person;
        }

        /// <summary>
        /// 0 unknown, 1 male, 2 female.
        /// </summary>
        public int Gender { get; set; }

        public string HomeTel { get; set; }
        public string HomeFax { get; set; }
        public string PersonAddress { get; set; }
        public string PersonPostcode { get; set; }

        /// <summary>
        /// Code of the area where the person lives now.
        /// </summary>
        public string NowAreaCode { get; set; }

        public string PersonalHomepage { get; set; }
        public bool IsOnline { get; set; }

        /// <summary>
        /// Job title.
        /// </summary>
        public string Title { get; set; }

        public string CompanyName { get; set; }
        public string WorkTel { get; set; }
        public string CompanyFax { get; set; }
        public string CompanyAddress { get; set; }
        public string CompanyAreaCode { get; set; }
        public string CompanyPostcode { get; set; }
        public string CompanyWebAddress { get; set; }
    }
}
