/*
 * Stores and reads activity data on SQL Server. Each method opens its own connection: queries use
 * the read-only connection string and changes use the writable one. Each call runs a stored
 * procedure whose name is prefixed with the configured owner, and rows are turned into objects by
 * the base class's Populate helpers. The three paging queries share one pattern: they build FROM
 * and WHERE text for a generic paging procedure, read its total-count and reverse-order output
 * parameters after the reader closes, and restore newest-first order. A user's settings are kept
 * in two parts, per-item flags and flattened ignore lists, which GetUserActivitySettings puts back
 * together.
 */
using System;
using System.Collections.Generic;
using System.Data;

using System.Data.SqlClient;

using System.Text;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Activity data store on SQL Server stored procedures. Reads use the read-only connection
    /// string and writes the writable one; both may name the same database.
    /// </summary>
    public class SqlActivityDataProvider : ActivityDataProvider
    {
        /// <summary>
        /// Owner or schema prefix joined with a dot onto every procedure name and, in the paging
        /// queries, onto table names in the FROM text. The constructor replaces this default with
        /// its argument.
        /// </summary>
        private string databaseOwner = "dbo";
        /// <summary>
        /// Used by every method that changes data; GetWritableConnection only wraps it in a new
        /// SqlConnection.
        /// </summary>
        private string writableConnectionString = null;
        /// <summary>
        /// Used by every query, including the paging reads and the settings lookups.
        /// </summary>
        private string readOnlyConnectionString = null;

        /// <summary>
        /// Stores the three values as given and checks nothing. A malformed connection string only
        /// surfaces when a connection is first built, as the SPBException from the Get...Connection
        /// helpers.
        /// </summary>
        public SqlActivityDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
        {
            this.databaseOwner = databaseOwner;

            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
        }

        #region Private methods to get connection
        /// <summary>
        /// Only constructs the connection object; a malformed connection string is reported as an
        /// SPBException that leaves the string itself out.
        /// </summary>
        private SqlConnection GetWritableConnection()
        {
            // The catch below takes any exception from the SqlConnection constructor, which parses
            // the connection string there; opening the connection happens later, outside this try.
            try
            {
                return new SqlConnection(this.writableConnectionString);
            }
            catch
            {
                // Throw Exception with error message
                throw new SPBException(ExceptionTypes.Instance().DataProvider(),
                    "SQL Connection String is invalid.");
            }
        }
        /// <summary>
        /// Read-side counterpart of GetWritableConnection: it builds the connection from the
        /// read-only string, does not open it, and reports a malformed string the same way.
        /// </summary>
        private SqlConnection GetReadOnlyConnection()
        {
            try
            {
                return new SqlConnection(this.readOnlyConnectionString);

            }
            catch
            {
                // Throw Exception with error message

                throw new SPBException(ExceptionTypes.Instance().DataProvider(),
                                    "SQL Connection String is invalid.");
            }
        }
        #endregion

        #region Activity Items
        /// <summary>
        /// Returns all activity types keyed by ItemKey; with duplicate keys the last row read wins.
        /// </summary>
        public override Dictionary<string, ActivityItem> GetActivityItems()
        {
            Dictionary<string, ActivityItem> activityItems = new Dictionary<string, ActivityItem>();

            // The using disposes the connection even if the reader or a Populate call throws
            // partway through.
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_ActivityItems_GetAll", cn);
                cmd.CommandType = CommandType.StoredProcedure;

                cn.Open();
                // CloseConnection makes closing the reader close the connection too, so the later
                // cn.Close finds it already closed; calling Close again on a closed SqlConnection
                // does nothing.
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        ActivityItem activityItem = ActivityDataProvider.PopulateActivityItemFromIDataReader(dr);
                        // Assigning through the indexer instead of Add keeps a repeated ItemKey
                        // from throwing an ArgumentException; the later row simply replaces the
                        // earlier one.
                        activityItems[activityItem.ItemKey] = activityItem;
                    }
                    dr.Close();
                }
                cn.Close();
            }

            return activityItems;
        }

        /// <summary>
        /// Writes every entry through one prepared command, swapping only the values, over a single
        /// open connection. An empty dictionary opens and closes the connection without writing.
        /// </summary>
        public override void UpdateGlobalActivityItemSettingss(Dictionary<string, ActivityItemSettings> activityItemSettingss)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_ActivityItemSettingsInGlobal_Update", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                // The parameters are declared once with types but no values; the loop below fills
                // them for each entry, so the command is built once however many entries there
                // are.
                cmd.Parameters.Add("@ItemID", SqlDbType.Int);
                cmd.Parameters.Add("@IsAllowReceiving", SqlDbType.Bit);
                cmd.Parameters.Add("@IsAllowSending", SqlDbType.Bit);

                cn.Open();

                // A null dictionary throws here, after the connection is opened; the using still
                // closes it.
                foreach (ActivityItemSettings activityItemSettings in activityItemSettingss.Values)
                {
                    cmd.Parameters["@ItemID"].Value = activityItemSettings.ItemID;
                    cmd.Parameters["@IsAllowReceiving"].Value = activityItemSettings.IsAllowReceiving;
                    cmd.Parameters["@IsAllowSending"].Value = activityItemSettings.IsAllowSending;

                    // Each entry is its own call with no transaction around them, so a failure on
                    // the third of five entries leaves the first two saved.
                    cmd.ExecuteNonQuery();
                }
                cmd.Dispose();
                cn.Close();
            }
        }
        /// <summary>
        /// Saves the per-item flags first, then the ignore lists, on two separate connections; if
        /// the second part fails the item flags stay saved.
        /// </summary>
        public override void UpdateUserActivitySettingss(UserActivitySettings userActivitySettings)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_ActivityItemSettingsInUser_Update", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                // UserID is the same for every row and is set once; only the item ID and the two
                // flags change in the loop.
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userActivitySettings.UserID;
                cmd.Parameters.Add("@ItemID", SqlDbType.Int);
                cmd.Parameters.Add("@IsAllowReceiving", SqlDbType.Bit);
                cmd.Parameters.Add("@IsAllowSending", SqlDbType.Bit);

                cn.Open();

                // An empty ActivityItemSettingss dictionary writes no item rows, but the ignore
                // lists below are still saved.
                foreach (ActivityItemSettings activityItemSettings in userActivitySettings.ActivityItemSettingss.Values)
                {
                    cmd.Parameters["@ItemID"].Value = activityItemSettings.ItemID;
                    cmd.Parameters["@IsAllowReceiving"].Value = activityItemSettings.IsAllowReceiving;
                    cmd.Parameters["@IsAllowSending"].Value = activityItemSettings.IsAllowSending;

                    cmd.ExecuteNonQuery();
                }
                cmd.Dispose();
                cn.Close();
            }

            // A fresh connection is opened for the second procedure; nothing carries over from the
            // first block except the UserID.
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_UserActivitySettings_Update", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userActivitySettings.UserID;

                // Both ignore lists are flattened to text of at most 2000 characters for storage;
                // GetUserActivitySettings parses them back.
                cmd.Parameters.Add("@IgnoredFriendUsersForReceiveActivities", SqlDbType.NVarChar, 2000).Value = ConvertIgnoredFirendsToString(userActivitySettings.IgnoredFriendUsersForReceiveActivities);
                // This follows the same pattern as the friends list above; the 2000 size bounds
                // the parameter sent to the procedure.
                cmd.Parameters.Add("@IgnoredClubsForReceiveClubActivities", SqlDbType.NVarChar, 2000).Value = ConvertIgnoredClubsToString(userActivitySettings.IgnoredClubsForReceiveClubActivities);

                cn.Open();
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                cn.Close();
            }
        }
        /// <summary>
        /// Loads the site-wide per-item flags keyed by ItemKey. As in the per-user version, a
        /// repeated key keeps the last row read. The procedure takes no parameters.
        /// </summary>
        public override Dictionary<string, ActivityItemSettings> GetGlobalActivityItemSettingss()
        {
            Dictionary<string, ActivityItemSettings> dicActivityItemSettings = new Dictionary<string, ActivityItemSettings>();

            using (SqlConnection cn = GetReadOnlyConnection())
            {
                // The procedure name spells "Settingss" with a double s, which differs from the
                // update procedure's "ActivityItemSettingsInGlobal"; it must match the database
                // exactly.
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_ActivityItemSettingssInGlobal_GetAll", cn);
                cmd.CommandType = CommandType.StoredProcedure;

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        ActivityItemSettings activityItemSettings =
                            ActivityDataProvider.PopulateActivityItemSettingsFromIDataReader(dr);

                        dicActivityItemSettings[activityItemSettings.ItemKey] = activityItemSettings;
                    }
                    dr.Close();
                }
                cn.Close();
            }

            return dicActivityItemSettings;
        }
        /// <summary>
        /// Entries are keyed by ItemKey, so rows sharing a key collapse to the last one read.
        /// </summary>
        public override Dictionary<string, ActivityItemSettings> GetUserActivityItemSettingss(int userID)
        {
            // An empty dictionary is returned when the user has no rows, never null.
            Dictionary<string, ActivityItemSettings> dicActivityItemSettings = new Dictionary<string, ActivityItemSettings>();

            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_ActivityItemSettingssInUser_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                // The user ID is the only input; which items come back for a user without rows of
                // their own is decided by the procedure.
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        ActivityItemSettings activityItemSettings =
                            ActivityDataProvider.PopulateActivityItemSettingsFromIDataReader(dr);

                        dicActivityItemSettings[activityItemSettings.ItemKey] = activityItemSettings;
                    }
                    dr.Close();
                }
                cn.Close();
            }

            return dicActivityItemSettings;
        }
        /// <summary>
        /// Starts from the per-item settings and leaves both ignore lists at their defaults when
        /// the user has no settings row.
        /// </summary>
        public override UserActivitySettings GetUserActivitySettings(int userID)
        {
            // The object is built before any query runs, so even when the user has no settings row
            // the caller gets a non-null result with UserID set.
            UserActivitySettings userActivitySettings = new UserActivitySettings();
            userActivitySettings.UserID = userID;
            // The per-item settings come from a separate call that opens and closes its own
            // read-only connection before the settings row below is queried.
            userActivitySettings.ActivityItemSettingss = GetUserActivityItemSettingss(userID);

            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_ActivitySettingssInUser_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    // Only the first row is used; if the procedure returned more, the rest are
                    // left unread and dropped when the reader closes.
                    if (dr.Read())
                    {
                        // Convert.ToString turns a database NULL into an empty string before
                        // parsing.
                        string ignoredFriendUserIDsString = Convert.ToString(dr["IgnoredFriendUsersForReceiveActivities"]);
                        userActivitySettings.IgnoredFriendUsersForReceiveActivities = ConvertIgnoreFriendsToDictionary(ignoredFriendUserIDsString);

                        string ignoredClubsString = Convert.ToString(dr["IgnoredClubsForReceiveClubActivities"]);
                        // The club list is read from its own column and parsed by a separate
                        // converter; the two lists never share text.
                        userActivitySettings.IgnoredClubsForReceiveClubActivities = ConvertIgnoreClubsToDictionary(ignoredClubsString);

                    }
                    dr.Close();
                }
                cn.Close();
            }
            return userActivitySettings;
        }
        #endregion

        #region UserActivity
        /// <summary>
        /// Inserts one user activity through the shared create/delete procedure and writes the new
        /// ID back onto the passed object.
        /// </summary>
        public override void CreateUserActivity(UserActivity activity)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_UserActivity_CreateDelete", cn);
                cmd.CommandType = CommandType.StoredProcedure;

                // @ActivityID is output-only here, so no value is sent; the procedure fills it
                // with the new row's ID.
                cmd.Parameters.Add("@ActivityID", SqlDbType.Int).Direction = ParameterDirection.Output;
                // The @Action value tells the shared procedure to take its create path;
                // DeleteUserActivity sends Delete to the same procedure.
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = DataProviderAction.Create;

                cmd.Parameters.Add("@ApplicationID", SqlDbType.Int).Value = activity.ApplicationID;
                cmd.Parameters.Add("@ActivityItemID", SqlDbType.Int).Value = activity.ActivityItemID;
                cmd.Parameters.Add("@LeadingActorUserID", SqlDbType.Int).Value = activity.LeadingActorUserID;
                // The NVarChar parameters here have no size, so SqlClient sizes each one from the
                // length of the value it holds.
                cmd.Parameters.Add("@LeadingActor", SqlDbType.NVarChar).Value = activity.LeadingActor;
                cmd.Parameters.Add("@RelativeItemID", SqlDbType.Int).Value = activity.RelativeItemID;
                cmd.Parameters.Add("@RelativeItemName", SqlDbType.NVarChar).Value = activity.RelativeItemName;
                cmd.Parameters.Add("@Subject", SqlDbType.NVarChar).Value = activity.Subject;
                cmd.Parameters.Add("@Body", SqlDbType.NVarChar).Value = activity.Body;
                // IsPublic is what the paging queries later filter on with IsPublic = 1 or 0.
                cmd.Parameters.Add("@IsPublic", SqlDbType.Bit).Value = activity.IsPublic;

                // Extended properties are stored as a pair of key and value strings.
                SerializerData serializerData = activity.GetSerializerData();
                cmd.Parameters.Add("@PropertyNames", SqlDbType.NVarChar).Value = serializerData.Keys;
                cmd.Parameters.Add("@PropertyValues", SqlDbType.NVarChar).Value = serializerData.Values;

                cn.Open();
                // The output parameter is only readable once the command has finished, so the ID
                // is taken after ExecuteNonQuery.
                cmd.ExecuteNonQuery();

                // Convert.ToInt32 throws if the procedure leaves @ActivityID as database NULL, so
                // the object only gets an ID when the procedure produces one.
                activity.ActivityID = Convert.ToInt32(cmd.Parameters["@ActivityID"].Value);

                cn.Close();
            }
        }
        /// <summary>
        /// A null userID is sent as database NULL, leaving it to the procedure how the delete is
        /// scoped.
        /// </summary>
        public override void DeleteUserActivity(int? userID, int activityID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_UserActivity_CreateDelete", cn);
                cmd.CommandType = CommandType.StoredProcedure;

                // Only the action, user and activity ID are sent; none of the create parameters
                // are supplied on this path.
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = DataProviderAction.Delete;

                if (userID.HasValue)
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID.Value;
                else
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = DBNull.Value;

                // Here @ActivityID is an input naming the row to delete, whereas
                // CreateUserActivity declares it as an output.
                cmd.Parameters.Add("@ActivityID", SqlDbType.Int).Value = activityID;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        /// <summary>
        /// Returns the first column of the procedure's first result row as the count.
        /// </summary>
        public override int BatchDeleteUserActivities(int userID, int beforeDays)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_UserActivities_BatchDelete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                // These parameter names are lower-case, unlike most others in this class; SQL
                // Server matches parameter names without regard to case under the default
                // collation.
                cmd.Parameters.Add("@userID", SqlDbType.Int).Value = userID;
                cmd.Parameters.Add("@beforeDays", SqlDbType.Int).Value = beforeDays;

                cn.Open();

                // ExecuteScalar returns null when the procedure produces no result set, and
                // Convert.ToInt32(null) gives 0; a database NULL in that cell would instead throw.
                int result = Convert.ToInt32(cmd.ExecuteScalar());

                cn.Close();

                return result;
            }
        }

        /// <summary>
        /// If several rows come back, the last one read is returned; null when none.
        /// </summary>
        public override UserActivity GetUserActivity(int activityID)
        {

            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_UserActivity_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@ActivityID", SqlDbType.Int).Value = activityID;

                // The activity stays null unless at least one row is read, which is how a missing
                // ID is reported.
                UserActivity userActivity = null;
                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    // Each row overwrites the previous one, so only the last row survives.
                    while (dr.Read())
                    {
                        userActivity = ActivityDataProvider.PopulateUserActivityFromIDataReader(dr);
                    }
                    dr.Close();
                }
                cn.Close();

                return userActivity;
            }
        }

        /// <summary>
        /// Pages through a user's own activities, newest first by ActivityID, capped at maxRecords;
        /// a null or non-positive userID or applicationID drops that filter.
        /// </summary>
        public override BlockPagingData<UserActivity> GetUserActivityIDs(int maxRecords, int pageSize, int pageIndex,
            int? userID, int? applicationID, bool? isPublic)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                using (SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_Common_GetPagingRecords", cn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    StringBuilder strFromClause = new StringBuilder();
                    // The nolock hint reads without taking shared locks, so the page can include
                    // rows from writes that have not committed yet.
                    strFromClause.AppendFormat("{0}.spb_UserActivities with (nolock)", this.databaseOwner);

                    StringBuilder strWhereClause = new StringBuilder();

                    // Filter values are formatted straight into the WHERE text, which is only
                    // sound because they are typed as ints; a zero or negative ID means no filter
                    // on that column.
                    if (userID.HasValue && userID.Value > 0)
                        strWhereClause.AppendFormat(" and LeadingActorUserID = {0} ", userID.Value);
                    if (applicationID.HasValue && applicationID.Value > 0)
                        strWhereClause.AppendFormat(" and ApplicationID = {0} ", applicationID.Value);

                    // With isPublic null, no visibility filter is added and both public and
                    // private activities come back. Example: userID 7, applicationID null and
                    // isPublic true give " and LeadingActorUserID = 7  and IsPublic = 1 ", which
                    // becomes "LeadingActorUserID = 7  and IsPublic = 1 " after the trim below.
                    if (isPublic.HasValue)
                    {
                        if (isPublic.Value)
                            strWhereClause.Append(" and IsPublic = 1 ");
                        else
                            strWhereClause.Append(" and IsPublic = 0 ");
                    }

                    // Every filter is appended with a leading " and ", so dropping the first five
                    // characters leaves a clause the procedure can use after WHERE. With no
                    // filters the clause stays empty.
                    if (strWhereClause.Length > 0)
                        strWhereClause.Remove(0, 5);    // remove " and "

                    // The paging procedure takes a zero-based page index while callers pass
                    // one-based, so page 1 is sent as 0.
                    cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex - 1;
                    // Example: pageIndex 3 with pageSize 20 sends @PageIndex 2 and asks for rows
                    // 41 to 60 of the sorted set.
                    cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                    cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = strFromClause.ToString();
                    cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "*";
                    cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = strWhereClause.ToString();
                    cmd.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "ActivityID";
                    // Sorting descending on ActivityID gives newest first, because higher IDs are
                    // treated as the later activities.
                    cmd.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;
                    // Asking for the record count makes the procedure fill @TotalRecords, which
                    // the caller needs to work out the number of pages.
                    cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                    // Caps how many matching rows the paging considers; the returned total is what
                    // the procedure reports under this cap.
                    cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                    cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                    // This list collects rows in the order the procedure returns them; the reverse
                    // flag below may flip it.
                    List<UserActivity> activities = new List<UserActivity>();
                    cn.Open();
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (dr.Read())
                        {
                            activities.Add(ActivityDataProvider.PopulateUserActivityFromIDataReader(dr));
                        }
                        dr.Close();
                    }

                    // Output parameters are only filled once the reader has been closed, so these
                    // reads must stay after the using block above.
                    int totalRecords = Convert.ToInt32(cmd.Parameters["@TotalRecords"].Value);
                    bool reverseOrder = Convert.ToBoolean(cmd.Parameters["@ReverseOrder"].Value);

                    cn.Close();

                    // The paging procedure may read a late page by scanning in the opposite sort
                    // direction and flags this through @ReverseOrder; reversing here restores
                    // newest-first order by ActivityID.
                    if (reverseOrder)
                        activities.Reverse();

                    // The result carries only this page's items and the total from the procedure,
                    // not the page size or index.
                    return new BlockPagingData<UserActivity>(activities, totalRecords);
                }
            }
        }

        /// <summary>
        /// Pages through activities of users that userID marked as favourites, newest first.
        /// </summary>
        public override BlockPagingData<UserActivity> GetFavoriteActivityIDs(int maxRecords, int pageSize, int pageIndex,
            int userID, int? applicationID, bool? isPublic)
        {
            // Built like GetUserActivityIDs, but the rows come from a join, so every column and
            // filter is qualified with an alias.
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                using (SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_Common_GetPagingRecords", cn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    StringBuilder strFromClause = new StringBuilder();
                    // Joining favourites on LeadingActorUserID = ItemID keeps only activities
                    // whose actor is among userID's favourites; the user filter below is always
                    // present, so the clause is never empty.
                    strFromClause.AppendFormat("{0}.spb_UserActivities a with (nolock) inner join {0}.spb_UsersFavorites f with (nolock) on a.LeadingActorUserID = f.ItemID ", this.databaseOwner);

                    StringBuilder strWhereClause = new StringBuilder();

                    // The user filter is always added, so the " and " removal below always
                    // applies.
                    strWhereClause.AppendFormat(" and f.UserID = {0} ", userID);

                    // As in the user feed, a null, zero or negative application ID adds no
                    // application filter.
                    if (applicationID.HasValue && applicationID.Value > 0)
                        strWhereClause.AppendFormat(" and a.ApplicationID = {0} ", applicationID.Value);

                    if (isPublic.HasValue)
                    {
                        if (isPublic.Value)
                            strWhereClause.Append(" and a.IsPublic = 1 ");
                        else
                            strWhereClause.Append(" and a.IsPublic = 0 ");
                    }

                    if (strWhereClause.Length > 0)
                        strWhereClause.Remove(0, 5);    // remove " and "

                    // Pages are one-based for callers and zero-based for the procedure, as in the
                    // other paging methods.
                    cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex - 1;
                    cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                    cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = strFromClause.ToString();
                    // Only the activity table's columns are selected, so the favourites columns
                    // from the join never reach PopulateUserActivityFromIDataReader.
                    cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "a.*";
                    cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = strWhereClause.ToString();
                    // The sort column is qualified with the alias a to match the joined FROM text.
                    cmd.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "a.ActivityID";
                    cmd.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;
                    cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                    cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                    cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                    List<UserActivity> activities = new List<UserActivity>();
                    cn.Open();
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (dr.Read())
                        {
                            activities.Add(ActivityDataProvider.PopulateUserActivityFromIDataReader(dr));
                        }
                        dr.Close();
                    }

                    // These outputs are read only after the reader's using block has closed it,
                    // for the same reason as in GetUserActivityIDs.
                    int totalRecords = Convert.ToInt32(cmd.Parameters["@TotalRecords"].Value);
                    bool reverseOrder = Convert.ToBoolean(cmd.Parameters["@ReverseOrder"].Value);

                    cn.Close();

                    // Restores newest-first order when the procedure scanned the page in reverse.
                    if (reverseOrder)
                        activities.Reverse();

                    return new BlockPagingData<UserActivity>(activities, totalRecords);
                }
            }
        }

        #endregion

        #region FriendActivity
        /// <summary>
        /// Creates one shared friend-activity row, then adds an inbox entry for each receiver so it
        /// appears in their friend feeds.
        /// </summary>
        public override void CreateFriendActivity(FriendActivity activity, List<int> receiverUserIDs)
        {
            // With no receivers nothing is written, not even the shared activity row.
            if (receiverUserIDs == null || receiverUserIDs.Count == 0) return;

            using (SqlConnection cn = GetWritableConnection())
            {
                // Unlike CreateUserActivity, no IsPublic or @Action is sent; this procedure only
                // creates.
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_FriendActivity_Create", cn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@ActivityID", SqlDbType.Int).Direction = ParameterDirection.Output;
                // @IsCreated lets the procedure refuse the insert without raising an error; the
                // code below branches on it.
                cmd.Parameters.Add("@IsCreated", SqlDbType.Bit).Direction = ParameterDirection.Output;

                cmd.Parameters.Add("@ApplicationID", SqlDbType.Int).Value = activity.ApplicationID;
                cmd.Parameters.Add("@ActivityItemID", SqlDbType.Int).Value = activity.ActivityItemID;
                cmd.Parameters.Add("@LeadingActorUserID", SqlDbType.Int).Value = activity.LeadingActorUserID;
                cmd.Parameters.Add("@LeadingActor", SqlDbType.NVarChar).Value = activity.LeadingActor;
                cmd.Parameters.Add("@RelativeItemID", SqlDbType.Int).Value = activity.RelativeItemID;
                cmd.Parameters.Add("@RelativeItemName", SqlDbType.NVarChar).Value = activity.RelativeItemName;
                cmd.Parameters.Add("@Subject", SqlDbType.NVarChar).Value = activity.Subject;
                cmd.Parameters.Add("@Body", SqlDbType.NVarChar).Value = activity.Body;

                SerializerData serializerData = activity.GetSerializerData();
                cmd.Parameters.Add("@PropertyNames", SqlDbType.NVarChar).Value = serializerData.Keys;
                cmd.Parameters.Add("@PropertyValues", SqlDbType.NVarChar).Value = serializerData.Values;

                cn.Open();
                cmd.ExecuteNonQuery();

                // The procedure reports through @IsCreated whether it inserted a row; inbox
                // entries and the ActivityID are only written when it did, so a call it declines
                // leaves activity.ActivityID unchanged and no inbox rows added.
                bool isCreated = Convert.ToBoolean(cmd.Parameters["@IsCreated"].Value);
                if (isCreated)
                {
                    // The new ID is read only inside this branch, so a refused insert never
                    // reaches the conversion of a possibly NULL output.
                    int activityID = Convert.ToInt32(cmd.Parameters["@ActivityID"].Value);
                    activity.ActivityID = activityID;

                    // This reuses the open connection, so every receiver's inbox row is inserted
                    // in its own call without a surrounding transaction; a failure partway leaves
                    // earlier receivers with the entry.
                    SqlCommand inboxCmd = new SqlCommand(this.databaseOwner + ".spb_FriendActivityInbox_Create", cn);
                    inboxCmd.CommandType = CommandType.StoredProcedure;
                    inboxCmd.Parameters.Add("@ActivityID", SqlDbType.Int).Value = activityID;
                    inboxCmd.Parameters.Add("@ApplicationID", SqlDbType.Int).Value = activity.ApplicationID;
                    // The parameter object is kept so the loop only swaps its value; the activity
                    // and application IDs stay fixed for every receiver.
                    SqlParameter pamUserID = inboxCmd.Parameters.Add("@UserID", SqlDbType.Int);

                    // One call per receiver: 50 receivers means 50 round trips. Duplicate IDs in
                    // the list are passed on as they are.
                    foreach (int receiverUserID in receiverUserIDs)
                    {
                        pamUserID.Value = receiverUserID;

                        inboxCmd.ExecuteNonQuery();
                    }
                }
                // The inbox command shares this connection, so closing here ends both commands'
                // use of it.
                cn.Close();
            }
        }
        /// <summary>
        /// Removes one receiver's inbox entry for an activity by sending both IDs to the delete
        /// procedure; no result is read.
        /// </summary>
        public override void DeleteFromFriendActivityInbox(int userID, int activityID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_FriendActivityInbox_Delete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;
                cmd.Parameters.Add("@ActivityID", SqlDbType.Int).Value = activityID;
                

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        /// <summary>
        /// Counterpart of BatchDeleteUserActivities for friend activities: it sends the user and
        /// age in days and returns the first cell as a count, or 0 when no result set comes back.
        /// </summary>
        public override int BatchDeleteFriendActivities(int userID, int beforeDays)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_FriendActivities_BatchDelete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@userID", SqlDbType.Int).Value = userID;
                cmd.Parameters.Add("@beforeDays", SqlDbType.Int).Value = beforeDays;

                cn.Open();

                int result = Convert.ToInt32(cmd.ExecuteScalar());

                cn.Close();

                return result;
            }
        }

        /// <summary>
        /// Sends the receiving user and a leading actor to the procedure and returns the count it
        /// selects; a missing result set gives 0.
        /// </summary>
        public override int DeleteFriendActivitiesByUser(int userID, int leadingActorUserID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_FriendActivitiesByUser_Delete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@userID", SqlDbType.Int).Value = userID;
                cmd.Parameters.Add("@leadingActorUserID", SqlDbType.Int).Value = leadingActorUserID;

                cn.Open();

                int result = Convert.ToInt32(cmd.ExecuteScalar());

                cn.Close();

                return result;
            }
        }

        /// <summary>
        /// Same pattern, keyed on an activity type: it returns the procedure's first result cell
        /// converted to int, or 0 when there is none.
        /// </summary>
        public override int DeleteFriendActivitiesByActivityItemID(int userID, int activityItemID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_FriendActivitiesByActivityItemID_Delete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@userID", SqlDbType.Int).Value = userID;
                cmd.Parameters.Add("@activityItemID", SqlDbType.Int).Value = activityItemID;

                cn.Open();

                int result = Convert.ToInt32(cmd.ExecuteScalar());

                cn.Close();

                return result;
            }
        }

        /// <summary>
        /// Returns null when no row matches.
        /// </summary>
        public override FriendActivity GetFriendActivity(int activityID)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_FriendActivity_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                // Unlike the other calls this parameter name has no @ prefix.
                cmd.Parameters.Add("ActivityID", SqlDbType.Int).Value = activityID;

                // Stays null unless a row is read, which is how the summary's "null when no row
                // matches" comes about.
                FriendActivity friendActivity = null;

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    // Reads at most one row; any extra rows are left unread.
                    if (dr.Read())
                    {
                        friendActivity = ActivityDataProvider.PopulateFriendActivityFromIDataReader(dr);
                    }
                    dr.Close();
                }
                cn.Close();
                return friendActivity;
            }
        }

        /// <summary>
        /// Pages through the friend activities delivered to userID's inbox, newest first.
        /// </summary>
        public override BlockPagingData<FriendActivity> GetFriendActivityIDs(int maxRecords, int pageSize, int pageIndex, int userID, int? applicationID)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                using (SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_Common_GetPagingRecords", cn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    StringBuilder strFromClause = new StringBuilder();
                    // The join from inbox to the shared activity rows keeps only activities
                    // delivered to some inbox; the WHERE below narrows this to one user.
                    strFromClause.AppendFormat("{0}.spb_FriendActivityInbox I with (nolock) inner join {0}.spb_FriendActivities F with (nolock) on I.ActivityID = F.ActivityID", this.databaseOwner);

                    StringBuilder strWhereClause = new StringBuilder();
                    // The user filter is always present, so the WHERE text is never empty and the
                    // " and " trim below always runs.
                    strWhereClause.AppendFormat(" and I.UserID = {0} ", userID);

                    // Unlike the user feeds, any supplied application ID filters here, including
                    // zero or negatives.
                    if (applicationID.HasValue)
                    {
                        strWhereClause.AppendFormat(" and I.ApplicationID = {0} ", applicationID.Value);
                    }

                    if (strWhereClause.Length > 0)
                        strWhereClause.Remove(0, 5);    // remove " and "

                    cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex - 1;
                    cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                    cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = strFromClause.ToString();
                    // Only the shared activity columns are returned, so inbox-specific columns
                    // never reach PopulateFriendActivityFromIDataReader.
                    cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "F.*";
                    cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = strWhereClause.ToString();
                    cmd.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "F.ActivityID";
                    cmd.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;
                    cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                    cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                    cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                    List<FriendActivity> friendActivities = new List<FriendActivity>();
                    cn.Open();
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (dr.Read())
                        {
                            friendActivities.Add(ActivityDataProvider.PopulateFriendActivityFromIDataReader(dr));
                        }
                        dr.Close();
                    }

                    // Output values are read after the reader closes, as in the other paging
                    // methods.
                    int totalRecords = Convert.ToInt32(cmd.Parameters["@TotalRecords"].Value);
                    bool reverseOrder = Convert.ToBoolean(cmd.Parameters["@ReverseOrder"].Value);

                    cn.Close();

                    // Undoes the procedure's reversed scan so the page stays newest first by
                    // F.ActivityID.
                    if (reverseOrder)
                        friendActivities.Reverse();

                    return new BlockPagingData<FriendActivity>(friendActivities, totalRecords);
                }
            }
        }
        #endregion

        #region Languages
        /// <summary>
        /// Maps each language code to the type's display name; a repeated code keeps the last row.
        /// </summary>
        public override Dictionary<string, string> GetItemNameRes(int itemID)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_ActivityItemNameRes_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@ItemID", SqlDbType.Int).Value = itemID;

                cn.Open();
            
                // Built after the connection opens but before reading; an item with no rows
                // returns an empty dictionary, not null.
                Dictionary<string, string> dicNameRes = new Dictionary<string, string>();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        // Convert.ToString turns a database NULL into an empty string, so a NULL
                        // language code becomes the "" key and a NULL name is stored as "".
                        dicNameRes[Convert.ToString(dr["LanguageCode"])] = Convert.ToString(dr["ItemName"]);
                    }
                }
                // Clone builds a copy of the command and discards it.
                cmd.Clone();
                cn.Close();

                return dicNameRes;
            }
        }
        #endregion

        #region Batch Delete Activities
        // -- Batch Delete UserActivities and FriendActivities
        internal override void DeleteUserAndFriendActivities(int applicationID, int relativeItemID)
        {
            // Runs a single procedure with the application ID and the related item ID; nothing is
            // read back and no count is returned.
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_UserActivities_Delete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@applicationID", SqlDbType.Int).Value = applicationID;
                cmd.Parameters.Add("@relativeItemID", SqlDbType.Int).Value = relativeItemID;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }
        #endregion

    }
}
