/*
 * SQL Server implementation of the site link provider, which creates, updates, deletes and reads
 * link categories and links through stored procedures named under the configured schema owner.
 * Every write goes through the writable connection string. The single-row reads choose a
 * connection from their readFromWriteDB flag, GetLinkIDs uses the read-only string and
 * GetLinkIDsForManage uses the writable one. The two link ID list methods share a generic paging
 * procedure and make one page large enough to hold every matching LinkID. Each method opens and
 * disposes its own connection, so no connection is held between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using SpaceBuilder.Utils;

namespace SpaceBuilder.Common
{
    public class SqlSiteLinkDataProvider : SiteLinkDataProvider
    {
        /// <summary>
        /// Schema prefix placed before every procedure name and table name, for example
        /// "dbo.spb_SiteLink_Get"; the constructor overwrites this default.
        /// </summary>
        private string databaseOwner = "dbo";
        private string writableConnectionString = null;
        private string readOnlyConnectionString = null;

		/// <summary>
		/// The connection strings are only stored here, and a malformed one is reported only when a
		/// method builds a connection from it.
		/// </summary>
		public SqlSiteLinkDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
		{
            this.databaseOwner = databaseOwner;

            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
        }

        /// <summary>
        /// The SqlConnection constructor parses the connection string, and a parse failure is
        /// rethrown as an SPBException of the data provider type without the original exception
        /// attached.
        /// </summary>
        private SqlConnection GetWritableConnection()
        {
            try
            {
                return new SqlConnection(writableConnectionString);
            }
            catch
            {
                throw new SPBException(ExceptionTypes.Instance().DataProvider(), "SQL Connection String is invalid.");
            }
        }

        /// <summary>
        /// Same as GetWritableConnection, but built from the read-only string.
        /// </summary>
        private SqlConnection GetReadOnlyConnection()
        {
            try
            {
                return new SqlConnection(readOnlyConnectionString);
            }
            catch
            {
                throw new SPBException(ExceptionTypes.Instance().DataProvider(), "SQL Connection String is invalid.");
            }
        }

        public override void CreateUpdateLinkCategory(LinkCategory category, DataProviderAction action)
        {
            using (SqlConnection cnn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_SiteLinkCategory_CreateUpdateDelete", cnn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)action;
                // On Create, @CategoryID is an output that the procedure fills with the new key.
                // Otherwise the category's existing ID selects the row.
                if (action == DataProviderAction.Create)
                    cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Direction = ParameterDirection.Output;
                else
                    cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = category.CategoryID;
                
                cmd.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 256).Value = category.CategoryName;
                cmd.Parameters.Add("@Description", SqlDbType.NVarChar, 1024).Value = category.Description;
                cmd.Parameters.Add("@DisplayOrder", SqlDbType.Int).Value = category.DisplayOrder;

                cnn.Open();
                cmd.ExecuteNonQuery();
                cnn.Close();

                //! 如果是创建则修改ID
                if (action == DataProviderAction.Create)
                {
                    // Runs after ExecuteNonQuery so the output value is available; if the
                    // procedure leaves it null, Value is DBNull and this cast throws.
                    category.CategoryID = (int)cmd.Parameters["@CategoryID"].Value;
                }
            }
        }

        public override void DeleteLinkCategory(int categoryID)
        {
            using (SqlConnection cnn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_SiteLinkCategory_CreateUpdateDelete", cnn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)DataProviderAction.Delete;
                cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryID;

                cnn.Open();
                cmd.ExecuteNonQuery();
                cnn.Close();
            }
        }

        /// <summary>
        /// Returns null when the procedure yields no row; passing readFromWriteDB as true reads
        /// from the writable database instead of the read-only one.
        /// </summary>
        public override LinkCategory GetLinkCategory(bool readFromWriteDB, int categoryID)
        {
            LinkCategory category = null;
            using (SqlConnection cnn = readFromWriteDB ? GetWritableConnection() : GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_SiteLinkCategory_Get", cnn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryID;

                cnn.Open();
                // CloseConnection makes closing the reader close the connection, so the later
                // cnn.Close() finds it already closed.
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    if (dr.Read())
                    {
                        category = LinkDataProvider.PopulateLinkCategoryFromIReader(dr, false);
                    }
                    dr.Close();
                }
                cnn.Close();
            }

            return category;
        }

        /// <summary>
        /// The procedure is called without parameters, and each returned CategoryID is added in the
        /// order the rows arrive; the list is empty when there are none.
        /// </summary>
        public override List<int> GetLinkCategoryIDs(bool readFromWriteDB, int? ownerID)
        {
            List<int> categoryIDs = new List<int>();

            using (SqlConnection cnn = readFromWriteDB ? GetWritableConnection() : GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_SiteLinkCategories_Get", cnn);
                cmd.CommandType = CommandType.StoredProcedure;

                cnn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        categoryIDs.Add(Convert.ToInt32(dr["CategoryID"]));
                    }
                    dr.Close();
                }
                cnn.Close();
            }

            return categoryIDs;
        }


        //! Link --------------------------------------------------------------------


        public override void CreateUpdateLink(Link link, DataProviderAction action)
        {
            using (SqlConnection cnn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_SiteLink_CreateUpdateDelete", cnn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)action;
                // On Create, @LinkID is an output that receives the new key. Otherwise the link's
                // current ID selects the row to update.
                if (action == DataProviderAction.Create)
                {
                    cmd.Parameters.Add("@LinkID", SqlDbType.Int).Direction = ParameterDirection.Output;
                }
                else
                {
                    cmd.Parameters.Add("@LinkID", SqlDbType.Int).Value = link.LinkID;
                }

                cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = link.CategoryID;
                cmd.Parameters.Add("@Title", SqlDbType.NVarChar, 256).Value = link.Title;
                cmd.Parameters.Add("@ImageUrl", SqlDbType.NVarChar, 256).Value = link.ImageUrl;
                cmd.Parameters.Add("@LinkTitle", SqlDbType.NVarChar, 256).Value = link.LinkTitle;
                cmd.Parameters.Add("@LinkHref", SqlDbType.NVarChar, 256).Value = link.LinkHref;
                cmd.Parameters.Add("@LinkType", SqlDbType.SmallInt).Value = link.LinkType;
                cmd.Parameters.Add("@IsEnabled", SqlDbType.Bit).Value = link.IsEnabled;
                cmd.Parameters.Add("@DisplayOrder", SqlDbType.Int).Value = link.DisplayOrder;
                // @DisplayOrder is sent in and read back, so the procedure can replace the order
                // it is given.
                cmd.Parameters["@DisplayOrder"].Direction = ParameterDirection.InputOutput;

                cnn.Open();
                cmd.ExecuteNonQuery();
                cnn.Close();

                //! 如果是创建则修改ID
                if (action == DataProviderAction.Create)
                {
                    link.LinkID = (int)cmd.Parameters["@LinkID"].Value;
                    link.DisplayOrder = (int)cmd.Parameters["@DisplayOrder"].Value;
                }

            }
        }

        public override void DeleteLink(int linkID)
        {
            using (SqlConnection cnn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_SiteLink_CreateUpdateDelete", cnn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)DataProviderAction.Delete;
                cmd.Parameters.Add("@LinkID", SqlDbType.Int).Value = linkID;
                cmd.Parameters.Add("@DisplayOrder", SqlDbType.Int);

                cnn.Open();
                cmd.ExecuteNonQuery();
                cnn.Close();
            }
        }

        /// <summary>
        /// Removes every link in one category through a dedicated procedure rather than one call
        /// per link.
        /// </summary>
        public override void DeleteLinksByCategoryID(int categoryID)
        {
            using (SqlConnection cnn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_SiteLinks_DeleteByCategoryID", cnn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryID;

                cnn.Open();
                cmd.ExecuteNonQuery();
                cnn.Close();
            }
        }

        /// <summary>
        /// Returns null when no row matches; readFromWriteDB chooses the writable database over the
        /// read-only one.
        /// </summary>
        public override Link GetLink(bool readFromWriteDB, int linkID)
        {
            Link link = null;
            using (SqlConnection cnn = readFromWriteDB ? GetWritableConnection() : GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_SiteLink_Get", cnn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@LinkID", SqlDbType.Int).Value = linkID;

                cnn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    if (dr.Read())
                    {
                        link = LinkDataProvider.PopulateLinkFromIReader(dr, false);
                    }
                    dr.Close();
                }
                cnn.Close();
            }

            return link;
        }

        /// <summary>
        /// 管理时获取全部Link ID List
        /// </summary>
        /// <param name="ownerID"></param>
        /// <returns></returns>
        public override List<int> GetLinkIDsForManage(int ownerID)
        {
            // Reads from the writable database and passes an empty WHERE clause, so every row of
            // spb_SiteLinks is returned, including disabled ones.
            using (SqlConnection cnn = GetWritableConnection())
            {
                using (SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_common_GetPagingRecordsWithNotIn", cnn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    //! 创建command
                    string fromClause = string.Format("{0}.spb_SiteLinks", databaseOwner);

                    StringBuilder sb = new StringBuilder("");

                    // Sorts by DisplayOrder ascending, then by LinkID descending for links with
                    // the same order.
                    string orderBy = "DisplayOrder,LinkID desc";
                    if (sb.Length > 0) sb.Remove(0, 5);

                    // Page index 0, with page size and maximum records both set to the largest SQL
                    // int, asks the paging procedure for every row in one page.
                    int sqlMaxInt = ValueHelper.GetSqlMaxInt();
                    cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = 0;
                    cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = sqlMaxInt;
                    cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromClause;
                    cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "LinkID";
                    cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = sb.ToString();
                    cmd.Parameters.Add("@OrderByClause", SqlDbType.VarChar, 256).Value = orderBy;
                    cmd.Parameters.Add("@UniqueField", SqlDbType.VarChar, 512).Value = "LinkID";
                    // No total count is requested, and the @TotalRecords output is never read.
                    cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = false;
                    cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = sqlMaxInt;
                    cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;

                    List<int> linkIDs = new List<int>();
                    cnn.Open();
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (dr.Read())
                        {
                            linkIDs.Add(Convert.ToInt32(dr["LinkID"]));
                        }
                        dr.Close();
                    }
                    cnn.Close();

                    return linkIDs;
                }
            }
        }

        /// <summary>
        /// Builds the WHERE clause as text, starting with enabled links only. An owner or category
        /// filter is added only when its value is above zero, so null, zero or negative means no
        /// filter. For example, ownerID 5 and categoryID 3 give " IsEnabled=1  and UserID=5 and
        /// CategoryID=3".
        /// </summary>
        public override List<int> GetLinkIDs(int? ownerID, int? categoryID, LinkTypes? linkType)
        {
            using (SqlConnection cnn = GetReadOnlyConnection())
            {
                using (SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_common_GetPagingRecordsWithNotIn", cnn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    //! 创建command
                    string fromClause = string.Format("{0}.spb_SiteLinks", databaseOwner);

                    StringBuilder sb = new StringBuilder();
                    sb.Append(" IsEnabled=1 ");
                    if (ownerID.HasValue && ownerID.Value > 0) sb.AppendFormat(" and UserID={0}", ownerID.Value);
                    if (categoryID.HasValue && categoryID.Value > 0) sb.AppendFormat(" and CategoryID={0}", categoryID.Value);
                    // The link type filter uses the enum's integer value and applies whenever
                    // linkType has a value, zero included.
                    if (linkType.HasValue) sb.AppendFormat(" and LinkType={0}", (int)linkType.Value);

                    string orderBy = "DisplayOrder,LinkID desc";

                    int sqlMaxInt = ValueHelper.GetSqlMaxInt();
                    cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = 0;
                    // Same single-page setup as GetLinkIDsForManage, so every matching LinkID is
                    // returned in DisplayOrder, then LinkID descending order.
                    cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = sqlMaxInt;
                    cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromClause;
                    cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "LinkID";
                    cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = sb.ToString();
                    cmd.Parameters.Add("@OrderByClause", SqlDbType.VarChar, 256).Value = orderBy;
                    cmd.Parameters.Add("@UniqueField", SqlDbType.VarChar, 512).Value = "LinkID";
                    cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = false;
                    cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = sqlMaxInt;
                    cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;

                    List<int> linkIDs = new List<int>();
                    cnn.Open();
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (dr.Read())
                        {
                            // LinkID is the only column requested through @SelectFields, so it is
                            // the only one read.
                            linkIDs.Add(Convert.ToInt32(dr["LinkID"]));
                        }
                        dr.Close();
                    }
                    cnn.Close();

                    return linkIDs;
                }
            }
        }

    }
}
