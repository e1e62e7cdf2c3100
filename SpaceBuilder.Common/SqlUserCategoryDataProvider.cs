/*
 * Implements user category storage on SQL Server, where each category set lives in its own table.
 * The table name is built from a database prefix and a table keyword. Every public method first
 * derives that name, then either passes it to a stored procedure as @CategoriesTableName or
 * splices it into a FROM clause. Writes and the admin listing use the writable connection; single
 * reads, ID lists and the sorted listing use the read-only one. The two listing methods assemble
 * FROM, WHERE and ORDER BY text for generic paging procedures and return the matching category IDs
 * wrapped in BlockPagingID.
 */
namespace SpaceBuilder.Common
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Collections.Generic;
    using System.Text;
    using SpaceBuilder.Common;
    using SpaceBuilder.Utils;

	public class SqlUserCategoryDataProvider : UserCategoryDataProvider
	{
        /// <summary>
        /// Schema name prefixed to procedure names and, in the listing queries, to the category
        /// table itself.
        /// </summary>
        private string databaseOwner = "dbo";
        private string writableConnectionString = null;
        private string readOnlyConnectionString = null;
		public SqlUserCategoryDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
		{
            this.databaseOwner = databaseOwner;
            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
        }
        
        #region private Refactored Sql functions

		/// <summary>
		/// Only the SqlConnection constructor is guarded, so a malformed connection string becomes
		/// a DataProvider SPBException. Failures when opening the connection propagate unchanged.
		/// </summary>
		private SqlConnection GetWritableConnection()
		{
			try
			{
			    return new SqlConnection(writableConnectionString);
			}
			catch
			{
				throw new SPBException(
						ExceptionTypes.Instance().DataProvider(), 
						"SQL Connection String is invalid.");
			}
		}

		/// <summary>
		/// Read-only counterpart of GetWritableConnection.
		/// </summary>
		private SqlConnection GetReadOnlyConnection()
		{
			try
			{
			    return new SqlConnection(readOnlyConnectionString);
			}
			catch
			{
				throw new SPBException(
						ExceptionTypes.Instance().DataProvider(), 
						"SQL Connection String is invalid.");
			}
		}

        #endregion



		#region Resolve Abstractions

        #region UserCategory
       
        public override void CreateUpdateUserCategory(string databasePrefix, string tableKeyword, UserCategory userCategory, DataProviderAction action)
        {
            string tableName_UserCategories = GetTableName_UserCategories(databasePrefix, tableKeyword);
            using (SqlConnection myConnection = GetWritableConnection())
            {
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_UserCategory_CreateUpdateDelete", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;

                if (action == DataProviderAction.Create)
                {
                    userCategory.DateCreated = DateTime.Now;
                    myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Direction = ParameterDirection.Output;
                }
                else
                {
                    myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = userCategory.CategoryID;
                }

                myCommand.Parameters.Add("@CategoriesTableName", SqlDbType.NVarChar,64).Value = tableName_UserCategories;
                myCommand.Parameters.Add("@Action", SqlDbType.Int).Value = (int)action;
                myCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = userCategory.UserID;
                myCommand.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 128).Value = userCategory.CategoryName;
                myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 512).Value = userCategory.Description;
                myCommand.Parameters.Add("@DisplayOrder", SqlDbType.Int).Value = userCategory.DisplayOrder;
                myCommand.Parameters.Add("@PrivacyStatus", SqlDbType.Int).Value = (int)userCategory.PrivacyStatus;

                // Extended properties are sent as the SerializerData key string and value string.
                SerializerData sd = userCategory.GetSerializerData();
                myCommand.Parameters.Add("@PropertyNames", SqlDbType.NText).Value = sd.Keys;
                myCommand.Parameters.Add("@PropertyValues", SqlDbType.NText).Value = sd.Values;

                myConnection.Open();
                myCommand.ExecuteNonQuery();

                if (action == DataProviderAction.Create)
                {
                    // If the output cannot be converted, for example when it comes back as DBNull,
                    // the exception is swallowed and CategoryID keeps its previous value.
                    try 
                    { 
                        userCategory.CategoryID = Convert.ToInt32(myCommand.Parameters["@CategoryID"].Value); 
                    }
                    catch { }
                }

                myCommand.Dispose();
                myConnection.Close();
            }
        }

        /// <summary>
        /// Deletes one row through the shared create/update/delete procedure. It sends only the
        /// table name, the Delete action and the ID.
        /// </summary>
        public override void DeleteUserCategory(string databasePrefix, string tableKeyword, int categoryID)
        {
            string tableName_UserCategories = GetTableName_UserCategories(databasePrefix, tableKeyword);
            using (SqlConnection myConnection = GetWritableConnection())
            {
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_UserCategory_CreateUpdateDelete", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;

                myCommand.Parameters.Add("@CategoriesTableName", SqlDbType.NVarChar,64).Value = tableName_UserCategories;
                myCommand.Parameters.Add("@Action", SqlDbType.Int).Value = (int)DataProviderAction.Delete;
                myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryID;

                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();
             }
         }

        /// <summary>
        /// Reads one category. SingleRow limits the reader to the first row, and null is returned
        /// when no row matches.
        /// </summary>
        public override UserCategory GetUserCategory(string databasePrefix, string tableKeyword, int categoryID)
        {
            string tableName_UserCategories = GetTableName_UserCategories(databasePrefix, tableKeyword);
            using (SqlConnection myConnection = GetReadOnlyConnection())
            {
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_UserCategory_Get", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@CategoriesTableName", SqlDbType.NVarChar, 64).Value = tableName_UserCategories;
                myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryID;

                UserCategory userCategory = null;
                myConnection.Open();
                using (SqlDataReader dr = myCommand.ExecuteReader(CommandBehavior.SingleRow | CommandBehavior.CloseConnection))
                {
                    if (dr.Read())
                    {
                        userCategory = PopulateUserCategoryFromIDataReader(dr);
                    }
                    dr.Close();
                }
                myConnection.Close();

                return userCategory;
            } 
        }

        /// <summary>
        /// Returns the IDs of every category owned by userID in the derived table, in the order the
        /// procedure gives them. A user with no rows gives an empty list.
        /// </summary>
        public override List<int> GetUserCategoryIDs(string databasePrefix, string tableKeyword, int userID)
        {
            string tableName_UserCategories = GetTableName_UserCategories(databasePrefix, tableKeyword);
            using (SqlConnection myConnection = GetReadOnlyConnection())
            {
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_UserCategories_GetIDs", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;

                myCommand.Parameters.Add("@CategoriesTableName", SqlDbType.NVarChar, 64).Value = tableName_UserCategories;
                myCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;

                List<int> categoryIDs = new List<int>();
                myConnection.Open();
                using (SqlDataReader dr = myCommand.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        categoryIDs.Add(Convert.ToInt32(dr["CategoryID"]));
                    }
                    dr.Close();
                }
                myConnection.Close();
                return categoryIDs;
            }
        }

        public override BlockPagingID GetCategoryIDsSortBy(string databasePrefix, string tableKeyword, UserCategorySortBy sortBy, PrivacyStatusesForDisplay? privacyStatusForDisplay, int maxRecords)
        {
            string tableName_UserCategories = GetTableName_UserCategories(databasePrefix, tableKeyword);
            using (SqlConnection myConnection = GetReadOnlyConnection())
            {
                using (SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_common_GetPagingRecordsWithNotIn", myConnection))
                {
                    myCommand.CommandType = CommandType.StoredProcedure;


                    StringBuilder sbFrom = new StringBuilder();

                    // Produces text such as dbo.spb_BlogUserCategories C with (nolock). The sort
                    // fields refer to the table through the C alias, and nolock reads the table
                    // without taking shared locks.
                    sbFrom.AppendFormat("{0}.{1} C with (nolock)", databaseOwner, tableName_UserCategories);

                    StringBuilder sbWhere = new StringBuilder();
                    // A null privacyStatusForDisplay adds no filter. The four exact values match
                    // rows whose PrivacyStatus equals the enum's integer. The two
                    // _GreaterThanOrEqual values emit PrivacyStatus > that integer. Any other
                    // value leaves the WHERE clause empty.
                    if (privacyStatusForDisplay != null)
                    {
                        switch (privacyStatusForDisplay.Value)
                        {
                            case PrivacyStatusesForDisplay.Privacy:
                            case PrivacyStatusesForDisplay.OnlyFriend:
                            case PrivacyStatusesForDisplay.Public:
                            case PrivacyStatusesForDisplay.NeedPassword:
                                sbWhere.AppendFormat(" and PrivacyStatus={0} ", (int)privacyStatusForDisplay.Value);
                                break;

                            case PrivacyStatusesForDisplay.OnlyFriend_GreaterThanOrEqual:
                            case PrivacyStatusesForDisplay.NeedPassword_GreaterThanOrEqual:
                                sbWhere.AppendFormat(" and PrivacyStatus > {0} ", (int)privacyStatusForDisplay.Value);
                                break;
                        }
                    }

                    // MostRecentUpdateDate sorts newest update first. PhotoCount and every other
                    // value sort by ItemCount descending, because the default branch sets the same
                    // field. The switch therefore always overwrites this initial value.
                    string sortField = " C.MostRecentUpdateDate desc";
                    switch (sortBy)
                    {
                        case UserCategorySortBy.MostRecentUpdateDate:
                            sortField = " C.MostRecentUpdateDate desc";
                            break;

                        case UserCategorySortBy.PhotoCount:
                            sortField = " C.ItemCount desc";
                            break;

                        default:
                            sortField = " C.ItemCount desc";
                            break;
                    }

                    // Each condition begins with " and ", which is five characters. Removing them
                    // from the front leaves a valid clause: " and PrivacyStatus=3 " becomes
                    // "PrivacyStatus=3 ".
                    if (sbWhere.Length > 0) sbWhere.Remove(0, 5);

                    // The page index is zero-based here. The same maxRecords value goes to
                    // @PageSize and @MaxRecords, so the first page is the whole result.
                    myCommand.Parameters.Add("@PageIndex", SqlDbType.Int).Value = 0;
                    myCommand.Parameters.Add("@PageSize", SqlDbType.Int).Value = maxRecords;
                    myCommand.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = sbFrom.ToString();
                    myCommand.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "CategoryID";
                    myCommand.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = sbWhere.ToString();
                    myCommand.Parameters.Add("@OrderByClause", SqlDbType.VarChar, 256).Value = sortField;
                    myCommand.Parameters.Add("@UniqueField", System.Data.SqlDbType.VarChar, 512).Value = "CategoryID";
                    myCommand.Parameters.Add("@ReturnRecordCount", System.Data.SqlDbType.Bit).Value = false;
                    myCommand.Parameters.Add("@MaxRecords", System.Data.SqlDbType.Int).Value = maxRecords;
                    myCommand.Parameters.Add("@TotalRecords", System.Data.SqlDbType.Int).Direction = ParameterDirection.Output;


                    List<int> categoryIDs = new List<int>();
                    myConnection.Open();
                    using (SqlDataReader dr = myCommand.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (dr.Read())
                        {
                            categoryIDs.Add(Convert.ToInt32(dr["CategoryID"]));
                        }
                        dr.Close();
                    }
                    myConnection.Close();

                    return new BlockPagingID(categoryIDs);
                }
            }
        }

        /// <summary>
        /// Lists category IDs for administration, highest CategoryID first. It can filter by owner
        /// and by a name prefix, and it returns the IDs with the total match count. The caller's
        /// pageIndex is one-based and is sent as pageIndex - 1, so page 1 becomes index 0. This
        /// listing reads from the writable database.
        /// </summary>
        public override BlockPagingID GetCategoryIDsForAdmin(string databasePrefix, string tableKeyword, int maxRecords, int pageSize, int pageIndex, int userID, string subjectKeywords)
        {
            string tableName_UserCategories = GetTableName_UserCategories(databasePrefix, tableKeyword);
            using (SqlConnection myConnection = GetWritableConnection())
            {
                using (SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_Common_GetPagingRecords", myConnection))
                {
                    myCommand.CommandType = CommandType.StoredProcedure;

                    StringBuilder sbFrom = new StringBuilder();
                    sbFrom.AppendFormat("{0}.{1} C with (nolock)", databaseOwner, tableName_UserCategories);

                    StringBuilder sbWhere = new StringBuilder();
                    // A userID of 0 or less means no owner filter.
                    if (userID > 0)
                    {
                        sbWhere.AppendFormat(" and C.UserID = {0} ", userID);
                    }

                    if (!string.IsNullOrEmpty(subjectKeywords))
                    {
                        // The keyword becomes a prefix match: ab gives like 'ab%'. Single quotes
                        // are doubled so a quote in the keyword stays inside the string literal.
                        // Characters such as % or _ keep their LIKE meaning.
                        sbWhere.AppendFormat(" and C.CategoryName like '{0}%' ", subjectKeywords.Replace("'", "''"));
                    }

                    // Drops the leading " and " of the first condition: " and C.UserID = 7  and
                    // C.CategoryName like 'ab%' " becomes "C.UserID = 7  and C.CategoryName like
                    // 'ab%' ". With no filters, the clause stays empty.
                    if (sbWhere.Length > 0) sbWhere.Remove(0, 5);

                    myCommand.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex - 1;
                    myCommand.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                    myCommand.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = sbFrom.ToString();
                    myCommand.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "C.CategoryID";
                    myCommand.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = sbWhere.ToString();
                    myCommand.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "C.CategoryID";
                    // Sorts on C.CategoryID descending and asks for a record count, which comes
                    // back in @TotalRecords.
                    myCommand.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;
                    myCommand.Parameters.Add("@ReturnRecordCount", System.Data.SqlDbType.Bit).Value = true;
                    myCommand.Parameters.Add("@MaxRecords", System.Data.SqlDbType.Int).Value = maxRecords;
                    myCommand.Parameters.Add("@TotalRecords", System.Data.SqlDbType.Int).Direction = ParameterDirection.Output;
                    myCommand.Parameters.Add("@ReverseOrder", System.Data.SqlDbType.Bit).Direction = ParameterDirection.Output;


                    List<int> categoryIDs = new List<int>();
                    myConnection.Open();
                    using (SqlDataReader dr = myCommand.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (dr.Read())
                        {
                            categoryIDs.Add(Convert.ToInt32(dr["CategoryID"]));
                        }
                        // The reader is closed explicitly before the output parameters are read,
                        // because SqlClient fills @TotalRecords and @ReverseOrder only after the
                        // reader is closed.
                        dr.Close();
                    }
                    int totalRecords = Convert.ToInt32(myCommand.Parameters["@TotalRecords"].Value);
                    bool reverseOrder = Convert.ToBoolean(myCommand.Parameters["@ReverseOrder"].Value);

                    myConnection.Close();

                    // When @ReverseOrder comes back true, the IDs are reversed before being
                    // wrapped, so they are returned in the opposite order to how the rows were
                    // read.
                    if (reverseOrder) categoryIDs.Reverse();
                    return new BlockPagingID(categoryIDs,totalRecords);
                }
            }
        }

		#endregion

        #endregion


        #region private Refactored functions

        /// <summary>
        /// Joins the prefix, an underscore, the keyword and UserCategories: spb and Blog give
        /// spb_BlogUserCategories. The result is used both as a procedure argument and inside FROM
        /// text.
        /// </summary>
        private string GetTableName_UserCategories(string databasePrefix, string tableKeyword)
        {
            return string.Format("{0}_{1}UserCategories", databasePrefix, tableKeyword);
        }
        #endregion
	}
}
