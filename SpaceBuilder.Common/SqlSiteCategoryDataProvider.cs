/*
 * Implements the site category provider against SQL Server through stored procedures, each
 * prefixed with the configured database owner. Every write goes through the writable connection
 * string. Reads use the read-only one unless the caller asks for the writable database. Each
 * method opens its own connection, builds a stored-procedure command, executes it and maps any
 * rows with the base class helpers. Creating, updating and deleting a category share one
 * procedure, chosen by the @Action value.
 */
namespace SpaceBuilder.Common
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Collections.Generic;
    using SpaceBuilder.Common;
    using SpaceBuilder.Utils;

	public class SqlSiteCategoryDataProvider : SiteCategoryDataProvider
	{
        /// <summary>
        /// Schema name prepended to every procedure name: dbo gives dbo.spb_SiteCategories_Get. The
        /// constructor replaces this default with its argument.
        /// </summary>
        private string databaseOwner = "dbo";
        private string writableConnectionString = null;
        private string readOnlyConnectionString = null;
		public SqlSiteCategoryDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
		{
            this.databaseOwner = databaseOwner;
            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
		}
        
        #region private Refactored Sql functions

		/// <summary>
		/// Only the SqlConnection constructor is guarded, so a malformed connection string becomes
		/// an SPBException of the DataProvider type. Errors raised later by Open are not wrapped.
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
		/// Same as GetWritableConnection, but uses the read-only connection string.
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

        #region SiteCategory
       
        public override SiteCategory CreateUpdate(SiteCategory siteCategory, DataProviderAction action)
        {
            using (SqlConnection myConnection = GetWritableConnection())
            {
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_SiteCategory_CreateUpdateDelete", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;

                myCommand.Parameters.Add("@Action", SqlDbType.Int).Value = (int)action;

                if (action == DataProviderAction.Create)
                {
                    myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Direction = ParameterDirection.Output;
                    myCommand.Parameters.Add("@ParentID", SqlDbType.Int).Value = siteCategory.ParentID;
                }
                else if (action== DataProviderAction.Update)
                {
                    myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = siteCategory.CategoryID;
                    myCommand.Parameters.Add("@ItemCount", System.Data.SqlDbType.Int).Value = siteCategory.ItemCount;
                }

                myCommand.Parameters.Add("@ApplicationID", SqlDbType.Int).Value = siteCategory.ApplicationID;
                myCommand.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 128).Value = siteCategory.CategoryName;
                myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 512).Value = siteCategory.Description;
                myCommand.Parameters.Add("@DisplayOrder", SqlDbType.Int).Value = siteCategory.DisplayOrder;

                // Extended properties travel as two NText strings built by SerializerData: one
                // holds the keys, the other the values.
                SerializerData sd = siteCategory.GetSerializerData();
                myCommand.Parameters.Add("@PropertyNames", SqlDbType.NText).Value = sd.Keys;
                myCommand.Parameters.Add("@PropertyValues", SqlDbType.NText).Value = sd.Values;
 
                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myCommand.Dispose();
                myConnection.Close();

                if (action == DataProviderAction.Create)
                {
                    // After execution, the output parameter holds the ID the procedure assigned to
                    // the new row.
                    siteCategory.CategoryID = Convert.ToInt32(myCommand.Parameters["@CategoryID"].Value);
                }

                return siteCategory;
            }
        }

        public override void Delete(int categoryID, List<int> allChildCategoryIDs)
        {
            using (SqlConnection myConnection = GetWritableConnection())
            {
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_SiteCategory_CreateUpdateDelete", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;

                myCommand.Parameters.Add("@Action", SqlDbType.Int).Value = (int)DataProviderAction.Delete;
                myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryID;

                myConnection.Open();
                myCommand.ExecuteNonQuery();

                foreach (int childCategoryID in allChildCategoryIDs)
                {
                    myCommand.Parameters["@CategoryID"].Value = childCategoryID;
                    myCommand.ExecuteNonQuery();
                }

                myCommand.Dispose();
                myConnection.Close();
             }
         }

        /// <summary>
        /// Passes both IDs to spb_SiteCategory_Merge; what happens to the rows is decided inside
        /// the procedure.
        /// </summary>
        public override void Merge(int fromCategoryID, int toCategoryID)
        {
            using (SqlConnection myConnection = GetWritableConnection())
            {
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_SiteCategory_Merge", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;

                myCommand.Parameters.Add("@fromCategoryID", SqlDbType.Int).Value = fromCategoryID;
                myCommand.Parameters.Add("@toCategoryID", SqlDbType.Int).Value = toCategoryID;

                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();
            }
        }
        /// <summary>
        /// Same shape as Merge, but calls spb_SiteCategory_Move.
        /// </summary>
        public override void Move(int fromCategoryID, int toCategoryID)
        {
            using (SqlConnection myConnection = GetWritableConnection())
            {
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_SiteCategory_Move", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;

                myCommand.Parameters.Add("@fromCategoryID", SqlDbType.Int).Value = fromCategoryID;
                myCommand.Parameters.Add("@toCategoryID", SqlDbType.Int).Value = toCategoryID;

                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();
            }
        }

        /// <summary>
        /// Stores the given Depth for one category through spb_SiteCategory_UpdateDepth.
        /// </summary>
        public override void UpdateSiteCategoryDepth(int CategoryID,int Depth)
        {
            using (SqlConnection myConnection = GetWritableConnection())
            {
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_SiteCategory_UpdateDepth", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;

                myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                myCommand.Parameters.Add("@Depth", System.Data.SqlDbType.Int).Value = Depth;

                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();
            }
        }

 
        /// <summary>
        /// Loads the categories for applicationID in the order the procedure returns them. When
        /// readFromWriteDB is true, the writable database serves the read instead of the read-only
        /// one. CommandBehavior.CloseConnection closes the connection when the reader closes, so
        /// the later Close call has nothing left to do.
        /// </summary>
        public override List<SiteCategory> GetSiteCategories(bool readFromWriteDB, int applicationID, out int maxDepth)
        {
            using (SqlConnection myConnection = (readFromWriteDB)?GetWritableConnection():GetReadOnlyConnection())
            {
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_SiteCategories_Get", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@MaxDepth",SqlDbType.Int).Direction=ParameterDirection.Output;
                myCommand.Parameters.Add("@ApplicationID", System.Data.SqlDbType.Int).Value = applicationID;

                List<SiteCategory> result = new List<SiteCategory>();
                myConnection.Open();
                using (SqlDataReader dr = myCommand.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        result.Add(PopulateSiteCategoryFromIDataReader(dr));
                    }
                    // The reader must be closed before @MaxDepth is read, because SqlClient fills
                    // output parameters only after the reader is closed.
                    dr.Close();
                }
                myConnection.Close();

                // A NULL @MaxDepth yields 0 instead of reaching Convert.ToInt32, which would throw
                // on DBNull.
                maxDepth = 0;
                if (myCommand.Parameters["@MaxDepth"].Value != DBNull.Value)
                {
                    maxDepth = Convert.ToInt32(myCommand.Parameters["@MaxDepth"].Value);                    
                }
                return result;
            }
        }

        public override List<T> GetSiteCategories<T>(bool readFromWriteDB, int applicationID, out int maxDepth)
        {
            using (SqlConnection myConnection = (readFromWriteDB) ? GetWritableConnection() : GetReadOnlyConnection())
            {
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_SiteCategories_Get", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@MaxDepth", SqlDbType.Int).Direction = ParameterDirection.Output;
                myCommand.Parameters.Add("@ApplicationID", System.Data.SqlDbType.Int).Value = applicationID;

                List<T> result = new List<T>();
                myConnection.Open();
                using (SqlDataReader dr = myCommand.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        result.Add(PopulateSiteCategoryFromIDataReader<T>(dr));
                    }
                    dr.Close();
                }
                myConnection.Close();

                if (myCommand.Parameters["@MaxDepth"].Value == DBNull.Value)
                {
                    maxDepth = 0;
                }
                else
                {
                    maxDepth = Convert.ToInt32(myCommand.Parameters["@MaxDepth"].Value);
                }

                return result;
            }
        }


        /// <summary>
        /// Returns the per-language names of one category, keyed by LanguageCode, always read from
        /// the read-only database. If two rows share a language code, the later row wins, because
        /// the indexer overwrites where Add would throw. No rows give an empty dictionary.
        /// </summary>
        public override Dictionary<string, string> GetSiteCategorieNameRes(int categoryID)
        {
            using (SqlConnection myConnection = GetReadOnlyConnection())
            {
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_SiteCategorieNameRes_Get", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryID;

                myConnection.Open();
                Dictionary<string, string> siteCategorieNameRes = new Dictionary<string, string>();
                using (SqlDataReader dr = myCommand.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        siteCategorieNameRes[Convert.ToString(dr["LanguageCode"])] = Convert.ToString(dr["Name"]);
                    }
                }
                myCommand.Clone();
                myConnection.Close();
                return siteCategorieNameRes;
            }
        }


        /// <summary>
        /// Runs spb_SiteCategorieNameRes_Update once per dictionary entry on a single open
        /// connection, reusing the same parameters. An empty dictionary opens and closes the
        /// connection without making any call. Whether a name is inserted or replaced is decided by
        /// the procedure.
        /// </summary>
        public override void UpdateSiteCategorieNameRes(int categoryID, Dictionary<string, string> siteCategorieNameRes)
        {
            using (SqlConnection myConnection = GetWritableConnection())
            {
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_SiteCategorieNameRes_Update", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryID;
                // The language and name parameters are declared without values here and filled for
                // each entry inside the loop.
                myCommand.Parameters.Add("@LanguageCode", SqlDbType.VarChar, 20);
                myCommand.Parameters.Add("@Name", SqlDbType.NVarChar, 128);

                myConnection.Open();
                foreach (KeyValuePair<string, string> item in siteCategorieNameRes)
                {
                    myCommand.Parameters["@CategoryID"].Value = categoryID;
                    myCommand.Parameters["@LanguageCode"].Value = item.Key;
                    myCommand.Parameters["@Name"].Value = item.Value;
                    myCommand.ExecuteNonQuery();
                }
                myConnection.Close();
            }
        }

		#endregion

		#endregion

    }
}
