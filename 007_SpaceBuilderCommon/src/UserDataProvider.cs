using System;
using System.Collections.Generic;
using System.Data;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Store of users and their roles. One instance is built by the static constructor from the
    /// "UserDataProvider" entry in SPBConfig providers.
    /// </summary>
    public abstract class UserDataProvider
    {
        public static readonly string UserDataProviderName = "UserDataProvider";
        private static UserDataProvider _defaultInstance = null;

        static UserDataProvider()
        {
            CreateDefaultUserProvider();
        }

        public static UserDataProvider Instance()
        {
            return _defaultInstance;
        }

        private static void CreateDefaultUserProvider()
        {
            SPBConfig config = SPBConfig.Instance();
            Provider userProv = config.Providers[UserDataProviderName];
            _defaultInstance = DataProviders.CreateInstance(userProv) as UserDataProvider;
        }

        #region abstract methods
        /// <summary>
        /// The user, or null when no user has this ID.
        /// </summary>
        public abstract User GetUser(int userID);

        /// <summary>
        /// The user with this name (in any letter case), or null.
        /// </summary>
        public abstract User GetUser(string userName);
        public abstract void UpdateDatabaseQuotaUsed(int userID, int databaseQuotaUsed);

        /// <summary>
        /// The role, or null when no role has this ID.
        /// </summary>
        public abstract Role GetRole(int roleID);
        public abstract List<int> GetUserRoleIDs(int userID);
        #endregion

        #region static methods
        /// <summary>
        /// A PersonUser or a CompanyUser, by the row's UserType.
        /// </summary>
        public static User PopulateUserFromIDataReader(IDataReader dr)
        {
            User user;
            UserTypes userType = (UserTypes)Convert.ToInt32(dr["UserType"]);
            if (userType == UserTypes.Company)
            {
                CompanyUser companyUser = new CompanyUser();
                companyUser.LinkTel = GetString(dr, "LinkTel");
                companyUser.Linkman = GetString(dr, "Linkman");
                companyUser.LinkmanDuty = GetString(dr, "LinkmanDuty");
                companyUser.Fax = GetString(dr, "Fax");
                companyUser.AreaCode = GetString(dr, "AreaCode");
                companyUser.Address = GetString(dr, "Address");
                companyUser.Postcode = GetString(dr, "Postcode");
                companyUser.PersonalHomepage = GetString(dr, "PersonalHomepage");
                user = companyUser;
            }
            else
            {
                PersonUser personUser = new PersonUser();
                personUser.Gender = Convert.ToInt32(dr["Gender"]);
                personUser.HomeTel = GetString(dr, "HomeTel");
                personUser.HomeFax = GetString(dr, "HomeFax");
                personUser.PersonAddress = GetString(dr, "PersonAddress");
                personUser.PersonPostcode = GetString(dr, "PersonPostcode");
                personUser.NowAreaCode = GetString(dr, "NowAreaCode");
                personUser.PersonalHomepage = GetString(dr, "PersonalHomepage");
                personUser.IsOnline = Convert.ToBoolean(dr["IsOnline"]);
                personUser.Title = GetString(dr, "Title");
                personUser.CompanyName = GetString(dr, "CompanyName");
                personUser.WorkTel = GetString(dr, "WorkTel");
                personUser.CompanyFax = GetString(dr, "CompanyFax");
                personUser.CompanyAddress = GetString(dr, "CompanyAddress");
                personUser.CompanyAreaCode = GetString(dr, "CompanyAreaCode");
                personUser.CompanyPostcode = GetString(dr, "CompanyPostcode");
                personUser.CompanyWebAddress = GetString(dr, "CompanyWebAddress");
                user = personUser;
            }

            user.UserID = Convert.ToInt32(dr["UserID"]);
            user.UserType = userType;
            user.UserName = GetString(dr, "UserName");
            user.CommonName = GetString(dr, "CommonName");
            user.NickName = GetString(dr, "Nickname");
            user.Email = GetString(dr, "PrivateEmail");
            user.PublicEmail = GetString(dr, "PublicEmail");
            user.Mobile = GetString(dr, "Mobile");
            user.MsnIM = GetString(dr, "MsnIM");
            user.YahooIM = GetString(dr, "YahooIM");
            user.QQIM = GetString(dr, "QQIM");
            user.SkypeIM = GetString(dr, "SkypeIM");
            user.IsContentAdministrator = Convert.ToBoolean(dr["IsContentAdministrator"]);
            user.Rank = Convert.ToInt32(dr["Rank"]);
            user.DatabaseQuota = Convert.ToInt32(dr["DatabaseQuota"]);
            user.DatabaseQuotaUsed = Convert.ToInt32(dr["DatabaseQuotaUsed"]);
            user.Language = GetString(dr, "Language");
            return user;
        }

        public static Role PopulateRoleFromIDataReader(IDataReader dr)
        {
            Role role = new Role();
            role.RoleID = Convert.ToInt32(dr["RoleID"]);
            role.RoleName = GetString(dr, "RoleName");
            return role;
        }

        /// <summary>
        /// The column's text; NULL reads as an empty string.
        /// </summary>
        private static string GetString(IDataReader dr, string column)
        {
            object value = dr[column];
            return value == DBNull.Value ? string.Empty : Convert.ToString(value);
        }
        #endregion
    }
}
