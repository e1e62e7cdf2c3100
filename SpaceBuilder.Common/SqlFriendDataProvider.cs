/*
 * Stores friendships and reads them back through SQL Server stored procedures, sending writes over
 * the writable connection and most reads over the read-only one. Create, update and delete of a
 * friend row share one procedure chosen by an action code, and that procedure also reports the row
 * for the other direction. Both ID-listing overloads build a from clause and a where clause and
 * hand them to GetPagingFriendIDs, which runs the shared paging procedure. GetSimpleFriends reads
 * two result sets in one call and attaches the group memberships from the second to the friends
 * from the first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Friend data store on SQL Server stored procedures. A friendship is kept as two rows, one
    /// per direction.
    /// </summary>
    public class SqlFriendDataProvider : FriendDataProvider
    {
        /// <summary>
        /// Schema owner put before every procedure name and before the friend tables in the from
        /// clauses built here.
        /// </summary>
        private string databaseOwner = "dbo";
        private string writableConnectionString = null;
        private string readOnlyConnectionString = null;

        public SqlFriendDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
        {
            this.databaseOwner = databaseOwner;
            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
        }

        #region Private methods to get connection
        /// <summary>
        /// Builds but does not open a connection; any exception from the SqlConnection constructor,
        /// such as one for a malformed connection string, is rethrown as an SPBException of the
        /// data-provider type.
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
        /// Same wrapping as GetWritableConnection, over the read-only connection string.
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
        /// A toUserID of 0 or less returns the paths to everyone within degree.
        /// </summary>
        public override List<FriendConnectPath> GetConnectPaths(int fromUserID, int degree, int toUserID)
        {
            // One path per row, in the order the procedure returns them; no rows give an empty
            // list, not null.
            List<FriendConnectPath> paths = new List<FriendConnectPath>();
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_FriendConnectPaths_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@FromUserID", SqlDbType.Int).Value = fromUserID;
                cmd.Parameters.Add("@Degree", SqlDbType.Int).Value = degree;
                cmd.Parameters.Add("@ToUserID", SqlDbType.Int).Value = toUserID;

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                        paths.Add(PopulateFriendConnectPathFromIDataReader(dr));
                    dr.Close();
                }
                cn.Close();
            }
            return paths;
        }

        /// <summary>
        /// Create writes both directions and sets the friend's FriendID; delete removes both.
        /// Returns the ID of the other direction's row.
        /// </summary>
        public override int CreateUpdateDeleteFriend(Friend friend, DataProviderAction action)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_Friend_CreateUpdateDelete", cn);
                cmd.CommandType = CommandType.StoredProcedure;

                // On Create the new row's ID comes back as an output; for any other action the
                // given FriendID picks the row.
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)action;
                if (action == DataProviderAction.Create)
                    cmd.Parameters.Add("@FriendID", SqlDbType.Int).Direction = ParameterDirection.Output;
                else
                    cmd.Parameters.Add("@FriendID", SqlDbType.Int).Value = friend.FriendID;
                // Added for every action, so each call can report the other direction's row.
                cmd.Parameters.Add("@ReverseFriendID", SqlDbType.Int).Direction = ParameterDirection.Output;

                // Delete sends only the action and FriendID; the row fields and serialized
                // properties are sent for Create and Update.
                if (action != DataProviderAction.Delete)
                {
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = friend.UserID;
                    cmd.Parameters.Add("@FriendUserID", SqlDbType.Int).Value = friend.FriendUserID;
                    cmd.Parameters.Add("@Friendliness", SqlDbType.Int).Value = (int)friend.Friendliness;
                    cmd.Parameters.Add("@IsHidden", SqlDbType.Bit).Value = friend.IsHidden;
                    // A parameter whose Value is null is not sent, so a null NoteName goes as an
                    // empty string.
                    cmd.Parameters.Add("@NoteName", SqlDbType.NVarChar, 64).Value = friend.NoteName ?? string.Empty;

                    // Names and values are taken from the same SerializerData so the two NText
                    // strings stay in step.
                    SerializerData sd = friend.GetSerializerData();
                    cmd.Parameters.Add("@PropertyNames", SqlDbType.NText).Value = sd.Keys;
                    cmd.Parameters.Add("@PropertyValues", SqlDbType.NText).Value = sd.Values;
                }

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();

                // The new ID is written onto the passed-in friend rather than returned.
                if (action == DataProviderAction.Create)
                    friend.FriendID = Convert.ToInt32(cmd.Parameters["@FriendID"].Value);

                // The DBNull check is needed because Convert.ToInt32 throws on DBNull: an unset
                // output gives 0, and an output of 41 gives 41.
                object reverseFriendID = cmd.Parameters["@ReverseFriendID"].Value;
                return reverseFriendID == DBNull.Value ? 0 : Convert.ToInt32(reverseFriendID);
            }
        }

        /// <summary>
        /// Null when no row matches.
        /// </summary>
        public override Friend GetFriend(int friendID)
        {
            Friend friend = null;
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_Friend_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@FriendID", SqlDbType.Int).Value = friendID;

                cn.Open();
                // CloseConnection closes the connection along with the reader, so the later
                // cn.Close does nothing.
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    if (dr.Read())
                        friend = PopulateFriendFromIDataReader(dr);
                    dr.Close();
                }
                cn.Close();
            }
            return friend;
        }

        /// <summary>
        /// The user's friend IDs, newest first; a categoryID of 0 or less and a null, All or NotSet
        /// friendliness do not filter.
        /// </summary>
        public override BlockPagingID GetFriendIDs(int userID, int? categoryID, Friendliness? friendliness,
                                        int maxRecords, int pageSize, int pageIndex)
        {
            // The friends table gets the alias F so that the join and the where clause can both
            // refer to it.
            StringBuilder strFromClause = new StringBuilder();
            strFromClause.AppendFormat("{0}.spb_Friends F with (nolock)", this.databaseOwner);

            StringBuilder strWhereClause = new StringBuilder();
            // The user condition is always present, so later conditions can simply be appended
            // with " and " and nothing needs trimming.
            strWhereClause.AppendFormat("F.UserID = {0}", userID);

            // Filtering by group joins the link table on F.FriendID = C.ItemID. Example: userID 5
            // and categoryID 3 give the where clause "F.UserID = 5 and C.CategoryID = 3" over
            // "dbo.spb_Friends F with (nolock) inner join dbo.spb_FriendsInUserCategories C with
            // (nolock) on F.FriendID = C.ItemID".
            if (categoryID.HasValue && categoryID.Value > 0)
            {
                strFromClause.AppendFormat(" inner join {0}.spb_FriendsInUserCategories C with (nolock) on F.FriendID = C.ItemID", this.databaseOwner);
                strWhereClause.AppendFormat(" and C.CategoryID = {0}", categoryID.Value);
            }
            // All and NotSet add no condition; any other value is compared by its integer.
            if (friendliness.HasValue && friendliness.Value != Friendliness.All && friendliness.Value != Friendliness.NotSet)
                strWhereClause.AppendFormat(" and F.Friendliness = {0}", (int)friendliness.Value);

            return GetPagingFriendIDs(strFromClause.ToString(), strWhereClause.ToString(), maxRecords, pageSize, pageIndex);
        }

        /// <summary>
        /// 0 when friendUserID is no friend of userID.
        /// </summary>
        public override int GetFriendID(int userID, int friendUserID)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_Friend_GetFriendID", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;
                cmd.Parameters.Add("@FriendUserID", SqlDbType.Int).Value = friendUserID;

                cn.Open();
                // ExecuteScalar returns the first column of the first row, or null when there are
                // no rows, and Convert.ToInt32(null) is 0; that is how a missing friendship yields
                // 0. A NULL column value would instead throw InvalidCastException.
                int friendID = Convert.ToInt32(cmd.ExecuteScalar());
                cn.Close();
                return friendID;
            }
        }

        /// <summary>
        /// All the user's friend IDs, newest first, at most maxRecords.
        /// </summary>
        public override BlockPagingID GetFriendIDs(int maxRecords, int userID)
        {
            // Page size equals maxRecords and the page index is 1, so the single page holds
            // everything up to the cap; maxRecords 500 returns the first 500 IDs in sorted order.
            return GetPagingFriendIDs(string.Format("{0}.spb_Friends F with (nolock)", this.databaseOwner),
                string.Format("F.UserID = {0}", userID), maxRecords, maxRecords, 1);
        }

        /// <summary>
        /// The user's friends with their names and the friend groups each sits in, newest first.
        /// </summary>
        public override List<SimpleFriend> GetSimpleFriends(int userID, bool readFromWriteDB)
        {
            List<SimpleFriend> friends = new List<SimpleFriend>();
            // Index of the same objects held in friends, used to attach group IDs from the second
            // result set.
            Dictionary<int, SimpleFriend> friendsByID = new Dictionary<int, SimpleFriend>();

            // When readFromWriteDB is true this read goes to the writable database instead of the
            // read-only one.
            using (SqlConnection cn = readFromWriteDB ? GetWritableConnection() : GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_SimpleFriends_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        SimpleFriend friend = PopulateSimpleFriendFromIDataReader(dr);
                        friends.Add(friend);
                        // If a FriendID repeats, both rows stay in the list but the index points
                        // at the later one, so only that one receives group IDs.
                        friendsByID[friend.FriendID] = friend;
                    }

                    // The second result set links the friends to their groups.
                    dr.NextResult();
                    while (dr.Read())
                    {
                        SimpleFriend friend;
                        // Link rows whose FriendID is not among the first result set's friends are
                        // skipped.
                        if (friendsByID.TryGetValue(Convert.ToInt32(dr["FriendID"]), out friend))
                            friend.CategoryIDs.Add(Convert.ToInt32(dr["CategoryID"]));
                    }
                    dr.Close();
                }
                cn.Close();
            }
            return friends;
        }

        /// <summary>
        /// FriendIDs of the friends rows under whereClause, newest first.
        /// </summary>
        private BlockPagingID GetPagingFriendIDs(string fromClause, string whereClause, int maxRecords, int pageSize, int pageIndex)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                using (SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_Common_GetPagingRecords", cn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    // Callers pass a 1-based page index; the procedure gets it 0-based.
                    cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex - 1;
                    cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                    cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromClause;
                    // Selected and sorted as F.FriendID, qualified by the alias the from clause
                    // gives the friends table; the result column is still named FriendID, which
                    // the reader reads.
                    cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "F.FriendID";
                    cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = whereClause;
                    cmd.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "F.FriendID";
                    cmd.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;
                    cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                    cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                    cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                    List<int> friendIDs = new List<int>();
                    cn.Open();
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (dr.Read())
                            friendIDs.Add(Convert.ToInt32(dr["FriendID"]));
                        dr.Close();
                    }

                    // Output parameters are only filled once the reader has closed, so they are
                    // read after its using block.
                    int totalRecords = Convert.ToInt32(cmd.Parameters["@TotalRecords"].Value);
                    bool reverseOrder = Convert.ToBoolean(cmd.Parameters["@ReverseOrder"].Value);
                    cn.Close();

                    // Flips a reversed page back so the IDs keep descending FriendID order.
                    if (reverseOrder)
                        friendIDs.Reverse();

                    return new BlockPagingID(friendIDs, totalRecords);
                }
            }
        }
    }
}
