using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Cryptography;
using System.Text;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Base contract for members' own categories of an application's items (e.g. photo albums).
    /// Each application keeps its categories in its own table, named from the database prefix and
    /// the table keyword passed to every member. MultiUserCategoryDataProvider derives from it
    /// for items that sit in several categories at once. Its one instance is built from the
    /// "UserCategoryDataProvider" entry of SPBConfig's providers on first use of the type.
    /// </summary>
    public abstract class UserCategoryDataProvider
    {
        public static readonly string UserCategoryDataProviderName = "UserCategoryDataProvider";
        private static UserCategoryDataProvider _defaultInstance = null;

        static UserCategoryDataProvider()
        {
            CreateDefaultUserCategoryDataProvider();
        }

        /// <summary>
        /// Null if the configured type is not a UserCategoryDataProvider, because of the "as" cast.
        /// </summary>
        public static UserCategoryDataProvider Instance()
        {
            return _defaultInstance;
        }

        private static void CreateDefaultUserCategoryDataProvider()
        {
            SPBConfig config = SPBConfig.Instance();
            Provider categoryProvider = config.Providers[UserCategoryDataProviderName];
            _defaultInstance = DataProviders.CreateInstance(categoryProvider) as UserCategoryDataProvider;
        }

        #region UserCategory

        /// <summary>
        /// On Create, sets the category's CategoryID and DateCreated.
        /// </summary>
        public abstract void CreateUpdateUserCategory(string databasePrefix, string tableKeyword, UserCategory userCategory, DataProviderAction action);
        public abstract void DeleteUserCategory(string databasePrefix, string tableKeyword, int categoryID);
        public abstract UserCategory GetUserCategory(string databasePrefix, string tableKeyword, int categoryID);
        public abstract List<int> GetUserCategoryIDs(string databasePrefix, string tableKeyword, int userID);

        /// <summary>
        /// At most maxRecords category IDs in the order sortBy names.
        /// </summary>
        public abstract BlockPagingID GetCategoryIDsSortBy(string databasePrefix, string tableKeyword, UserCategorySortBy sortBy, PrivacyStatusesForDisplay? privacyStatusForDisplay, int maxRecords);

        /// <summary>
        /// pageIndex is 1-based; a userID of 0 or less and an empty subjectKeywords drop that filter.
        /// </summary>
        public abstract BlockPagingID GetCategoryIDsForAdmin(string databasePrefix, string tableKeyword, int maxRecords, int pageSize, int pageIndex, int userID, string subjectKeywords);

        #endregion

        #region Category password

        /// <summary>
        /// A new random salt, as Base64 text.
        /// </summary>
        public string GenerateSalt()
        {
            byte[] buffer = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(buffer);
            }
            return Convert.ToBase64String(buffer);
        }

        /// <summary>
        /// Hashes the salt and the password with the hash algorithm the format names (e.g. SHA256)
        /// and returns "salt$hash", both Base64, so that the salt is kept with the hash and
        /// CheckPassword can hash again with it. A format that names no hash algorithm keeps the
        /// password as it is.
        /// </summary>
        public string EncodePassword(string password, UserPasswordFormats passwordFormat, string salt)
        {
            if (password == null)
                password = string.Empty;

            using (HashAlgorithm hashAlgorithm = HashAlgorithm.Create(passwordFormat.ToString()))
            {
                if (hashAlgorithm == null)
                    return password;

                byte[] saltBytes = Convert.FromBase64String(salt);
                byte[] passwordBytes = Encoding.Unicode.GetBytes(password);
                byte[] buffer = new byte[saltBytes.Length + passwordBytes.Length];
                Buffer.BlockCopy(saltBytes, 0, buffer, 0, saltBytes.Length);
                Buffer.BlockCopy(passwordBytes, 0, buffer, saltBytes.Length, passwordBytes.Length);

                return salt + PasswordSaltSeparator + Convert.ToBase64String(hashAlgorithm.ComputeHash(buffer));
            }
        }

        /// <summary>
        /// True when password encodes to storedPassword. The salt kept in storedPassword is used;
        /// the given salt only when storedPassword holds none.
        /// </summary>
        public bool CheckPassword(string password, string storedPassword, UserPasswordFormats passwordFormat, string salt)
        {
            if (storedPassword == null)
                return false;

            int separatorIndex = storedPassword.IndexOf(PasswordSaltSeparator);
            if (separatorIndex > 0)
                salt = storedPassword.Substring(0, separatorIndex);

            return string.Equals(EncodePassword(password, passwordFormat, salt), storedPassword, StringComparison.Ordinal);
        }

        /// <summary>
        /// Base64 text never holds this character.
        /// </summary>
        private const char PasswordSaltSeparator = '$';

        #endregion

        #region Helper methods

        /// <summary>
        /// Reads the columns spb_UserCategory_CreateUpdateDelete writes, plus CategoryID, ItemCount,
        /// MostRecentUpdateDate, DateCreated and the serialized extra properties (the password
        /// among them).
        /// </summary>
        protected static UserCategory PopulateUserCategoryFromIDataReader(IDataReader dr)
        {
            UserCategory category = new UserCategory();
            category.UserID = Convert.ToInt32(dr["UserID"]);
            category.CategoryID = Convert.ToInt32(dr["CategoryID"]);
            category.CategoryName = Convert.ToString(dr["CategoryName"]);
            category.Description = Convert.ToString(dr["Description"]);
            category.DisplayOrder = Convert.ToInt32(dr["DisplayOrder"]);
            category.ItemCount = Convert.ToInt32(dr["ItemCount"]);
            category.MostRecentUpdateDate = Convert.ToDateTime(dr["MostRecentUpdateDate"]);
            category.DateCreated = Convert.ToDateTime(dr["DateCreated"]);
            category.PrivacyStatus = (PrivacyStatuses)Convert.ToInt32(dr["PrivacyStatus"]);
            category.SetSerializerData(CommonDataProvider.PopulateSerializerDataFromIDataReader(dr));
            return category;
        }

        #endregion
    }
}
