/*
 * Stores and queries application tags and their links to items in SQL Server by calling stored
 * procedures under a configurable schema owner. Each prefix and keyword pair names its own tag
 * table and item-link table. Most public methods first derive those table names, then open a fresh
 * connection and run one procedure, or a sequence of procedures on one connection. They then map
 * the returned rows into tags, tag names or item IDs. Writes go through the writable connection
 * string and reads through the read-only one, and the two listings build filter, order and source
 * clauses as text for a shared paging procedure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

using SpaceBuilder.Utils;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The only state is the three fields set by the constructor, so one instance can serve many
    /// prefix and keyword pairs.
    /// </summary>
    public class SqlApplicationTagDataProvider : ApplicationTagDataProvider
    {
        /// <summary>
        /// Schema owner placed before every stored procedure name and the paging FROM clause; the
        /// constructor overwrites this default with its argument, even a null one.
        /// </summary>
        private string databaseOwner = "dbo";
        /// <summary>
        /// Create, delete and update methods use the writable string, and every Get method uses the
        /// read-only one.
        /// </summary>
        private string writableConnectionString = null;
        private string readOnlyConnectionString = null;

        public SqlApplicationTagDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
        {
            this.databaseOwner = databaseOwner;
            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
        }

        /// <summary>
        /// Returns a new, unopened connection on each call; the caller opens it and disposes it
        /// through its using block.
        /// </summary>
        private SqlConnection GetWritableConnection()
        {
            try
            {
                return new SqlConnection(writableConnectionString);
            }
            catch
            {
                // Failure to build the connection is reported as a data provider exception that
                // leaves the connection string text (and its credentials) out.
                throw new SPBException(ExceptionTypes.Instance().DataProvider(), "SQL Connection String is invalid.");
            }
        }

        /// <summary>
        /// Same as the writable factory but built from the read-only string.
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

        /// <summary>
        /// Runs the shared create/update/delete procedure with the Create action and returns true
        /// only when the scalar result converts to a positive number.
        /// </summary>
        public override bool CreateApplicationTag(string databasePrefix, string tableKeyword, ApplicationTag applicationTag)
        {
            string tagsTableName = GetTableName_ApplicationTags(databasePrefix, tableKeyword);
            string itemInTagsTableName = GetTableName_ItemsInApplicationTags(databasePrefix, tableKeyword);

            int result = 0;
            using (SqlConnection connection = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_ApplicationTag_CreateUpdateDelete", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@TagsTableName", SqlDbType.NVarChar, 64).Value = tagsTableName;
                cmd.Parameters.Add("@ItemInTagsTableName", SqlDbType.NVarChar, 64).Value = itemInTagsTableName;
                // The action code selects what the shared procedure does; DeleteApplicationTag
                // sends the same procedure the Delete code with only the tag name.
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)DataProviderAction.Create;
                cmd.Parameters.Add("@TagName", SqlDbType.NVarChar, 64).Value = applicationTag.TagName;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = applicationTag.UserID;
                cmd.Parameters.Add("@Author", SqlDbType.NVarChar, 64).Value = applicationTag.Author;
                cmd.Parameters.Add("@OwnerID", SqlDbType.Int).Value = applicationTag.OwnerID;

                connection.Open();
                // ExecuteScalar yields the first column of the first row; a null result converts
                // to 0, so no row means false.
                result = Convert.ToInt32(cmd.ExecuteScalar());
                connection.Close();
            }
            
            if (result <= 0)
                return false;

            return true;
        }

        /// <summary>
        /// Deletes a tag by name through the same procedure as create, sending only the table
        /// names, the Delete action and the name; nothing from the call is returned.
        /// </summary>
        public override void DeleteApplicationTag(string databasePrefix, string tableKeyword, string tagName)
        {
            string tagsTableName = GetTableName_ApplicationTags(databasePrefix, tableKeyword);
            string itemInTagsTableName = GetTableName_ItemsInApplicationTags(databasePrefix, tableKeyword);

            using (SqlConnection connection = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_ApplicationTag_CreateUpdateDelete", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@TagsTableName", SqlDbType.NVarChar, 64).Value = tagsTableName;
                cmd.Parameters.Add("@ItemInTagsTableName", SqlDbType.NVarChar, 64).Value = itemInTagsTableName;
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)DataProviderAction.Delete;
                cmd.Parameters.Add("@TagName", SqlDbType.NVarChar, 64).Value = tagName;

                connection.Open();
                cmd.ExecuteNonQuery();
                connection.Close();
            }
        }

        /// <summary>
        /// Returns the tag with this name, or null when no row comes back; if several rows arrive,
        /// each overwrites the previous and the last one wins.
        /// </summary>
        public override ApplicationTag GetApplicationTag(string databasePrefix, string tableKeyword, string tagName)
        {
            string tagsTableName = GetTableName_ApplicationTags(databasePrefix, tableKeyword);

            using (SqlConnection connection = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_ApplicationTag_GetByTagName", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@TagsTableName", SqlDbType.NVarChar, 64).Value = tagsTableName;
                cmd.Parameters.Add("@TagName", SqlDbType.NVarChar, 64).Value = tagName;

                ApplicationTag tag = null;
                connection.Open();
                // CloseConnection ties the connection's lifetime to the reader, so disposing the
                // reader also closes the connection.
                using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (reader.Read())
                    {
                        tag = PopulateApplicationTagFromIDataReader(reader);
                    }
                    reader.Close();
                }
                connection.Close();

                return tag;
            }
        }

        /// <summary>
        /// Returns one page of tags, most recently modified first, together with the total matching
        /// count read from the output parameter.
        /// </summary>
        public override BlockPagingData<ApplicationTag> GetApplicationTagNames(string databasePrefix, string tableKeyword, int maxRecords, int pageSize, int pageIndex, int? ownerID, string tagNameFilter)
        {
            string tagsTableName = GetTableName_ApplicationTags(databasePrefix, tableKeyword);

            using (SqlConnection connection = GetReadOnlyConnection())
            using (SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_common_GetPagingRecordsWithNotIn", connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                // Owner dbo, prefix spb and keyword Blog give dbo.spb_BlogTags.
                string fromClause = string.Format("{0}.{1}", databaseOwner, tagsTableName);

                // Each condition starts with " and " so they can be chained; owner 5 and filter ab
                // give " and OwnerID = 5 and TagName like N'ab%' ".
                StringBuilder whereClause = new StringBuilder();
                if (ownerID != null)
                    whereClause.AppendFormat(" and OwnerID = {0}", ownerID.Value);
                // The like pattern matches names starting with the filter; quote doubling keeps a
                // name like O'Neil inside the literal as O''Neil.
                if (!string.IsNullOrEmpty(tagNameFilter))
                    whereClause.AppendFormat(" and TagName like N'{0}%' ", EscapeSqlLiteral(tagNameFilter));

                // Dropping the first five characters strips the leading " and ", leaving "OwnerID
                // = 5 and ..."; with no conditions the clause stays empty.
                if (whereClause.Length > 0)
                    whereClause.Remove(0, 5);

                string orderByClause = "LastModified desc";

                // The caller's page number is 1-based and the procedure's is 0-based, so page 1 is
                // sent as 0.
                cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex - 1;
                cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromClause;
                cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "*";
                cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = whereClause.ToString();
                cmd.Parameters.Add("@OrderByClause", SqlDbType.VarChar, 256).Value = orderByClause;
                // TagName is the unique column the procedure pages on.
                cmd.Parameters.Add("@UniqueField", SqlDbType.VarChar, 512).Value = "TagName";
                // True asks the procedure for the total count, which comes back through
                // @TotalRecords.
                cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;

                List<ApplicationTag> tags = new List<ApplicationTag>();

                connection.Open();
                using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (reader.Read())
                    {
                        tags.Add(PopulateApplicationTagFromIDataReader(reader));
                    }
                    reader.Close();
                }
                connection.Close();

                // Output parameters are filled only after the reader is closed, which is why this
                // read comes after the reader's using block.
                int recordCount = Convert.ToInt32(cmd.Parameters["@TotalRecords"].Value);
                return new BlockPagingData<ApplicationTag>(tags, recordCount);
            }
        }

        /// <summary>
        /// Returns up to maxRecords tags in the chosen order without a total, by requesting page 0
        /// of size maxRecords from the same paging procedure.
        /// </summary>
        public override List<ApplicationTag> GetApplicationTagNamesSortBy(string databasePrefix, string tableKeyword, ApplicationTagsSortBy sortBy, int maxRecords, int? ownerID, string tagNameFilter)
        {
            string tagsTableName = GetTableName_ApplicationTags(databasePrefix, tableKeyword);

            using (SqlConnection connection = GetReadOnlyConnection())
            using (SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_common_GetPagingRecordsWithNotIn", connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                string fromClause = string.Format("{0}.{1}", databaseOwner, tagsTableName);

                StringBuilder whereClause = new StringBuilder();
                // Same filter building as the paged listing, except owner 5 yields "OwnerID=5"
                // with no spaces.
                if (ownerID != null)
                    whereClause.Append(" and OwnerID=" + ownerID.Value);
                if (!string.IsNullOrEmpty(tagNameFilter))
                    whereClause.AppendFormat(" and TagName like N'{0}%' ", EscapeSqlLiteral(tagNameFilter));
                
                if (whereClause.Length > 0)
                    whereClause.Remove(0, 5);

                string orderByClause;
                // NameRank sorts alphabetically by name; ItemCount and any value not listed fall
                // to item count, highest first.
                switch (sortBy)
                {
                    case ApplicationTagsSortBy.LastModified:
                        orderByClause = "LastModified desc";
                        break;
                    case ApplicationTagsSortBy.NameRank:
                        orderByClause = "TagName";
                        break;
                    case ApplicationTagsSortBy.ItemCount:
                    default:
                        orderByClause = "ItemCount desc";
                        break;
                }

                cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = 0;
                cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = maxRecords;
                cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromClause;
                cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "*";
                cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = whereClause.ToString();
                cmd.Parameters.Add("@OrderByClause", SqlDbType.VarChar, 256).Value = orderByClause;
                cmd.Parameters.Add("@UniqueField", SqlDbType.VarChar, 512).Value = "TagName";
                // The count is not needed here, so @TotalRecords is declared but its value is
                // never read.
                cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = false;
                cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;

                List<ApplicationTag> tags = new List<ApplicationTag>();

                connection.Open();
                using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (reader.Read())
                    {
                        tags.Add(PopulateApplicationTagFromIDataReader(reader));
                    }
                    reader.Close();
                }
                connection.Close();

                return tags;
            }
        }

        /// <summary>
        /// Lists the names of the tags linked to one item; an item with no links gives an empty
        /// list.
        /// </summary>
        public override List<string> GetApplicationTagsOfItem(string databasePrefix, string tableKeyword, int itemID)
        {
            string itemInTagsTableName = GetTableName_ItemsInApplicationTags(databasePrefix, tableKeyword);

            using (SqlConnection connection = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_ApplicationTags_GetByItemID", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@ItemInTagsTableName", SqlDbType.NVarChar, 64).Value = itemInTagsTableName;
                cmd.Parameters.Add("@ItemID", SqlDbType.Int).Value = itemID;

                List<string> result = new List<string>();
                connection.Open();
                using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (reader.Read())
                    {
                        // Only the TagName column is read, converted to a string.
                        result.Add(Convert.ToString(reader["TagName"]));
                    }
                    reader.Close();
                }
                connection.Close();

                return result;
            }
        }

        /// <summary>
        /// Returns the IDs of items that carry this tag, passing maxRecords to the procedure as the
        /// cap.
        /// </summary>
        public override BlockPagingID GetItemIDsByTagName(string databasePrefix, string tableKeyword, string tagName, int maxRecords)
        {
            // A null or empty name returns an empty result without opening a connection.
            if (string.IsNullOrEmpty(tagName))
                return new BlockPagingID(new List<int>(), 0);

            string tagsTableName = GetTableName_ApplicationTags(databasePrefix, tableKeyword);
            string itemInTagsTableName = GetTableName_ItemsInApplicationTags(databasePrefix, tableKeyword);

            using (SqlConnection connection = GetReadOnlyConnection())
            using (SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_ItemsInApplicationTags_GetByTagName", connection))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@TagsTableName", SqlDbType.NVarChar, 64).Value = tagsTableName;
                cmd.Parameters.Add("@ItemInTagsTableName", SqlDbType.NVarChar, 64).Value = itemInTagsTableName;
                cmd.Parameters.Add("@TagName", SqlDbType.NVarChar, 64).Value = tagName;
                cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;

                List<int> result = new List<int>();
                connection.Open();
                using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (reader.Read())
                    {
                        result.Add(Convert.ToInt32(reader["ItemID"]));
                    }
                    reader.Close();
                }
                connection.Close();

                // The count reported is the number of IDs read, not a total across all matching
                // items.
                return new BlockPagingID(result, result.Count);
            }
        }

        /// <summary>
        /// Replaces an item's tag links: it first deletes all of them, then runs the update
        /// procedure once per name on the same open connection, so an empty list leaves the item
        /// untagged.
        /// </summary>
        public override void UpdateApplicationTagsOfItem(string databasePrefix, string tableKeyword, int itemID, List<string> tagNames)
        {
            string tagsTableName = GetTableName_ApplicationTags(databasePrefix, tableKeyword);
            string itemInTagsTableName = GetTableName_ItemsInApplicationTags(databasePrefix, tableKeyword);

            using (SqlConnection connection = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_ItemsInApplicationTags_Delete", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@ItemID", SqlDbType.Int).Value = itemID;
                cmd.Parameters.Add("@TagsTableName", SqlDbType.NVarChar, 64).Value = tagsTableName;
                cmd.Parameters.Add("@ItemInTagsTableName", SqlDbType.NVarChar, 64).Value = itemInTagsTableName;

                connection.Open();
                cmd.ExecuteNonQuery();

                // Reusing the command keeps @ItemID and both table-name parameters from the delete
                // call, so each update call receives them along with @TagName.
                cmd.CommandText = databaseOwner + ".spb_ItemsInApplicationTags_Update";
                cmd.Parameters.Add("@TagName", SqlDbType.NVarChar, 64);

                // No transaction wraps these calls, so an exception on one name leaves the
                // deletion and the earlier names applied; a name listed twice is sent twice.
                foreach (string tagName in tagNames)
                {
                    cmd.Parameters["@TagName"].Value = tagName;
                    cmd.ExecuteNonQuery();
                }
                connection.Close();
            }
        }

        /// <summary>
        /// Removes every tag link of one item through the same delete procedure that
        /// UpdateApplicationTagsOfItem runs first.
        /// </summary>
        public override void DeleteInApplicationTagsOfItem(string databasePrefix, string tableKeyword, int itemID)
        {
            string tagsTableName = GetTableName_ApplicationTags(databasePrefix, tableKeyword);
            string itemInTagsTableName = GetTableName_ItemsInApplicationTags(databasePrefix, tableKeyword);

            using (SqlConnection connection = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_ItemsInApplicationTags_Delete", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@TagsTableName", SqlDbType.NVarChar, 64).Value = tagsTableName;
                cmd.Parameters.Add("@ItemInTagsTableName", SqlDbType.NVarChar, 64).Value = itemInTagsTableName;
                cmd.Parameters.Add("@ItemID", SqlDbType.Int).Value = itemID;

                connection.Open();
                cmd.ExecuteNonQuery();
                connection.Close();
            }
        }

        /// <summary>
        /// Prefix spb and keyword Blog give spb_BlogTags, which callers send in 64-character
        /// parameters.
        /// </summary>
        private string GetTableName_ApplicationTags(string databasePrefix, string tableKeyword)
        {
            return string.Format("{0}_{1}Tags", databasePrefix, tableKeyword);
        }

        /// <summary>
        /// Prefix spb and keyword Blog give spb_ItemsInBlogTags.
        /// </summary>
        private string GetTableName_ItemsInApplicationTags(string databasePrefix, string tableKeyword)
        {
            return string.Format("{0}_ItemsIn{1}Tags", databasePrefix, tableKeyword);
        }

        /// <summary>
        /// Doubles single quotes so the text can sit inside an N'...' literal, turning ab'c into
        /// ab''c; both callers skip it for null or empty filters.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value.Replace("'", "''");
        }
    }
}
