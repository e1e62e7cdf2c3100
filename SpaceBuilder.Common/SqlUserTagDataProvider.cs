/*
 * Stores and reads user tags, their links to items, and site-wide tag summaries in SQL Server
 * through stored procedures. Each item type has its own set of three tables. Their names are built
 * from a database prefix and a table key by the GetTableName helpers and passed to the procedures
 * as parameters. Writes use the writable connection string and reads the read-only one, and each
 * method opens a fresh connection, runs its commands and closes it. The two site-tag listings go
 * through a generic paging procedure, with WHERE and ORDER BY text assembled here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// 用户标签的SQL Server数据提供者
    /// </summary>
    public sealed class SqlUserTagDataProvider : UserTagDataProvider
    {
        /// <summary>
        /// Schema name prefixed to each procedure name and to the paging FROM clause, e.g.
        /// dbo.spb_UserTags_GetByUserID.
        /// </summary>
        private string databaseOwner = "dbo";
        private string writableConnectionString = null;
        private string readOnlyConnectionString = null;

        /// <summary>
        /// Values are stored as given. A malformed connection string only surfaces when a
        /// connection is first built.
        /// </summary>
        public SqlUserTagDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
        {
            this.databaseOwner = databaseOwner;
            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
        }

        #region Connection

        /// <summary>
        /// The SqlConnection constructor rejects a malformed connection string, and the catch turns
        /// any such failure into an SPBException of the data-provider type. The connection is
        /// returned unopened, so callers open it themselves.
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
        /// Same as GetWritableConnection but over the read-only string, which every query method
        /// here uses.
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

        #endregion

        #region UserTag

        public override bool CreateUserTag(string databasePrefix, string userTagItemTableKey, UserTag userTag)
        {
            string userTagsTableName = GetTableName_UserTags(databasePrefix, userTagItemTableKey);
            string siteTagsTableName = GetTableName_SiteTags(databasePrefix, userTagItemTableKey);
            string itemsInUserTagsTableName = GetTableName_ItemsInUserTags(databasePrefix, userTagItemTableKey);
            int result = 0;
            using (SqlConnection connection = GetWritableConnection())
            {
                SqlCommand command = new SqlCommand(databaseOwner + ".spb_UserTag_CreateUpdateDelete", connection);
                command.CommandType = CommandType.StoredProcedure;
                // Stamps the caller's UserTag object with the current local time. The value is not
                // among the parameters sent, so it only changes the in-memory object.
                userTag.DateCreated = DateTime.Now;
                command.Parameters.Add("@UserTagsTableName", SqlDbType.NVarChar, 64).Value = userTagsTableName;
                command.Parameters.Add("@SiteTagsTableName", SqlDbType.NVarChar, 64).Value = siteTagsTableName;
                command.Parameters.Add("@InUserTagsTableName", SqlDbType.NVarChar, 64).Value = itemsInUserTagsTableName;
                // The shared procedure serves both create and delete. @Action picks the branch,
                // and the three table names say which item type's tables it works on.
                command.Parameters.Add("@Action", SqlDbType.Int).Value = (int)DataProviderAction.Create;
                command.Parameters.Add("@UserID", SqlDbType.Int).Value = userTag.UserID;
                command.Parameters.Add("@TagName", SqlDbType.NVarChar, 64).Value = userTag.TagName;
                connection.Open();
                // A null scalar (no rows) converts to 0, so the method returns true only when the
                // procedure's first value is positive.
                result = Convert.ToInt32(command.ExecuteScalar());
                command.Dispose();
                connection.Close();
            }
            return result > 0;
        }

        public override void DeleteUserTag(string databasePrefix, string userTagItemTableKey, string tagName)
        {
            string userTagsTableName = GetTableName_UserTags(databasePrefix, userTagItemTableKey);
            string siteTagsTableName = GetTableName_SiteTags(databasePrefix, userTagItemTableKey);
            string itemsInUserTagsTableName = GetTableName_ItemsInUserTags(databasePrefix, userTagItemTableKey);
            using (SqlConnection connection = GetWritableConnection())
            {
                SqlCommand command = new SqlCommand(databaseOwner + ".spb_UserTag_CreateUpdateDelete", connection);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("@UserTagsTableName", SqlDbType.NVarChar, 64).Value = userTagsTableName;
                command.Parameters.Add("@SiteTagsTableName", SqlDbType.NVarChar, 64).Value = siteTagsTableName;
                command.Parameters.Add("@InUserTagsTableName", SqlDbType.NVarChar, 64).Value = itemsInUserTagsTableName;
                // Same procedure as CreateUserTag, run with the delete action and the tag name as
                // the target.
                command.Parameters.Add("@Action", SqlDbType.Int).Value = DataProviderAction.Delete;
                command.Parameters.Add("@TagName", SqlDbType.NVarChar, 64).Value = tagName;
                connection.Open();
                command.ExecuteNonQuery();
                command.Dispose();
                connection.Close();
            }
        }

        public override Dictionary<string, UserTag> GetUserTags(string databasePrefix, string userTagItemTableKey, int userID)
        {
            string userTagsTableName = GetTableName_UserTags(databasePrefix, userTagItemTableKey);
            string siteTagsTableName = GetTableName_SiteTags(databasePrefix, userTagItemTableKey);
            using (SqlConnection connection = GetReadOnlyConnection())
            {
                SqlCommand command = new SqlCommand(databaseOwner + ".spb_UserTags_GetByUserID", connection);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("@UserTagsTableName", SqlDbType.NVarChar, 64).Value = userTagsTableName;
                command.Parameters.Add("@SiteTagsTableName", SqlDbType.NVarChar, 64).Value = siteTagsTableName;
                command.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;
                connection.Open();
                Dictionary<string, UserTag> userTags = new Dictionary<string, UserTag>();
                // CloseConnection makes closing the reader close the connection too. The later
                // Close call on the already closed connection has no effect.
                using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (reader.Read())
                    {
                        UserTag userTag = UserTagDataProvider.PopulateUserTagFromIDataReader(reader, false);
                        // Keys are lowercased tag names, so two rows differing only in case
                        // collapse into one entry and the later row wins. Callers need to
                        // lowercase a name before looking it up.
                        userTags[userTag.TagName.ToLower()] = userTag;
                    }
                    reader.Close();
                }
                command.Dispose();
                connection.Close();
                return userTags;
            }
        }

        #endregion

        #region ItemsInUserTag

        public override List<string> GetUserTagsOfItem(string databasePrefix, string userTagItemTableKey, int itemID)
        {
            string itemsInUserTagsTableName = GetTableName_ItemsInUserTags(databasePrefix, userTagItemTableKey);
            using (SqlConnection connection = GetReadOnlyConnection())
            {
                SqlCommand command = new SqlCommand(databaseOwner + ".spb_UserTags_GetByItemID", connection);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("@InUserTagsTableName", SqlDbType.NVarChar, 64).Value = itemsInUserTagsTableName;
                command.Parameters.Add("@ItemID", SqlDbType.Int).Value = itemID;
                connection.Open();
                List<string> tagNames = new List<string>();
                using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (reader.Read())
                    {
                        // Convert.ToString turns a DBNull column into an empty string rather than
                        // throwing. Names keep the order the procedure returns, and no rows gives
                        // an empty list.
                        tagNames.Add(Convert.ToString(reader["TagName"]));
                    }
                    reader.Close();
                }
                command.Dispose();
                connection.Close();
                return tagNames;
            }
        }

        public override void UpdateUserTagsOfItem(string databasePrefix, string userTagItemTableKey, int itemID, List<string> tagNames)
        {
            string userTagsTableName = GetTableName_UserTags(databasePrefix, userTagItemTableKey);
            string siteTagsTableName = GetTableName_SiteTags(databasePrefix, userTagItemTableKey);
            string itemsInUserTagsTableName = GetTableName_ItemsInUserTags(databasePrefix, userTagItemTableKey);
            using (SqlConnection connection = GetWritableConnection())
            {
                // Replacing an item's tags is delete-then-insert. This call drops every existing
                // link for the item, and each name in tagNames is then written with its own call.
                SqlCommand command = new SqlCommand(databaseOwner + ".spb_ItemsInUserTag_Delete", connection);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("@UserTagsTableName", SqlDbType.NVarChar, 64).Value = userTagsTableName;
                command.Parameters.Add("@SiteTagsTableName", SqlDbType.NVarChar, 64).Value = siteTagsTableName;
                command.Parameters.Add("@InUserTagsTableName", SqlDbType.NVarChar, 64).Value = itemsInUserTagsTableName;
                command.Parameters.Add("@ItemID", SqlDbType.Int).Value = itemID;
                connection.Open();
                command.ExecuteNonQuery();

                //逐个写入标签
                command.CommandText = databaseOwner + ".spb_ItemsInUserTag_Update";
                // The same command object is reused. The procedure name changes but the table-name
                // and @ItemID parameters stay, and only @TagName is added and reset for each tag.
                command.Parameters.Add("@TagName", SqlDbType.NVarChar, 64);
                // No transaction wraps these calls, so a failure partway leaves the item with only
                // the tags written before it. An empty list leaves the item with no tags. A null
                // list throws after the deletion has already run.
                foreach (string tagName in tagNames)
                {
                    command.Parameters["@TagName"].Value = tagName;
                    command.ExecuteNonQuery();
                }
                connection.Close();
            }
        }

        public override void DeleteInUserTagsOfItem(string databasePrefix, string userTagItemTableKey, int itemID)
        {
            string userTagsTableName = GetTableName_UserTags(databasePrefix, userTagItemTableKey);
            string siteTagsTableName = GetTableName_SiteTags(databasePrefix, userTagItemTableKey);
            string itemsInUserTagsTableName = GetTableName_ItemsInUserTags(databasePrefix, userTagItemTableKey);
            using (SqlConnection connection = GetWritableConnection())
            {
                // Runs only the removal step of UpdateUserTagsOfItem, leaving the item with no tag
                // links.
                SqlCommand command = new SqlCommand(databaseOwner + ".spb_ItemsInUserTag_Delete", connection);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("@UserTagsTableName", SqlDbType.NVarChar, 64).Value = userTagsTableName;
                command.Parameters.Add("@SiteTagsTableName", SqlDbType.NVarChar, 64).Value = siteTagsTableName;
                command.Parameters.Add("@InUserTagsTableName", SqlDbType.NVarChar, 64).Value = itemsInUserTagsTableName;
                command.Parameters.Add("@ItemID", SqlDbType.Int).Value = itemID;
                connection.Open();
                command.ExecuteNonQuery();
                connection.Close();
            }
        }

        #endregion

        #region SiteTag

        public override void DeleteSiteTag(string databasePrefix, string userTagItemTableKey, string siteTagName)
        {
            string userTagsTableName = GetTableName_UserTags(databasePrefix, userTagItemTableKey);
            string siteTagsTableName = GetTableName_SiteTags(databasePrefix, userTagItemTableKey);
            string itemsInUserTagsTableName = GetTableName_ItemsInUserTags(databasePrefix, userTagItemTableKey);
            using (SqlConnection connection = GetWritableConnection())
            {
                // Removes one site-level tag by name. As in the other write calls, all three table
                // names are passed.
                SqlCommand command = new SqlCommand(databaseOwner + ".spb_SiteTag_Delete", connection);
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.Add("@UserTagsTableName", SqlDbType.NVarChar, 64).Value = userTagsTableName;
                command.Parameters.Add("@SiteTagsTableName", SqlDbType.NVarChar, 64).Value = siteTagsTableName;
                command.Parameters.Add("@InUserTagsTableName", SqlDbType.NVarChar, 64).Value = itemsInUserTagsTableName;
                command.Parameters.Add("@TagName", SqlDbType.NVarChar, 64).Value = siteTagName;
                connection.Open();
                command.ExecuteNonQuery();
                connection.Close();
            }
        }

        public override BlockPagingData<SiteTag> GetSiteTagsForAdmin(string databasePrefix, string userTagItemTableKey, string tagNameFilter, SiteTagsSortBy sortBy, int maxRecords, int pageSize, int pageIndex)
        {
            string siteTagsTableName = GetTableName_SiteTags(databasePrefix, userTagItemTableKey);
            using (SqlConnection connection = GetReadOnlyConnection())
            {
                using (SqlCommand command = new SqlCommand(databaseOwner + ".spb_common_GetPagingRecordsWithNotIn", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // The table is qualified with the schema owner, e.g. dbo.spb_BlogSiteTags.
                    string fromClause = string.Format("{0}.{1}", databaseOwner, siteTagsTableName);
                    StringBuilder whereClause = new StringBuilder();
                    if (!string.IsNullOrEmpty(tagNameFilter))
                        whereClause.AppendFormat("TagName like N'%{0}%' ", EscapeSqlStringValue(tagNameFilter));

                    string orderByClause = GetOrderByClause(sortBy);

                    // Callers pass a 1-based page number and the procedure takes a 0-based one, so
                    // page 3 is sent as 2.
                    command.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex - 1;
                    command.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                    command.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromClause;
                    command.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "*";
                    command.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = whereClause.ToString();
                    command.Parameters.Add("@OrderByClause", SqlDbType.VarChar, 256).Value = orderByClause;
                    command.Parameters.Add("@UniqueField", SqlDbType.VarChar, 512).Value = "TagName";
                    // True asks the procedure to fill the @TotalRecords output parameter declared
                    // below.
                    command.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                    command.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                    command.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;

                    List<SiteTag> siteTags = new List<SiteTag>();
                    connection.Open();
                    using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (reader.Read())
                        {
                            siteTags.Add(UserTagDataProvider.PopulateSiteTagFromIDataReader(reader));
                        }
                        reader.Close();
                    }
                    // Output parameters are only populated once the reader is closed, which is why
                    // the total is read after the reader's using block.
                    int totalRecords = Convert.ToInt32(command.Parameters["@TotalRecords"].Value);
                    connection.Close();
                    return new BlockPagingData<SiteTag>(siteTags, totalRecords);
                }
            }
        }

        public override List<SiteTag> GetSiteTagsSortBy(string databasePrefix, string userTagItemTableKey, int maxRecords, SiteTagsSortBy sortBy, string tagNameFilter)
        {
            string siteTagsTableName = GetTableName_SiteTags(databasePrefix, userTagItemTableKey);
            using (SqlConnection connection = GetReadOnlyConnection())
            {
                using (SqlCommand command = new SqlCommand(databaseOwner + ".spb_common_GetPagingRecordsWithNotIn", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    string fromClause = string.Format("{0}.{1}", databaseOwner, siteTagsTableName);
                    StringBuilder whereClause = new StringBuilder();
                    if (!string.IsNullOrEmpty(tagNameFilter))
                        whereClause.AppendFormat("TagName like N'{0}%' ", EscapeSqlStringValue(tagNameFilter));

                    string orderByClause = GetOrderByClause(sortBy);

                    // A single page of size maxRecords starting at index 0 returns at most
                    // maxRecords rows. For example, maxRecords 20 gives the first 20 rows in the
                    // chosen order.
                    command.Parameters.Add("@PageIndex", SqlDbType.Int).Value = 0;
                    command.Parameters.Add("@PageSize", SqlDbType.Int).Value = maxRecords;
                    command.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromClause;
                    command.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "*";
                    command.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = whereClause.ToString();
                    command.Parameters.Add("@OrderByClause", SqlDbType.VarChar, 256).Value = orderByClause;
                    command.Parameters.Add("@UniqueField", SqlDbType.VarChar, 512).Value = "TagName";
                    // No total is requested here, and @TotalRecords is never read afterwards.
                    command.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = false;
                    command.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                    command.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;

                    List<SiteTag> siteTags = new List<SiteTag>();
                    connection.Open();
                    using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (reader.Read())
                        {
                            siteTags.Add(UserTagDataProvider.PopulateSiteTagFromIDataReader(reader));
                        }
                        reader.Close();
                    }
                    connection.Close();
                    return siteTags;
                }
            }
        }

        #endregion

        #region Helper

        private static string GetOrderByClause(SiteTagsSortBy sortBy)
        {
            // Maps the sort choice to ORDER BY text. Both counts sort highest first and NameRank
            // sorts by name ascending. LastModified, or any value not listed, sorts most recently
            // modified first.
            switch (sortBy)
            {
                case SiteTagsSortBy.ItemCount:
                    return "ItemCount desc";
                case SiteTagsSortBy.UserCount:
                    return "UserCount desc";
                case SiteTagsSortBy.NameRank:
                    return "TagName";
                case SiteTagsSortBy.LastModified:
                default:
                    return "LastModified desc";
            }
        }

        private static string EscapeSqlStringValue(string value)
        {
            // StripSQLInjection runs first, and a null result from it becomes an empty string.
            // Every remaining single quote is then doubled so the value stays inside the N'...'
            // literal, e.g. it's becomes it''s.
            string stripped = SpaceBuilder.Utils.StringUtils.StripSQLInjection(value);
            if (stripped == null)
                return string.Empty;
            return stripped.Replace("'", "''");
        }

        private string GetTableName_UserTags(string databasePrefix, string userTagItemTableKey)
        {
            // Table names are prefix, underscore, key, then a suffix: prefix spb and key Blog give
            // spb_BlogUserTags.
            return string.Format("{0}_{1}UserTags", databasePrefix, userTagItemTableKey);
        }

        private string GetTableName_ItemsInUserTags(string databasePrefix, string userTagItemTableKey)
        {
            // Here an extra s sits between the key and the suffix, so spb and Blog give
            // spb_BlogsInUserTags.
            return string.Format("{0}_{1}sInUserTags", databasePrefix, userTagItemTableKey);
        }

        private string GetTableName_SiteTags(string databasePrefix, string userTagItemTableKey)
        {
            // With prefix spb and key Blog this gives spb_BlogSiteTags.
            return string.Format("{0}_{1}SiteTags", databasePrefix, userTagItemTableKey);
        }

        #endregion
    }
}
