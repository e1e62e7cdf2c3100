/*
 * Implements UserLinkDataProvider for SQL Server through stored procedures, covering user link
 * categories and links. Each method builds its own connection from the writable or the read-only
 * connection string and runs one procedure whose name is prefixed with the configured database
 * owner. Rows are mapped through the base class's Populate helpers, or single ID columns are read.
 * Every write uses the writable connection. Create calls copy server-generated values back into
 * the object passed in. ID-list queries for links go through a shared paging procedure, asking for
 * a single page.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;

using SpaceBuilder.Common;
using SpaceBuilder.Utils;

namespace SpaceBuilder.Common
{
    public class SqlUserLinkDataProvider : UserLinkDataProvider
    {
        #region Init

        /// <summary>
        /// Schema prefix put before every stored procedure name; for example "dbo" gives
        /// "dbo.spb_UserLink_Get". The constructor overwrites this default.
        /// </summary>
        string databaseOwner = "dbo";
        string writableConnectionString = null;
        string readOnlyConnectionString = null;

        /// <summary>
        /// Only stores the three values. A fresh connection is built from these strings on each
        /// call, so no connection is held between calls.
        /// </summary>
        public SqlUserLinkDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
        {
            this.databaseOwner = databaseOwner;
            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
        }

        /// <summary>
        /// Builds, but does not open, a connection on the writable string. A string rejected by the
        /// SqlConnection constructor is rethrown as an SPBException of the data-provider type,
        /// while failures when the caller later opens the connection are not wrapped here.
        /// </summary>
        private SqlConnection GetWritableConnection()
        {
            try
            {
                return new SqlConnection(writableConnectionString);
            }
            catch
            {
                throw new SPBException(ExceptionTypes.Instance().DataProvider(),
                                       "SQL Connection String is invalid.");
            }
        }

        /// <summary>
        /// Same as GetWritableConnection but on the read-only string. Methods taking
        /// readFromWriteDB pick between the two on each call.
        /// </summary>
        private SqlConnection GetReadOnlyConnection()
        {
            try
            {
                return new SqlConnection(readOnlyConnectionString);
            }
            catch
            {
                throw new SPBException(ExceptionTypes.Instance().DataProvider(),
                                       "SQL Connection String is invalid.");
            }
        }

        #endregion

        #region Category

        public override void CreateUpdateLinkCategory(LinkCategory category, DataProviderAction action)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_UserLinkCategory_CreateUpdateDelete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)action;
                if (action == DataProviderAction.Create)
                    cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Direction = ParameterDirection.Output;
                else
                    cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = category.CategoryID;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = category.OwnerID;
                cmd.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 256).Value = category.CategoryName;
                cmd.Parameters.Add("@Description", SqlDbType.NVarChar, 1024).Value = category.Description;
                cmd.Parameters.Add("@DisplayOrder", SqlDbType.Int).Value = category.DisplayOrder;

                cn.Open();

                cmd.ExecuteNonQuery();

                cn.Close();

                // Output parameter values are only available once ExecuteNonQuery has returned, so
                // the ID copy must stay after the call.
                if (action == DataProviderAction.Create)
                    category.CategoryID = (int)cmd.Parameters["@categoryID"].Value;
            }
        }

        /// <summary>
        /// Reuses the create/update/delete procedure with the Delete action, sending only the
        /// category ID.
        /// </summary>
        public override void DeleteLinkCategory(int categoryID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_UserLinkCategory_CreateUpdateDelete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)DataProviderAction.Delete;
                cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryID;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        /// <summary>
        /// Returns null when the procedure yields no row. Only the first row is mapped, with
        /// hasOwnerID true so that the UserID column fills OwnerID.
        /// </summary>
        public override LinkCategory GetLinkCategory(bool readFromWriteDB, int categoryID)
        {
            LinkCategory category = null;

            using (SqlConnection cn = readFromWriteDB ? GetWritableConnection() : GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_UserLinkCategory_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryID;

                cn.Open();
                // CommandBehavior.CloseConnection closes cn when the reader closes, and the outer
                // using disposes cn in any case.
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    if (dr.Read())
                    {
                        category = PopulateLinkCategoryFromIReader(dr, true);
                    }
                    dr.Close();
                }
                cn.Close();
            }
            return category;
        }

        /// <summary>
        /// Collects each CategoryID row in the order the procedure returns them. The list is empty
        /// when there are none.
        /// </summary>
        public override List<int> GetLinkCategoryIDs(bool readFromWriteDB, int? ownerID)
        {
            List<int> categoryIDList = new List<int>();

            using (SqlConnection cn = readFromWriteDB ? GetWritableConnection() : GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_UserLinkCategories_GetByUserID", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                // A null ownerID is sent as 0.
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = ownerID.HasValue ? ownerID.Value : 0;

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        categoryIDList.Add(Convert.ToInt32(dr["CategoryID"]));
                    }
                    dr.Close();
                }
                cn.Close();
            }
            return categoryIDList;
        }

        #endregion

        #region Link

        public override void CreateUpdateLink(Link link, DataProviderAction action)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_UserLink_CreateUpdateDelete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)action;
                if (action == DataProviderAction.Create)
                    cmd.Parameters.Add("@LinkID", SqlDbType.Int).Direction = ParameterDirection.Output;
                else
                    cmd.Parameters.Add("@LinkID", SqlDbType.Int).Value = link.LinkID;
                cmd.Parameters.Add("@DisplayOrder", SqlDbType.Int).Value = link.DisplayOrder;
                cmd.Parameters["@DisplayOrder"].Direction = ParameterDirection.InputOutput;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = link.OwnerID;
                cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = link.CategoryID;
                cmd.Parameters.Add("@Title", SqlDbType.NVarChar, 256).Value = link.Title;
                cmd.Parameters.Add("@ImageUrl", SqlDbType.NVarChar, 256).Value = link.ImageUrl;
                cmd.Parameters.Add("@LinkTitle", SqlDbType.NVarChar, 256).Value = link.LinkTitle;
                cmd.Parameters.Add("@LinkHref", SqlDbType.NVarChar, 256).Value = link.LinkHref;
                cmd.Parameters.Add("@LinkType", SqlDbType.SmallInt).Value = link.LinkType;
                cmd.Parameters.Add("@IsEnabled", SqlDbType.Bit).Value = link.IsEnabled;

                cn.Open();

                cmd.ExecuteNonQuery();

                cn.Close();

                // Output values are read only after ExecuteNonQuery has finished, which is why
                // this block comes after the call.
                if (action == DataProviderAction.Create)
                {
                    link.LinkID = (int)cmd.Parameters["@linkID"].Value;
                    link.DisplayOrder = (int)cmd.Parameters["@DisplayOrder"].Value;
                }
            }
        }

        /// <summary>
        /// Runs the same procedure as CreateUpdateLink with the Delete action and the link ID.
        /// </summary>
        public override void DeleteLink(int linkID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_UserLink_CreateUpdateDelete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)DataProviderAction.Delete;
                cmd.Parameters.Add("@LinkID", SqlDbType.Int).Value = linkID;
                cmd.Parameters.Add("@DisplayOrder", SqlDbType.Int);

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        /// <summary>
        /// Runs the by-category delete procedure for categoryID on the writable database.
        /// </summary>
        public override void DeleteLinksByCategoryID(int categoryID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_UserLinks_DeleteByCategoryID", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryID;
                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        /// <summary>
        /// Returns null when no row matches. The row must include CategoryName and UserID, since
        /// the link mapper reads both with hasOwnerID true.
        /// </summary>
        public override Link GetLink(bool readFromWriteDB, int linkID)
        {
            Link link = null;

            using (SqlConnection cn = readFromWriteDB ? GetWritableConnection() : GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_UserLink_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@LinkID", SqlDbType.Int).Value = linkID;

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    if (dr.Read())
                    {
                        link = PopulateLinkFromIReader(dr, true);
                    }
                    dr.Close();
                }
                cn.Close();
            }
            return link;
        }

        /// <summary>
        /// Lists one owner's link IDs through the generic paging procedure, reading from the
        /// writable database rather than the read-only one. Rows are sorted by DisplayOrder, then
        /// by LinkID descending.
        /// </summary>
        public override List<int> GetLinkIDsForManage(int ownerID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                using (SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_common_GetPagingRecordsWithNotIn", cn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    string fromClause = string.Format("{0}.spb_UserLinks", databaseOwner);
                    // ownerID is written into the where clause text; for example, 42 gives
                    // "UserID=42".
                    string whereClause = "UserID=" + ownerID;
                    string orderByClause = "DisplayOrder,LinkID desc";

                    if (whereClause.Length > 0) whereClause.Remove(0, 5);
                    // Page 0 is requested, with the page size and the record limit both taken from
                    // ValueHelper.GetSqlMaxInt(), so the IDs come back as one page.
                    int sqlMaxInt = ValueHelper.GetSqlMaxInt();

                    cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = 0;
                    cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = sqlMaxInt;
                    cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromClause;
                    cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "LinkID";
                    cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = whereClause;
                    cmd.Parameters.Add("@OrderByClause", SqlDbType.VarChar, 256).Value = orderByClause;
                    cmd.Parameters.Add("@UniqueField", SqlDbType.VarChar, 512).Value = "LinkID";
                    // No record count is requested. @TotalRecords is declared as output, but its
                    // value is not read.
                    cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = false;
                    cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = sqlMaxInt;
                    cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;


                    List<int> linkIDList = new List<int>();

                    cn.Open();
                    // The reader closes the connection. The list is returned from inside the using
                    // blocks, which still dispose the command and the connection.
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (dr.Read())
                        {
                            linkIDList.Add(Convert.ToInt32(dr["LinkID"]));
                        }
                        dr.Close();
                    }
                    return linkIDList;
                }
            }
        }

        /// <summary>
        /// Builds a where clause from the filters that are set, reading from the read-only
        /// database. ownerID and categoryID filter only when above zero; linkType filters whenever
        /// it has a value. With no filter set, the where clause is empty.
        /// </summary>
        public override List<int> GetLinkIDs(int? ownerID, int? categoryID, LinkTypes? linkType)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                using (SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_common_GetPagingRecordsWithNotIn", cn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    string fromClause = string.Format("{0}.spb_UserLinks", databaseOwner);
                    StringBuilder sbWhereClause = new StringBuilder();
                    if (ownerID.HasValue && ownerID.Value > 0) sbWhereClause.AppendFormat(" and UserID={0}", ownerID.Value);
                    if (categoryID.HasValue && categoryID.Value > 0) sbWhereClause.AppendFormat(" and CategoryID={0}", categoryID.Value);
                    if (linkType.HasValue) sbWhereClause.AppendFormat(" and LinkType={0}", (int)linkType.Value);
                    string orderByClause = "DisplayOrder,LinkID desc";

                    // Each filter starts with " and " (5 characters), so removing the first five
                    // drops the leading one. For example, ownerID 3 with a link type of value 2
                    // builds " and UserID=3 and LinkType=2", which is sent as "UserID=3 and
                    // LinkType=2".
                    if (sbWhereClause.Length > 0) sbWhereClause.Remove(0, 5);
                    int sqlMaxInt = ValueHelper.GetSqlMaxInt();

                    // As in GetLinkIDsForManage, a single page 0 is requested with the helper's
                    // value as both page size and record limit, and sorting is by DisplayOrder,
                    // then LinkID descending.
                    cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = 0;
                    cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = sqlMaxInt;
                    cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromClause;
                    cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "LinkID";
                    cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = sbWhereClause.ToString();
                    cmd.Parameters.Add("@OrderByClause", SqlDbType.VarChar, 256).Value = orderByClause;
                    cmd.Parameters.Add("@UniqueField", SqlDbType.VarChar, 512).Value = "LinkID";
                    cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = false;
                    cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = sqlMaxInt;
                    cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;


                    List<int> linkIDList = new List<int>();

                    cn.Open();
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (dr.Read())
                        {
                            linkIDList.Add(Convert.ToInt32(dr["LinkID"]));
                        }
                        dr.Close();
                    }
                    return linkIDList;
                }
            }
        }
        #endregion

    }
}
