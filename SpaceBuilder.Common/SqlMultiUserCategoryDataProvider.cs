/*
 * Keeps the links between items and categories for categories an item can belong to several of at
 * once, using SQL Server stored procedures. Work on the categories themselves is handed to an
 * inner SqlUserCategoryDataProvider built from the same owner and connection strings, while this
 * class handles only the link table. Each link call passes both the category table name and the
 * link table name, built from the same prefix and keyword, as parameter values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Categories whose items sit in several of them at once, on SQL Server stored procedures. The
    /// categories themselves are kept as SqlUserCategoryDataProvider keeps them, in
    /// {prefix}_{keyword}UserCategories; the links of items to them in
    /// {prefix}_{keyword}sInUserCategories.
    /// </summary>
    public class SqlMultiUserCategoryDataProvider : MultiUserCategoryDataProvider
    {
        private string databaseOwner = "dbo";
        private string writableConnectionString = null;
        private string readOnlyConnectionString = null;
        /// <summary>
        /// Built in the constructor from the same three settings, so category calls reach the same
        /// databases and owner as the link calls here.
        /// </summary>
        private SqlUserCategoryDataProvider userCategoryDataProvider;

        public SqlMultiUserCategoryDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
        {
            this.databaseOwner = databaseOwner;
            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
            this.userCategoryDataProvider = new SqlUserCategoryDataProvider(databaseOwner, writableConnectionString, readOnlyConnectionString);
        }

        #region Private methods to get connection
        private SqlConnection GetWritableConnection()
        {
            try
            {
                return new SqlConnection(this.writableConnectionString);
            }
            catch
            {
                throw new SPBException(ExceptionTypes.Instance().DataProvider(),
                    "SQL Connection String is invalid.");
            }
        }

        private SqlConnection GetReadOnlyConnection()
        {
            try
            {
                return new SqlConnection(this.readOnlyConnectionString);
            }
            catch
            {
                throw new SPBException(ExceptionTypes.Instance().DataProvider(),
                    "SQL Connection String is invalid.");
            }
        }
        #endregion

        #region UserCategory

        /// <summary>
        /// Each method in this region forwards its arguments unchanged to the inner provider and
        /// returns its result.
        /// </summary>
        public override void CreateUpdateUserCategory(string databasePrefix, string tableKeyword, UserCategory userCategory, DataProviderAction action)
        {
            userCategoryDataProvider.CreateUpdateUserCategory(databasePrefix, tableKeyword, userCategory, action);
        }

        public override void DeleteUserCategory(string databasePrefix, string tableKeyword, int categoryID)
        {
            userCategoryDataProvider.DeleteUserCategory(databasePrefix, tableKeyword, categoryID);
        }

        public override UserCategory GetUserCategory(string databasePrefix, string tableKeyword, int categoryID)
        {
            return userCategoryDataProvider.GetUserCategory(databasePrefix, tableKeyword, categoryID);
        }

        public override List<int> GetUserCategoryIDs(string databasePrefix, string tableKeyword, int userID)
        {
            return userCategoryDataProvider.GetUserCategoryIDs(databasePrefix, tableKeyword, userID);
        }

        public override BlockPagingID GetCategoryIDsSortBy(string databasePrefix, string tableKeyword, UserCategorySortBy sortBy, PrivacyStatusesForDisplay? privacyStatusForDisplay, int maxRecords)
        {
            return userCategoryDataProvider.GetCategoryIDsSortBy(databasePrefix, tableKeyword, sortBy, privacyStatusForDisplay, maxRecords);
        }

        public override BlockPagingID GetCategoryIDsForAdmin(string databasePrefix, string tableKeyword, int maxRecords, int pageSize, int pageIndex, int userID, string subjectKeywords)
        {
            return userCategoryDataProvider.GetCategoryIDsForAdmin(databasePrefix, tableKeyword, maxRecords, pageSize, pageIndex, userID, subjectKeywords);
        }

        #endregion

        #region Items in categories

        /// <summary>
        /// Replaces the item's categories with categoryIDs (null or empty: none), one call per
        /// category over one open connection.
        /// </summary>
        public override void UpdateUserCategoriesOfItem(string databasePrefix, string tableKeyword, int itemID, List<int> categoryIDs)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                // Existing links are removed first so that the new list replaces the old one.
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_ItemsInUserCategories_Delete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@CategoriesTableName", SqlDbType.NVarChar, 64).Value = GetTableName_UserCategories(databasePrefix, tableKeyword);
                cmd.Parameters.Add("@ItemsInCategoriesTableName", SqlDbType.NVarChar, 64).Value = GetTableName_ItemsInUserCategories(databasePrefix, tableKeyword);
                cmd.Parameters.Add("@ItemID", SqlDbType.Int).Value = itemID;

                // The delete and the inserts share one connection without a transaction: if an
                // insert throws, the old links are already gone and only the categories before the
                // failing one are linked.
                cn.Open();
                cmd.ExecuteNonQuery();

                if (categoryIDs != null && categoryIDs.Count > 0)
                {
                    // The same command is reused. Changing CommandText keeps the two table-name
                    // parameters and @ItemID, and only @CategoryID is added and reset for each
                    // category. For example, categoryIDs [4, 9] run the update procedure twice,
                    // first with 4 and then with 9.
                    cmd.CommandText = this.databaseOwner + ".spb_ItemsInUserCategories_Update";
                    SqlParameter pamCategoryID = cmd.Parameters.Add("@CategoryID", SqlDbType.Int);
                    foreach (int categoryID in categoryIDs)
                    {
                        pamCategoryID.Value = categoryID;
                        cmd.ExecuteNonQuery();
                    }
                }
                cn.Close();
            }
        }

        public override List<int> GetUserCategoriesOfItem(string databasePrefix, string tableKeyword, int itemID)
        {
            // Empty list when the item has no links; the order is the order in which the procedure
            // returns the rows.
            List<int> categoryIDs = new List<int>();
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_UserCategoriesOfItem_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@CategoriesTableName", SqlDbType.NVarChar, 64).Value = GetTableName_UserCategories(databasePrefix, tableKeyword);
                cmd.Parameters.Add("@ItemsInCategoriesTableName", SqlDbType.NVarChar, 64).Value = GetTableName_ItemsInUserCategories(databasePrefix, tableKeyword);
                cmd.Parameters.Add("@ItemID", SqlDbType.Int).Value = itemID;

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                        categoryIDs.Add(Convert.ToInt32(dr["CategoryID"]));
                    dr.Close();
                }
                cn.Close();
            }
            return categoryIDs;
        }

        #endregion

        private string GetTableName_UserCategories(string databasePrefix, string tableKeyword)
        {
            // Prefix spb and keyword Friend give spb_FriendUserCategories.
            return string.Format("{0}_{1}UserCategories", databasePrefix, tableKeyword);
        }

        private string GetTableName_ItemsInUserCategories(string databasePrefix, string tableKeyword)
        {
            // Mind the s after the keyword: prefix spb and keyword Friend give
            // spb_FriendsInUserCategories, the table SqlFriendDataProvider joins for its group
            // filter.
            return string.Format("{0}_{1}sInUserCategories", databasePrefix, tableKeyword);
        }
    }
}
