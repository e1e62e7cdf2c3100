/*
 * Abstract store for users and their roles, plus static helpers that turn one data-reader row into
 * a User or a Role. Implementations supply the lookups, while the helpers fix which columns a user
 * or role row must carry. The shared instance is created once, when the type is first touched, and
 * every caller gets that same object through Instance.
 */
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
        /// <summary>
        /// Key looked up in SPBConfig's providers; it must match the name of the configured entry
        /// exactly.
        /// </summary>
        public static readonly string UserDataProviderName = "UserDataProvider";
        /// <summary>
        /// Stays null when the configured type is not a UserDataProvider.
        /// </summary>
        private static UserDataProvider _defaultInstance = null;

        /// <summary>
        /// The runtime runs this once, before the first use of any static member, so Instance never
        /// sees a half-built provider. An exception here makes the whole type unusable for the rest
        /// of the process.
        /// </summary>
        static UserDataProvider()
        {
            CreateDefaultUserProvider();
        }

        /// <summary>
        /// Callers get null, not an exception, when the configured provider has the wrong type.
        /// </summary>
        public static UserDataProvider Instance()
        {
            return _defaultInstance;
        }

        private static void CreateDefaultUserProvider()
        {
            SPBConfig config = SPBConfig.Instance();
            Provider userProv = config.Providers[UserDataProviderName];
            // The "as" cast gives null instead of throwing, so a wrong type only shows up later,
            // when Instance's result is used.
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
            // UserType is read first because it decides which subclass is built. Only Company
            // gives a CompanyUser; every other value, unknown ones included, gives a PersonUser.
            UserTypes userType = (UserTypes)Convert.ToInt32(dr["UserType"]);
            if (userType == UserTypes.Company)
            {
                CompanyUser companyUser = new CompanyUser();
                companyUser.LinkTel = Convert.ToString(dr["LinkTel"]);
                companyUser.Linkman = Convert.ToString(dr["Linkman"]);
                companyUser.LinkmanDuty = Convert.ToString(dr["LinkmanDuty"]);
                companyUser.Fax = Convert.ToString(dr["Fax"]);
                companyUser.AreaCode = Convert.ToString(dr["AreaCode"]);
                companyUser.Address = Convert.ToString(dr["Address"]);
                companyUser.Postcode = Convert.ToString(dr["Postcode"]);
                companyUser.PersonalHomepage = Convert.ToString(dr["PersonalHomepage"]);
                user = companyUser;
            }
            else
            {
                PersonUser personUser = new PersonUser();
                personUser.Gender = Convert.ToInt32(dr["Gender"]);
                personUser.HomeTel = Convert.ToString(dr["HomeTel"]);
                personUser.HomeFax = Convert.ToString(dr["HomeFax"]);
                personUser.PersonAddress = Convert.ToString(dr["PersonAddress"]);
                personUser.PersonPostcode = Convert.ToString(dr["PersonPostcode"]);
                personUser.NowAreaCode = Convert.ToString(dr["NowAreaCode"]);
                personUser.PersonalHomepage = Convert.ToString(dr["PersonalHomepage"]);
                personUser.IsOnline = Convert.ToBoolean(dr["IsOnline"]);
                personUser.Title = Convert.ToString(dr["Title"]);
                personUser.CompanyName = Convert.ToString(dr["CompanyName"]);
                personUser.WorkTel = Convert.ToString(dr["WorkTel"]);
                personUser.CompanyFax = Convert.ToString(dr["CompanyFax"]);
                personUser.CompanyAddress = Convert.ToString(dr["CompanyAddress"]);
                personUser.CompanyAreaCode = Convert.ToString(dr["CompanyAreaCode"]);
                personUser.CompanyPostcode = Convert.ToString(dr["CompanyPostcode"]);
                personUser.CompanyWebAddress = Convert.ToString(dr["CompanyWebAddress"]);
                user = personUser;
            }

            // These columns are shared by both kinds of user and are read from every row.
            // Convert.ToString turns a NULL string column into an empty string. Convert.ToInt32
            // and Convert.ToBoolean throw on NULL, so the numeric and flag columns must always
            // hold a value.
            user.UserID = Convert.ToInt32(dr["UserID"]);
            user.UserType = userType;
            user.UserName = Convert.ToString(dr["UserName"]);
            user.CommonName = Convert.ToString(dr["CommonName"]);
            // The column is spelled "Nickname"; the property is NickName.
            user.NickName = Convert.ToString(dr["Nickname"]);
            // Email is filled from the PrivateEmail column, and PublicEmail from its own column.
            user.Email = Convert.ToString(dr["PrivateEmail"]);
            user.PublicEmail = Convert.ToString(dr["PublicEmail"]);
            user.Mobile = Convert.ToString(dr["Mobile"]);
            user.MsnIM = Convert.ToString(dr["MsnIM"]);
            user.YahooIM = Convert.ToString(dr["YahooIM"]);
            user.QQIM = Convert.ToString(dr["QQIM"]);
            user.SkypeIM = Convert.ToString(dr["SkypeIM"]);
            user.IsContentAdministrator = Convert.ToBoolean(dr["IsContentAdministrator"]);
            user.Rank = Convert.ToInt32(dr["Rank"]);
            user.DatabaseQuota = Convert.ToInt32(dr["DatabaseQuota"]);
            user.DatabaseQuotaUsed = Convert.ToInt32(dr["DatabaseQuotaUsed"]);
            // A NULL Language column becomes empty, which stands for the site's default language.
            user.Language = Convert.ToString(dr["Language"]);
            return user;
        }

        /// <summary>
        /// Reads only RoleID and RoleName, so a role row needs just those two columns.
        /// </summary>
        public static Role PopulateRoleFromIDataReader(IDataReader dr)
        {
            Role role = new Role();
            role.RoleID = Convert.ToInt32(dr["RoleID"]);
            role.RoleName = Convert.ToString(dr["RoleName"]);
            return role;
        }
        #endregion
    }
}
