/*
 * Stores and reads favorites through SQL Server stored procedures, with one favorites table per
 * kind of item whose name is built from a database prefix and a keyword and passed to each
 * procedure as a parameter value. Writes go over the writable connection string and reads over the
 * read-only one, both fixed at construction together with the schema owner that prefixes every
 * procedure name. Create, update and delete share one procedure told apart by an action code.
 * Paged listing hands a from clause, a where clause and a sort field to a shared paging procedure
 * and gets back one page of IDs plus a total count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Favorites on SQL Server stored procedures. Each kind of item keeps its favorites in its own
    /// table, {databasePrefix}_{tableKeyword}Favorites (e.g. spb_UsersFavorites).
    /// </summary>
    public class SqlFavoriteDataProvider : FavoriteDataProvider
    {
        /// <summary>
        /// Schema owner put before every procedure name and, in paged listing, before the table
        /// name; the constructor replaces this default with whatever it is given.
        /// </summary>
        private string databaseOwner = "dbo";
        /// <summary>
        /// Used by every write; the Get methods use readOnlyConnectionString instead.
        /// </summary>
        private string writableConnectionString = null;
        private string readOnlyConnectionString = null;

        public SqlFavoriteDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
        {
            this.databaseOwner = databaseOwner;
            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
        }

        #region Private methods to get connection
        /// <summary>
        /// Builds but does not open a connection, so a server that cannot be reached only shows up
        /// later at Open. Any exception from the SqlConnection constructor, such as one for a
        /// malformed connection string, is rethrown as an SPBException of the data-provider type.
        /// </summary>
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

        /// <summary>
        /// Same wrapping as GetWritableConnection, over the read-only connection string that the
        /// Get methods use.
        /// </summary>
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

        /// <summary>
        /// On Create, sets the favorite's FavoriteID.
        /// </summary>
        public override void CreateUpdateFavorite(string databasePrefix, string tableKeyword, Favorite favorite, DataProviderAction action)
        {
            // The using block disposes the connection even when ExecuteNonQuery throws, so the
            // explicit Close below only runs on success.
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_Favorite_CreateUpdateDelete", cn);
                cmd.CommandType = CommandType.StoredProcedure;

                // The table is named by value rather than in the procedure name; for example,
                // prefix spb and keyword Users give spb_UsersFavorites.
                cmd.Parameters.Add("@FavoritesTableName", SqlDbType.NVarChar, 64).Value = GetTableName_Favorites(databasePrefix, tableKeyword);
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)action;
                // On Create the ID is an output that the procedure fills; on any other action the
                // existing FavoriteID picks the row to change.
                if (action == DataProviderAction.Create)
                    cmd.Parameters.Add("@FavoriteID", SqlDbType.Int).Direction = ParameterDirection.Output;
                else
                    cmd.Parameters.Add("@FavoriteID", SqlDbType.Int).Value = favorite.FavoriteID;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = favorite.UserID;
                cmd.Parameters.Add("@ItemID", SqlDbType.Int).Value = favorite.ItemID;
                // A parameter whose Value is null is not sent at all, so a null DisplayName is
                // replaced by an empty string.
                cmd.Parameters.Add("@DisplayName", SqlDbType.NVarChar, 128).Value = favorite.DisplayName ?? string.Empty;
                cmd.Parameters.Add("@PrivacyStatus", SqlDbType.Int).Value = (int)favorite.PrivacyStatus;

                // Extended properties travel as two parallel NText strings, names in Keys and
                // values in Values, both taken from the same SerializerData so they stay in step.
                SerializerData sd = favorite.GetSerializerData();
                cmd.Parameters.Add("@PropertyNames", SqlDbType.NText).Value = sd.Keys;
                cmd.Parameters.Add("@PropertyValues", SqlDbType.NText).Value = sd.Values;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();

                // Output parameters are read after the call, and the new ID is written onto the
                // passed-in favorite rather than returned. If the procedure left it NULL,
                // Convert.ToInt32 would throw InvalidCastException.
                if (action == DataProviderAction.Create)
                    favorite.FavoriteID = Convert.ToInt32(cmd.Parameters["@FavoriteID"].Value);
            }
        }

        /// <summary>
        /// Runs the same procedure as CreateUpdateFavorite with the Delete action, sending only the
        /// table name, the action and the ID; the row fields and properties are left out.
        /// </summary>
        public override void DeleteFavorite(string databasePrefix, string tableKeyword, int favoriteID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_Favorite_CreateUpdateDelete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@FavoritesTableName", SqlDbType.NVarChar, 64).Value = GetTableName_Favorites(databasePrefix, tableKeyword);
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)DataProviderAction.Delete;
                cmd.Parameters.Add("@FavoriteID", SqlDbType.Int).Value = favoriteID;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        /// <summary>
        /// Null when no row matches.
        /// </summary>
        public override Favorite GetFavorite(string databasePrefix, string tableKeyword, int favoriteID)
        {
            // Stays null unless the reader returns a row; only the first row is used.
            Favorite favorite = null;
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_Favorite_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@FavoritesTableName", SqlDbType.NVarChar, 64).Value = GetTableName_Favorites(databasePrefix, tableKeyword);
                cmd.Parameters.Add("@FavoriteID", SqlDbType.Int).Value = favoriteID;

                cn.Open();
                // CloseConnection makes closing the reader close the connection too, so the later
                // cn.Close finds it already closed and does nothing.
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    if (dr.Read())
                        favorite = PopulateFavoriteFromIDataReader(dr);
                    dr.Close();
                }
                cn.Close();
            }
            return favorite;
        }

        /// <summary>
        /// Deletes every member's favorite of the item.
        /// </summary>
        public override void BatchDeleteFavorites(string databasePrefix, string tableKeyword, int itemID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_Favorites_DeleteByItemID", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@FavoritesTableName", SqlDbType.NVarChar, 64).Value = GetTableName_Favorites(databasePrefix, tableKeyword);
                cmd.Parameters.Add("@ItemID", SqlDbType.Int).Value = itemID;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        /// <summary>
        /// The member's favorite IDs keyed by the favorite item's ID.
        /// </summary>
        public override Dictionary<int, int> GetItemIDFavoriteIDsOfUserID(string databasePrefix, string tableKeyword, int userID)
        {
            Dictionary<int, int> favoriteIDs = new Dictionary<int, int>();
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_Favorites_GetItemIDsOfUser", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@FavoritesTableName", SqlDbType.NVarChar, 64).Value = GetTableName_Favorites(databasePrefix, tableKeyword);
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                        favoriteIDs[Convert.ToInt32(dr["ItemID"])] = Convert.ToInt32(dr["FavoriteID"]);
                    dr.Close();
                }
                cn.Close();
            }
            return favoriteIDs;
        }

        /// <summary>
        /// Favorite IDs, newest first; a null userID, itemID or privacyStatusForDisplay does not
        /// filter.
        /// </summary>
        public override BlockPagingID GetFavorites(string databasePrefix, string tableKeyword, int maxRecords, int pageSize, int pageIndex
            , int? userID, int? itemID, PrivacyStatusesForDisplay? privacyStatusForDisplay)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                using (SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_Common_GetPagingRecords", cn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    // Every condition starts with " and " so conditions can be chained without
                    // tracking which comes first; the leading one is stripped further down.
                    StringBuilder strWhereClause = new StringBuilder();
                    if (userID.HasValue)
                        strWhereClause.AppendFormat(" and UserID = {0} ", userID.Value);
                    if (itemID.HasValue)
                        strWhereClause.AppendFormat(" and ItemID = {0} ", itemID.Value);
                    if (privacyStatusForDisplay.HasValue)
                    {
                        switch (privacyStatusForDisplay.Value)
                        {
                            // These two values filter with a strict greater-than on the enum's
                            // integer value, and every other value filters by equality. For
                            // example, a value whose integer is 2 adds " and PrivacyStatus > 2 "
                            // here, but " and PrivacyStatus = 2 " under default.
                            case PrivacyStatusesForDisplay.OnlyFriend_GreaterThanOrEqual:
                            case PrivacyStatusesForDisplay.NeedPassword_GreaterThanOrEqual:
                                strWhereClause.AppendFormat(" and PrivacyStatus > {0} ", (int)privacyStatusForDisplay.Value);
                                break;
                            default:
                                strWhereClause.AppendFormat(" and PrivacyStatus = {0} ", (int)privacyStatusForDisplay.Value);
                                break;
                        }
                    }
                    // Removes the first five characters, " and ". For example, userID 7 and itemID
                    // 12 give " and UserID = 7  and ItemID = 12 ", which becomes "UserID = 7  and
                    // ItemID = 12 ". With no filters the clause stays empty and is sent as an
                    // empty string.
                    if (strWhereClause.Length > 0)
                        strWhereClause.Remove(0, 5);    // remove " and "

                    // Callers pass a 1-based page index and the procedure is sent a 0-based one,
                    // so page 1 goes as 0.
                    cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex - 1;
                    cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                    // The owner is added in front of the table, e.g. "dbo.spb_UsersFavorites with
                    // (nolock)".
                    cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = string.Format("{0}.{1} with (nolock)", this.databaseOwner, GetTableName_Favorites(databasePrefix, tableKeyword));
                    // Only FavoriteID is selected, which is the single column the reader below
                    // reads.
                    cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "FavoriteID";
                    cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = strWhereClause.ToString();
                    cmd.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "FavoriteID";
                    cmd.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;
                    cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                    cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                    cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                    List<int> favoriteIDs = new List<int>();
                    cn.Open();
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (dr.Read())
                            favoriteIDs.Add(Convert.ToInt32(dr["FavoriteID"]));
                        dr.Close();
                    }

                    // Output parameters of a command that returned a reader are only filled once
                    // that reader is closed, which is why they are read after the using block.
                    int totalRecords = Convert.ToInt32(cmd.Parameters["@TotalRecords"].Value);
                    bool reverseOrder = Convert.ToBoolean(cmd.Parameters["@ReverseOrder"].Value);
                    cn.Close();

                    // When the procedure reports that it returned the rows reversed, the list is
                    // flipped back so the page keeps descending FavoriteID order.
                    if (reverseOrder)
                        favoriteIDs.Reverse();

                    return new BlockPagingID(favoriteIDs, totalRecords);
                }
            }
        }

        /// <summary>
        /// Example: prefix spb and keyword Blog give spb_BlogFavorites.
        /// </summary>
        private string GetTableName_Favorites(string databasePrefix, string tableKeyword)
        {
            return string.Format("{0}_{1}Favorites", databasePrefix, tableKeyword);
        }
    }
}
