/*
 * Reads and writes the share module's items, per-user shares, comments, view counts and moderation
 * counters in SQL Server through stored procedures whose names carry the configured owner prefix.
 * Every public method creates its own SqlConnection from either the writable or the read-only
 * connection string, opens it, runs one procedure (or the same one once per item in a loop) and
 * closes it, so no connection outlives a call. List methods build FROM and WHERE text from their
 * filter arguments and hand it to a shared paging procedure, collect the returned IDs and wrap
 * them in BlockPagingID, for most of them with a total count and an order flag read from output
 * parameters. Create methods copy the new identity from an output parameter back onto the entity
 * passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;

using SpaceBuilder.Common;
using SpaceBuilder.Utils;

namespace SpaceBuilder.Share
{
    /// <summary>
    /// Overrides ShareDataProvider's members for SQL Server; turning rows into entities is left to
    /// the base class's static Populate helpers, so this class only binds parameters and reads IDs
    /// or output values.
    /// </summary>
    public class SqlShareDataProvider : ShareDataProvider
    {
        /// <summary>
        /// Schema prefix joined with a dot to every procedure name and to most table names in the
        /// generated SQL, e.g. "dbo" yields "dbo.spb_ShareThread_Get". The constructor overwrites
        /// this default with its argument.
        /// </summary>
        string databaseOwner = "dbo";
        /// <summary>
        /// Connection string for every write, and for the reads that also use it: the admin lists,
        /// GetShareComment, UrlSaltIsExist, the ThreadID dictionary of a user, and GetUserThreadIDs
        /// when readFromWriteDB is true.
        /// </summary>
        string writableConnectionString = null;
        /// <summary>
        /// Connection string for the remaining reads; the code does not check whether it names the
        /// same database as the writable one.
        /// </summary>
        string readOnlyConnectionString = null;

        /// <summary>
        /// Stores the three values unchanged; nothing is validated or opened here, so a malformed
        /// connection string only shows up as an SPBException when a method first builds a
        /// connection from it.
        /// </summary>
        public SqlShareDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
        {
            this.databaseOwner = databaseOwner;
            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
        }

        #region private methods
        /// <summary>
        /// The SqlConnection constructor parses the connection string, so a malformed one is
        /// reported as a data provider error. The message leaves the connection string out.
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
        /// Counterpart of GetWritableConnection for readOnlyConnectionString, raising the same
        /// SPBException when the SqlConnection constructor rejects the string. Only the connection
        /// object is created; each caller opens it itself.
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
        /// Doubles each single quote so the value can sit inside a quoted T-SQL literal, e.g.
        /// O'Neil becomes O''Neil and is then wrapped as N'O''Neil' by the tag and body filters. A
        /// null value throws, which is why every caller tests string.IsNullOrEmpty first.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value.Replace("'", "''");
        }
        #endregion

        #region UserShareThread Related
        public override void CreateUpdateUserShareThread(UserShareThread thread, DataProviderAction action)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_UserShareThread_CreateUpdateDelete", cn);
                cmd.CommandType = CommandType.StoredProcedure;

                // @UserThreadID is an output parameter only for Create and an input for Update;
                // for any other action it is not added at all, and the read-back below then fails
                // inside the try and leaves UserThreadID as it was.
                if (action == DataProviderAction.Create)
                    cmd.Parameters.Add("@UserThreadID", SqlDbType.Int).Direction = ParameterDirection.Output;
                else if (action == DataProviderAction.Update)
                    cmd.Parameters.Add("@UserThreadID", SqlDbType.Int).Value = thread.UserThreadID;

                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = thread.UserID;
                cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Value = thread.ThreadID;
                cmd.Parameters.Add("@Author", SqlDbType.NVarChar, 64).Value = thread.Author;
                cmd.Parameters.Add("@Body", SqlDbType.NVarChar, 512).Value = thread.Body;

                cmd.Parameters.Add("@PrivacyStatus", SqlDbType.Int).Value = (int)thread.PrivacyStatus;
                cmd.Parameters.Add("@UserHostAddress", SqlDbType.NVarChar, 64).Value = thread.UserHostAddress;
                // The numeric value of the DataProviderAction enum is what the procedure switches
                // on; DeleteUserShareThread calls the same procedure with the Delete value.
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)action;

                // Properties from GetSerializerData travel as its Keys and Values strings, each
                // bound as NText, so unlike the sized NVarChar fields above they carry no length
                // cap on the parameter.
                SerializerData serializerData = thread.GetSerializerData();
                cmd.Parameters.Add("@PropertyNames", SqlDbType.NText).Value = serializerData.Keys;
                cmd.Parameters.Add("@PropertyValues", SqlDbType.NText).Value = serializerData.Values;

                // ExecuteNonQuery has to finish before the output parameter read below holds the
                // value the procedure assigned.
                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();

                // Any exception here is swallowed: Convert.ToInt32 throws on a DBNull output, so a
                // procedure that sets no ID leaves UserThreadID unchanged while DateCreated has
                // already been set.
                try
                {
                    // DateCreated is stamped from the web server's local clock, not read from the
                    // database.
                    thread.DateCreated = System.DateTime.Now;
                    thread.UserThreadID = System.Convert.ToInt32(cmd.Parameters["@UserThreadID"].Value);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 删除分享
        /// </summary>
        /// <param name="threadID"></param>
        /// <param name="userThreadID"></param>
        public override void DeleteUserShareThread(int threadID, int userThreadID)
        {
            // Deletes a per-user share by reusing the create/update procedure with only @Action,
            // @threadID and @UserThreadID bound; none of the content parameters that Create and
            // Update send are passed here.
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_UserShareThread_CreateUpdateDelete", cn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)DataProviderAction.Delete;
                cmd.Parameters.Add("@threadID", SqlDbType.Int).Value = threadID;
                cmd.Parameters.Add("@UserThreadID", SqlDbType.Int).Value = userThreadID;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        /// <summary>
        /// 根据shareThreadID获取ShareThread
        /// </summary>
        /// <param name="threadID"></param>
        /// <returns></returns>
        public override ShareThread GetShareThread(int threadID)
        {
            // Reads one ShareThread from the read-only database; only the first row is mapped by
            // the base-class populate helper, and null is returned when the procedure yields no
            // row.
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_ShareThread_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Value = threadID;

                cn.Open();
                ShareThread shareThread = null;

                // CommandBehavior.CloseConnection closes cn when the reader is disposed, so the
                // explicit Close after the block acts on an already closed connection, which
                // SqlConnection accepts without error.
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    if (dr.Read())
                    {
                        shareThread = ShareDataProvider.PopulateShareThreadFromIDataReade(dr);
                    }
                }

                cn.Close();
                return shareThread;
            }
        }

        /// <summary>
        /// 根据userThreadID获取UserShareThread
        /// </summary>
        /// <param name="userThreadID"></param>
        /// <returns></returns>
        public override UserShareThread GetUserShareThread(int userThreadID)
        {
            // Same read pattern as GetShareThread for a single per-user share keyed by
            // userThreadID; returns null when nothing matches.
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_UserShareThread_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserThreadID", SqlDbType.Int).Value = userThreadID;

                cn.Open();
                UserShareThread userShareThread = null;

                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    if (dr.Read())
                    {
                        userShareThread = ShareDataProvider.PopulateUserShareThreadFromIDataReade(dr);
                    }
                }

                cn.Close();
                return userShareThread;
            }
        }
        #endregion

        #region ShareThread Related
        /// <summary>
        /// 取得UserThreadIDs
        /// </summary>
        /// <param name="mediaType">为NULL表示取全站的数据</param>
        /// <param name="applicationID"></param>
        /// <param name="privacyStatusForDisplay"></param>
        /// <param name="maxRecords"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public override BlockPagingID GetUserThreadIDs(int ownerUserID, MediaTypes? mediaType, int? applicationID, string tagName, PrivacyStatusesForDisplay? privacyStatusForDisplay, AuditingStatusesForDisplay? auditingStatusForDisplay, bool readFromWriteDB, int maxRecords, int pageSize, int pageIndex)
        {
            // Pages the IDs of one user's shares, highest UserThreadID first. Passing
            // readFromWriteDB as true sends the query through the writable connection string
            // instead of the read-only one.
            using (SqlConnection cn = readFromWriteDB ? GetWritableConnection() : GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_Common_GetPagingRecords", cn);
                cmd.CommandType = CommandType.StoredProcedure;

                StringBuilder sbFrom = new StringBuilder();
                StringBuilder sbWhere = new StringBuilder();

                // The WHERE text starts with the owner filter and no leading "and", so each
                // optional filter below is appended as " and ..." without any trimming, unlike the
                // admin lists that strip the first five characters.
                sbFrom.Append(databaseOwner + ".spb_UserShareThreads U with (nolock)");
                sbWhere.AppendFormat(" U.UserID={0} ", ownerUserID);

                // spb_ShareThreads is joined only when a filter needs its columns: a positive
                // mediaType, a positive applicationID or any auditing status. With all three
                // absent the query reads spb_UserShareThreads alone, plus the tag join if a tag is
                // given.
                if ((mediaType != null && (int)mediaType > 0) || (applicationID != null && applicationID > 0) || auditingStatusForDisplay != null)
                {
                    sbFrom.AppendFormat(" inner join {0}.spb_ShareThreads T with (nolock) on T.ThreadID = U.ThreadID ", databaseOwner);

                    // mediaType wins over applicationID: with a positive mediaType and
                    // applicationID 7, only the T.MediaType condition is added and the application
                    // filter is dropped. Zero or below counts as no filter for either.
                    if (mediaType != null && (int)mediaType > 0)
                        sbWhere.AppendFormat(" and T.MediaType = {0}", (int)mediaType);
                    else if (applicationID != null && applicationID > 0)
                        sbWhere.AppendFormat(" and T.ApplicationID = {0}", applicationID);

                    if (auditingStatusForDisplay != null)
                    {
                        // Single-status values compare with "=" against their own numeric value;
                        // the two combined values compare with ">" against theirs, so they depend
                        // on how the enum numbers line up with the stored AuditingStatus codes.
                        // Any other value adds no condition.
                        switch (auditingStatusForDisplay)
                        {
                            case AuditingStatusesForDisplay.Rejected:
                            case AuditingStatusesForDisplay.Approved:
                            case AuditingStatusesForDisplay.Waiting:
                            case AuditingStatusesForDisplay.Again:
                                sbWhere.AppendFormat(" and T.AuditingStatus={0} ", (int)auditingStatusForDisplay);
                                break;
                            case AuditingStatusesForDisplay.WaitingOrApproved:
                            case AuditingStatusesForDisplay.AgainOrApproved:
                                sbWhere.AppendFormat(" and T.AuditingStatus > {0} ", (int)auditingStatusForDisplay);
                                break;
                            default:
                                break;
                        }
                    }
                }

                // Tag filtering joins the user-tag table on ItemID = UserThreadID and compares
                // TagName as an N'' literal after EscapeSqlLiteral; a null or empty tag adds
                // neither the join nor the condition.
                if (!string.IsNullOrEmpty(tagName))
                {
                    sbFrom.AppendFormat(" inner join spb_UserShareThreadsInUserTags I on I.ItemID=U.UserThreadID ");
                    sbWhere.AppendFormat(" and I.TagName = N'{0}' ", EscapeSqlLiteral(tagName));
                }

                // Exact privacy values use "=", the two _GreaterThanOrEqual values use ">" against
                // their own numeric value; null or an unlisted value leaves privacy unfiltered.
                if (privacyStatusForDisplay != null)
                {
                    switch (privacyStatusForDisplay.Value)
                    {
                        case PrivacyStatusesForDisplay.NeedPassword:
                        case PrivacyStatusesForDisplay.Privacy:
                        case PrivacyStatusesForDisplay.OnlyFriend:
                        case PrivacyStatusesForDisplay.Public:
                            sbWhere.AppendFormat(" and U.PrivacyStatus={0} ", (int)privacyStatusForDisplay.Value);
                            break;
                        case PrivacyStatusesForDisplay.OnlyFriend_GreaterThanOrEqual:
                        case PrivacyStatusesForDisplay.NeedPassword_GreaterThanOrEqual:
                            sbWhere.AppendFormat(" and U.PrivacyStatus > {0} ", (int)privacyStatusForDisplay.Value);
                            break;
                        default:
                            break;
                    }
                }

                // The caller's pageIndex is sent minus one, so page 1 arrives as 0 and page 3 as
                // 2; GetThreadIDsSortBy passes 0 directly for its single block.
                cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = (pageIndex - 1);
                cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                // The paging procedure receives SQL fragments rather than values: FromClause and
                // WhereClause are the texts built above, and values longer than the declared sizes
                // (1024 and 4000 characters) are cut to those sizes when sent.
                cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = sbFrom.ToString();
                cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "U.UserThreadID";
                cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = sbWhere.ToString();
                cmd.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "U.UserThreadID";
                cmd.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;
                cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                // MaxRecords caps how many matching rows the procedure considers; TotalRecords and
                // ReverseOrder come back as outputs and are read once the reader is done.
                cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                List<int> lstIDs = new List<int>();

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                   // Each row holds only the column named in @SelectFields and is read here by
                   // that name, so changing SelectFields means changing this lookup too.
                   while (dr.Read()) 
                    {
                        lstIDs.Add(Convert.ToInt32(dr["UserThreadID"]));
                    }
                    dr.Close();

                }

                // SqlClient fills output parameters only after the data reader has been closed,
                // which is why they are read after the using block and not inside the loop.
                int totalRecords = System.Convert.ToInt32(cmd.Parameters["@TotalRecords"].Value);
                bool reverseOrder = System.Convert.ToBoolean(cmd.Parameters["@ReverseOrder"].Value);
                cn.Close();

                // ReverseOrder reports that the block came back opposite to the requested
                // descending order; flipping the list here hands callers IDs in descending order.
                if (reverseOrder)
                    lstIDs.Reverse();

                // The block holds only this page's IDs, while totalRecords is the count of all
                // matches the procedure reported, from which callers can derive the number of
                // pages.
                return new BlockPagingID(lstIDs, totalRecords);
            }
        }

        /// <summary>
        /// 取得好友分享UserThreadIDs
        /// </summary>
        /// <param name="mediaType">为NULL表示取全站的数据</param>
        public override BlockPagingID GetFriendShareThreadIDs(int userID, MediaTypes? mediaType, int? applicationID, AuditingStatusesForDisplay? auditingStatusForDisplay, int maxRecords, int pageSize, int pageIndex)
        {
            // Pages the shares of users who have userID in their friend rows: the join keeps U
            // rows whose owner has an spb_Friends row with FriendUserID equal to userID. If user 5
            // has a row F(UserID 5, FriendUserID 9), a call for user 9 sees user 5's shares.
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_Common_GetPagingRecords", cn);
                cmd.CommandType = CommandType.StoredProcedure;

                StringBuilder sbFrom = new StringBuilder();
                StringBuilder sbWhere = new StringBuilder();//WhereClause value

                sbFrom.Append(databaseOwner + ".spb_UserShareThreads U with (nolock)");
                sbFrom.AppendFormat(" inner join {0}.spb_Friends F with (nolock) on F.UserID = U.UserID ", databaseOwner);
                sbWhere.AppendFormat(" F.FriendUserID = {0}", userID);

                // Same join rule as GetUserThreadIDs: spb_ShareThreads is joined only for a
                // positive mediaType, a positive applicationID or a non-null auditing status, and
                // mediaType takes precedence over applicationID.
                if ((mediaType != null && (int)mediaType > 0) || (applicationID != null && applicationID > 0) || auditingStatusForDisplay != null)
                {
                    sbFrom.AppendFormat(" inner join {0}.spb_ShareThreads T with (nolock) on T.ThreadID = U.ThreadID ", databaseOwner);

                    if (mediaType != null && (int)mediaType > 0)
                        sbWhere.AppendFormat(" and T.MediaType = {0}", (int)mediaType);
                    else if (applicationID != null && applicationID > 0)
                        sbWhere.AppendFormat(" and T.ApplicationID = {0}", applicationID);

                    // This switch has no null check of its own; a null auditing status reaches the
                    // default branch and adds nothing, which happens when the join was entered for
                    // mediaType or applicationID alone.
                    switch (auditingStatusForDisplay)
                    {
                        case AuditingStatusesForDisplay.Rejected:
                        case AuditingStatusesForDisplay.Approved:
                        case AuditingStatusesForDisplay.Waiting:
                        case AuditingStatusesForDisplay.Again:
                            sbWhere.AppendFormat(" and T.AuditingStatus={0} ", (int)auditingStatusForDisplay);
                            break;
                        case AuditingStatusesForDisplay.WaitingOrApproved:
                        case AuditingStatusesForDisplay.AgainOrApproved:
                            sbWhere.AppendFormat(" and T.AuditingStatus>{0} ", (int)auditingStatusForDisplay);
                            break;
                        default:
                            break;
                    }
                }

                // The privacy condition is added on every call regardless of the arguments and
                // compares with ">" against the numeric value of OnlyFriend_GreaterThanOrEqual.
                sbWhere.AppendFormat(" and U.PrivacyStatus>{0} ", (int)PrivacyStatusesForDisplay.OnlyFriend_GreaterThanOrEqual);

                cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = (pageIndex - 1);
                cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = sbFrom.ToString();
                cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "U.UserThreadID";
                cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = sbWhere.ToString();
                cmd.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "U.UserThreadID";
                cmd.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;
                cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                List<int> lstIDs = new List<int>();
                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        lstIDs.Add(Convert.ToInt32(dr["UserThreadID"]));
                    }
                    dr.Close();
                }

                int totalRecords = System.Convert.ToInt32(cmd.Parameters["@TotalRecords"].Value);
                bool reverseOrder = System.Convert.ToBoolean(cmd.Parameters["@ReverseOrder"].Value);
                cn.Close();

                if (reverseOrder)
                    lstIDs.Reverse();

                return new BlockPagingID(lstIDs, totalRecords);
            }
        }

        /// <summary>
        /// 创建更新ShareThread
        /// </summary>
        public override CreateUpdateShareThreadStatuses CreateUpdateShareThread(ShareThread thread, DataProviderAction action)
        {
            // Creates or updates a shared item and returns the status the procedure reports; on
            // Create the new ThreadID is copied onto thread from the output parameter.
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_ShareThread_CreateUpdate", cn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)action;
                // @ThreadID is an output for Create and an input for Update; for other actions it
                // is not bound, and the read-back below ends in the empty catch.
                if (action == DataProviderAction.Create)
                    cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Direction = ParameterDirection.Output;
                if (action == DataProviderAction.Update)
                    cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Value = thread.ThreadID;

                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = thread.UserID;
                cmd.Parameters.Add("@URL", SqlDbType.NVarChar, 512).Value = thread.URL;
                cmd.Parameters.Add("@URLSalt", SqlDbType.NVarChar, 16).Value = thread.URLSalt;
                cmd.Parameters.Add("@Subject", SqlDbType.NVarChar, 256).Value = thread.Subject;
                // Body goes as NText while Subject and URL are bounded NVarChar; URLSalt is bound
                // with the same 16-character size that UrlSaltIsExist uses for its lookup.
                cmd.Parameters.Add("@Body", SqlDbType.NText).Value = thread.Body;
                cmd.Parameters.Add("@Author", SqlDbType.NVarChar, 64).Value = thread.Author;
                cmd.Parameters.Add("@ThumbnailUrl", SqlDbType.NVarChar, 512).Value = thread.ThumbnailUrl;
                cmd.Parameters.Add("@SiteCategoryID", SqlDbType.Int).Value = thread.SiteCategoryID;
                cmd.Parameters.Add("@ApplicationID", SqlDbType.Int).Value = thread.ApplicationID;

                cmd.Parameters.Add("@AuditingStatus", SqlDbType.Int).Value = (int)thread.AuditingStatus;
                cmd.Parameters.Add("@PrivacyStatus", SqlDbType.Int).Value = (int)thread.PrivacyStatus;
                cmd.Parameters.Add("@BackerCount", SqlDbType.Int).Value = thread.BackerCount;
                cmd.Parameters.Add("@DissenterCount", SqlDbType.Int).Value = thread.DissenterCount;
                cmd.Parameters.Add("@MediaType", SqlDbType.Int).Value = (Int32)thread.MediaType;

                SerializerData serializerData = thread.GetSerializerData();
                cmd.Parameters.Add("@PropertyNames", SqlDbType.NText).Value = serializerData.Keys;
                cmd.Parameters.Add("@PropertyValues", SqlDbType.NText).Value = serializerData.Values;

                cn.Open();

                CreateUpdateShareThreadStatuses status = CreateUpdateShareThreadStatuses.UnknownFailure;
                // The status is the first column of the first row the procedure returns, unboxed
                // straight into CreateUpdateShareThreadStatuses, so the procedure has to select an
                // integer value for the cast to succeed.
                status = (CreateUpdateShareThreadStatuses)cmd.ExecuteScalar();

                cn.Close();

                // Runs after the status is known; a missing or DBNull @ThreadID leaves
                // thread.ThreadID untouched and the status is still returned. DateCreated is set
                // from the local clock either way.
                try
                {
                    thread.DateCreated = System.DateTime.Now;
                    thread.ThreadID = System.Convert.ToInt32(cmd.Parameters["@ThreadID"].Value);
                }
                catch
                {
                }

                return status;
            }
        }

        /// <summary>
        /// Removes one shared item by ThreadID through spb_ShareThread_Delete in a single call; no
        /// result is read.
        /// </summary>
        public override void DeleteShareThread(int threadID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_ShareThread_Delete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Value = threadID;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        /// <summary>
        /// Applies one auditing status to many threads, one round trip per ID on a single open
        /// connection. The calls are not wrapped in a transaction, so an exception partway leaves
        /// the earlier IDs updated; an empty list opens and closes the connection without any call.
        /// </summary>
        public override void UpdateShareThreadAuditingStatus(List<int> threadIDs, AuditingStatuses auditingStatus)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_ShareThread_UpdateAuditingStatus", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                // @ThreadID is declared once without a value and refilled for each ID in the loop,
                // so the same command object serves every call while @AuditingStatus stays fixed.
                cmd.Parameters.Add("@ThreadID", SqlDbType.Int);
                cmd.Parameters.Add("@AuditingStatus", SqlDbType.Int).Value = (int)auditingStatus;

                cn.Open();

                foreach (int threadID in threadIDs)
                {
                    cmd.Parameters["@ThreadID"].Value = threadID;
                    cmd.ExecuteNonQuery();
                }

                cn.Close();
            }
        }

        /// <summary>
        /// Returns up to maxRecords ThreadIDs of shares whose PrivacyStatus equals 30, ranked by
        /// the chosen counter. It fetches a single block with no total count, through the NotIn
        /// paging procedure, which takes a full ORDER BY clause instead of one sort field.
        /// </summary>
        public override BlockPagingID GetThreadIDsSortBy(ShareThreadSortBy sortBy, int? siteCategoryID, MediaTypes? mediaType, int? applicationID, int maxRecords, AuditingStatusesForDisplay? auditingStatusForDisplay)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_Common_GetPagingRecordsWithNotIn", cn);
                cmd.CommandType = CommandType.StoredProcedure;

                StringBuilder sbFrom = new StringBuilder();
                StringBuilder sbWhere = new StringBuilder();

                sbFrom.Append("spb_ShareThreads S with (nolock)");
                sbWhere.Append(" S.PrivacyStatus=30 ");

                // Same auditing mapping as the user lists, but against S, because this query reads
                // spb_ShareThreads directly and needs no join.
                if (auditingStatusForDisplay != null)
                {
                    switch (auditingStatusForDisplay)
                    {
                        case AuditingStatusesForDisplay.Rejected:
                        case AuditingStatusesForDisplay.Approved:
                        case AuditingStatusesForDisplay.Waiting:
                        case AuditingStatusesForDisplay.Again:
                            sbWhere.AppendFormat(" and S.AuditingStatus={0} ", (int)auditingStatusForDisplay);
                            break;
                        case AuditingStatusesForDisplay.WaitingOrApproved:
                        case AuditingStatusesForDisplay.AgainOrApproved:
                            sbWhere.AppendFormat(" and S.AuditingStatus>{0} ", (int)auditingStatusForDisplay);
                            break;
                        default:
                            break;
                    }
                }

                // A positive category ID expands to itself plus the children SiteCategories
                // returns for the share application: category 4 with children 11 and 12 gives "
                // and S.SiteCategoryID in (4,11,12) ". A null or empty child list leaves just the
                // single ID.
                if (siteCategoryID.HasValue && siteCategoryID.Value > 0)
                {
                    List<SiteCategory> childList = SiteCategories.Instance(ApplicationIDs.Instance().Share()).GetAllChilds(siteCategoryID.Value, false);
                    StringBuilder siteCategoryIDList = new StringBuilder();
                    // The parent ID is written first and each child is prefixed with a comma, so
                    // the list never needs a trailing comma trimmed.
                    siteCategoryIDList.Append(siteCategoryID);

                    if (childList != null && childList.Count > 0)
                    {
                        foreach (SiteCategory item in childList)
                        {
                            siteCategoryIDList.AppendFormat(",{0}", item.CategoryID);
                        }
                    }

                    sbWhere.AppendFormat(" and S.SiteCategoryID in ({0}) ", siteCategoryIDList.ToString());
                }

                // Unlike the user-thread lists, mediaType and applicationID are independent here:
                // two positive values add both conditions.
                if (mediaType != null && (int)mediaType > 0)
                    sbWhere.AppendFormat(" and S.MediaType={0} ", (int)mediaType);

                if (applicationID != null && applicationID > 0)
                    sbWhere.AppendFormat(" and S.ApplicationID={0} ", applicationID.Value);

                string orderByClause;
                // Every option sorts descending on one column; DateCreated and any unlisted value
                // both sort by ThreadID, so no date column is used for ordering.
                switch (sortBy)
                {
                    case ShareThreadSortBy.BackerCount:
                        orderByClause = " S.BackerCount desc ";
                        break;
                    case ShareThreadSortBy.CommentCount:
                        orderByClause = " S.CommentCount desc ";
                        break;
                    case ShareThreadSortBy.DateCreated:
                        orderByClause = " S.ThreadID desc";
                        break;
                    case ShareThreadSortBy.DayHitTimes:
                        orderByClause = " S.DayHitTimes desc ";
                        break;
                    case ShareThreadSortBy.DayUserCount:
                        orderByClause = " S.DayUserCount desc ";
                        break;
                    case ShareThreadSortBy.DissenterCount:
                        orderByClause = " S.DissenterCount desc ";
                        break;
                    case ShareThreadSortBy.HitTimes:
                        orderByClause = " S.HitTimes desc ";
                        break;
                    case ShareThreadSortBy.UserCount:
                        orderByClause = " S.UserCount desc ";
                        break;
                    case ShareThreadSortBy.StageHitTimes:
                        orderByClause = " S.StageHitTimes desc ";
                        break;
                    case ShareThreadSortBy.StageUserCount:
                        orderByClause = " S.StageUserCount desc ";
                        break;
                    default:
                        orderByClause = " S.ThreadID desc ";
                        break;
                }

                // PageIndex 0 with PageSize equal to maxRecords asks for exactly one block: the
                // first maxRecords rows in the chosen order.
                cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = (0);
                cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = maxRecords;
                cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = sbFrom.ToString();
                cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "S.ThreadID";
                cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = sbWhere.ToString();
                cmd.Parameters.Add("@OrderByClause", SqlDbType.VarChar, 256).Value = orderByClause;
                cmd.Parameters.Add("@UniqueField", SqlDbType.VarChar, 512).Value = "S.ThreadID";
                // With ReturnRecordCount false no total is requested, and the BlockPagingID below
                // is built from the IDs alone.
                cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = false;
                cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;

                List<int> lstIDs = new List<int>();
                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        lstIDs.Add(Convert.ToInt32(dr["ThreadID"]));
                    }
                    dr.Close();
                }
                cn.Close();

                return new BlockPagingID(lstIDs);
            }
        }

        /// <summary>
        /// Returns up to maxRecords distinct ThreadIDs of user shares, optionally narrowed by tag,
        /// privacy and auditing status, highest ThreadID first, in one block without a total.
        /// </summary>
        public override BlockPagingID GetThreadIDsByTagName(string tagName, int maxRecords, PrivacyStatusesForDisplay? privacyStatusForDisplay, AuditingStatusesForDisplay? auditingStatusForDisplay)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_Common_GetPagingRecordsWithNotIn", cn);
                cmd.CommandType = CommandType.StoredProcedure;

                StringBuilder sbFrom = new StringBuilder();
                StringBuilder sbWhere = new StringBuilder();

                sbFrom.AppendFormat("{0}.spb_UserShareThreads T with (nolock)", databaseOwner);

                // The lifted "> 0" test is false for null, so null and any value at or below zero
                // skip the privacy filter; the cases then map values the same way as in
                // GetUserThreadIDs.
                if (privacyStatusForDisplay != null && privacyStatusForDisplay > 0)
                {
                    switch (privacyStatusForDisplay.Value)
                    {
                        case PrivacyStatusesForDisplay.NeedPassword:
                        case PrivacyStatusesForDisplay.Privacy:
                        case PrivacyStatusesForDisplay.OnlyFriend:
                        case PrivacyStatusesForDisplay.Public:
                            sbWhere.AppendFormat(" and T.PrivacyStatus={0} ", (int)privacyStatusForDisplay.Value);
                            break;
                        case PrivacyStatusesForDisplay.OnlyFriend_GreaterThanOrEqual:
                        case PrivacyStatusesForDisplay.NeedPassword_GreaterThanOrEqual:
                            sbWhere.AppendFormat(" and T.PrivacyStatus > {0} ", (int)privacyStatusForDisplay.Value);
                            break;
                        default:
                            break;
                    }
                }

                // spb_ShareThreads is joined only when a positive auditing status is given, since
                // only that filter reads from S.
                if (auditingStatusForDisplay != null && auditingStatusForDisplay > 0)
                {
                    sbFrom.AppendFormat(" inner join {0}.spb_ShareThreads S with (nolock) on T.ThreadID = S.ThreadID ", databaseOwner);

                    switch (auditingStatusForDisplay)
                    {
                        case AuditingStatusesForDisplay.Rejected:
                        case AuditingStatusesForDisplay.Approved:
                        case AuditingStatusesForDisplay.Waiting:
                        case AuditingStatusesForDisplay.Again:
                            sbWhere.AppendFormat(" and S.AuditingStatus={0} ", (int)auditingStatusForDisplay);
                            break;
                        case AuditingStatusesForDisplay.WaitingOrApproved:
                        case AuditingStatusesForDisplay.AgainOrApproved:
                            sbWhere.AppendFormat(" and S.AuditingStatus>{0} ", (int)auditingStatusForDisplay);
                            break;
                        default:
                            break;
                    }
                }

                // Tag join and condition as in GetUserThreadIDs, keyed on T.UserThreadID because T
                // is the per-user share table in this query.
                if (!string.IsNullOrEmpty(tagName))
                {
                    sbFrom.AppendFormat(" inner join spb_UserShareThreadsInUserTags I on I.ItemID=T.UserThreadID");
                    sbWhere.AppendFormat(" and I.TagName = N'{0}' ", EscapeSqlLiteral(tagName));
                }

                // Every condition above starts with " and ", so removing five characters strips
                // that prefix from the first one: " and I.TagName = N'news' " becomes "I.TagName =
                // N'news' ". With no filters the WHERE text stays empty.
                if (sbWhere.Length > 0)
                    sbWhere.Remove(0, 5);

                cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = 0;
                cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = maxRecords;
                cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = sbFrom.ToString();
                cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "T.ThreadID";
                cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = sbWhere.ToString();
                cmd.Parameters.Add("@OrderByClause", SqlDbType.VarChar, 256).Value = " T.ThreadID desc ";
                // The procedure gets T.UserThreadID as the unique field while T.ThreadID is what
                // gets selected, so one ThreadID can come back once per user share of the same
                // item.
                cmd.Parameters.Add("@UniqueField", SqlDbType.VarChar, 512).Value = "T.UserThreadID";
                cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = false;
                cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;

                List<int> lstIDs = new List<int>();
                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        lstIDs.Add(Convert.ToInt32(dr["ThreadID"]));
                    }
                    dr.Close();
                }
                cn.Close();

                // Distinct removes those repeats, so the result can hold fewer than maxRecords IDs
                // even when more distinct items exist.
                return new BlockPagingID(lstIDs.Distinct<int>().ToList<int>());
            }
        }

        /// <summary>
        /// Admin listing of shared items by ThreadID, highest first, filtered by auditing status, a
        /// subject keyword and an author; it reads through the writable connection string and
        /// shifts pageIndex down by one as the other paging calls do.
        /// </summary>
        public override BlockPagingID GetThreadIDsForAdmin(int maxRecords, int pageSize, int pageIndex, AuditingStatusesForDisplay? auditingStatusForDisplay, int userID, string subjectKeywords)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_Common_GetPagingRecords", cn);
                cmd.CommandType = CommandType.StoredProcedure;

                StringBuilder sbFrom = new StringBuilder();
                StringBuilder sbWhere = new StringBuilder();

                sbFrom.Append(databaseOwner + ".spb_ShareThreads S with (nolock)");

                if (auditingStatusForDisplay != null)
                {
                    switch (auditingStatusForDisplay)
                    {
                        case AuditingStatusesForDisplay.Rejected:
                        case AuditingStatusesForDisplay.Approved:
                        case AuditingStatusesForDisplay.Waiting:
                        case AuditingStatusesForDisplay.Again:
                            sbWhere.AppendFormat(" and S.AuditingStatus={0}", (int)auditingStatusForDisplay);
                            break;
                        case AuditingStatusesForDisplay.WaitingOrApproved:
                        case AuditingStatusesForDisplay.AgainOrApproved:
                            sbWhere.AppendFormat(" and S.AuditingStatus>{0}", (int)auditingStatusForDisplay);
                            break;
                        default:
                            break;
                    }
                }

                // The keyword goes inside a LIKE '%...%' pattern after its quotes are doubled, so
                // it's becomes '%it''s%' and matches any subject containing that text.
                if (!String.IsNullOrEmpty(subjectKeywords))
                    sbWhere.AppendFormat(" and S.Subject like '%{0}%'", subjectKeywords.Replace("'", "''"));
                // userID 0 or below means all authors.
                if (userID > 0)
                    sbWhere.AppendFormat(" and S.UserID = {0} ", userID);

                // Strips the leading " and " of the first condition: with only userID 12, " and
                // S.UserID = 12 " becomes "S.UserID = 12 ". With no filters the WHERE text stays
                // empty.
                if (sbWhere.Length > 0)
                    sbWhere.Remove(0, 5);

                cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = (pageIndex - 1);
                cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = sbFrom.ToString();
                cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "S.ThreadID";
                cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = sbWhere.ToString();
                cmd.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "S.ThreadID";
                cmd.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;
                cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                List<int> lstIDs = new List<int>();

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        lstIDs.Add(Convert.ToInt32(dr["ThreadID"]));
                    }
                }
                int totalRecords = System.Convert.ToInt32(cmd.Parameters["@TotalRecords"].Value);
                bool reverseOrder = System.Convert.ToBoolean(cmd.Parameters["@ReverseOrder"].Value);
                cn.Close();

                if (reverseOrder)
                    lstIDs.Reverse();

                return new BlockPagingID(lstIDs, totalRecords);
            }
        }

        /// <summary>
        /// 说明：判断url salt是否存储（用判断方法确保唯一性）
        /// 参数:shareThreadUrlSalt_经了URL分享ID处理后的字符串。
        /// ThreadID_相同URL分享ID的ThreadID。
        /// 返回值:布尔值,包含URL分享ID的ThreadID。
        /// </summary>
        public override bool UrlSaltIsExist(string shareThreadUrlSalt, out int threadID)
        {
            // Checks whether a URL salt is already stored. The boolean comes from the procedure's
            // scalar result, and the matching ThreadID, if any, from the @ThreadID output
            // parameter.
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_ShareThread_UrlSaltIsExist", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                //影响行（判断是否存在相同的URL分享ID的返回值。）
                cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Direction = ParameterDirection.Output;
                //参数包含URL分享ID的字符串。
                cmd.Parameters.Add("@URLSalt", SqlDbType.NVarChar, 16).Value = shareThreadUrlSalt;

                bool result = false;
                cn.Open();

                // Convert.ToBoolean turns a null scalar, as when no row is returned, into false; a
                // non-zero number becomes true.
                result = Convert.ToBoolean(cmd.ExecuteScalar());
                cn.Close();

                // threadID must be assigned before returning because it is an out parameter; it
                // stays 0 when the output value is DBNull or cannot be converted.
                threadID = 0;
                try
                {
                    threadID = System.Convert.ToInt32(cmd.Parameters["@ThreadID"].Value);
                }
                catch
                {
                }
                return result;
            }
        }
        #endregion

        #region ShareComment Related
        /// <summary>
        /// Inserts a comment and copies the new CommentID from the output parameter back onto the
        /// object. ParentID, ThreadID, UserThreadID and OwnerUserID are sent as given, so the
        /// caller fills them before calling.
        /// </summary>
        public override void CreateComment(ShareComment comment)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_ShareComment_Create", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@CommentID", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@ParentID", SqlDbType.Int).Value = comment.ParentID;

                cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Value = comment.ThreadID;
                cmd.Parameters.Add("@UserThreadID", SqlDbType.Int).Value = comment.UserThreadID;
                cmd.Parameters.Add("@OwnerUserID", SqlDbType.Int).Value = comment.OwnerUserID;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = comment.UserID;

                cmd.Parameters.Add("@Author", SqlDbType.NVarChar, 64).Value = comment.Author;
                cmd.Parameters.Add("@Body", SqlDbType.NVarChar, 2000).Value = comment.Body;
                cmd.Parameters.Add("@AuditingStatus", SqlDbType.Int).Value = (int)comment.AuditingStatus;
                cmd.Parameters.Add("@UserHostAddress", SqlDbType.NVarChar, 64).Value = comment.UserHostAddress;

                SerializerData serializerData = comment.GetSerializerData();
                cmd.Parameters.Add("@PropertyNames", SqlDbType.NText).Value = serializerData.Keys;
                cmd.Parameters.Add("@PropertyValues", SqlDbType.NText).Value = serializerData.Values;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();

                // Same read-back as for threads: DateCreated comes from the local clock, and a
                // DBNull CommentID is ignored, leaving the property as it was.
                try
                {
                    comment.DateCreated = System.DateTime.Now;
                    comment.CommentID = System.Convert.ToInt32(cmd.Parameters["@CommentID"].Value);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Same per-ID loop as UpdateShareThreadAuditingStatus over comment IDs: one call per ID on
        /// one open connection, with no transaction around them.
        /// </summary>
        public override void UpdateCommentAuditingStatus(List<int> commentIDs, AuditingStatuses auditingStatus)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_ShareComment_UpdateAuditingStatus", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@CommentID", SqlDbType.Int);
                cmd.Parameters.Add("@AuditingStatus", SqlDbType.Int).Value = (int)auditingStatus;

                cn.Open();

                foreach (int commentID in commentIDs)
                {
                    cmd.Parameters["@CommentID"].Value = commentID;
                    cmd.ExecuteNonQuery();
                }

                cn.Close();
            }
        }

        /// <summary>
        /// Deletes one comment; the caller supplies the comment's ThreadID and UserThreadID along
        /// with its ID, and the procedure receives all three.
        /// </summary>
        public override void DeleteComment(int commentID, int threadID, int? userThreadID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_ShareComment_Delete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = commentID;
                cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Value = threadID;
                cmd.Parameters.Add("@UserThreadID", SqlDbType.Int).Value = userThreadID;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        /// <summary>
        /// Reads a single comment through the writable connection string; returns null when no row
        /// comes back.
        /// </summary>
        public override ShareComment GetShareComment(int commentID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_ShareComment_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = commentID;

                ShareComment comment = null;
                cn.Open();

                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    if (dr.Read())
                    {
                        comment = ShareDataProvider.PoplateShareCommentFromIDataReade(dr);
                    }
                }

                cn.Close();
                return comment;
            }
        }

        /// <summary>
        /// Admin paging of comment IDs, highest CommentID first, filtered by author, auditing
        /// status and a body keyword, read through the writable connection string.
        /// </summary>
        public override BlockPagingID GetShareCommentIDsForAdmin(int maxRecords, int pageSize, int pageIndex, AuditingStatusesForDisplay? auditingStatusForDisplay, int userID, string bodyKeywords)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_Common_GetPagingRecords", cn);
                cmd.CommandType = CommandType.StoredProcedure;

                StringBuilder sbFrom = new StringBuilder();
                StringBuilder sbWhere = new StringBuilder();

                sbFrom.Append(databaseOwner + ".spb_ShareComments C with (nolock)");

                if (userID > 0)
                    sbWhere.AppendFormat(" and C.UserID={0}", userID);

                if (auditingStatusForDisplay != null)
                {
                    switch (auditingStatusForDisplay)
                    {
                        case AuditingStatusesForDisplay.Rejected:
                        case AuditingStatusesForDisplay.Approved:
                        case AuditingStatusesForDisplay.Waiting:
                        case AuditingStatusesForDisplay.Again:
                            sbWhere.AppendFormat(" and C.AuditingStatus={0}", (int)auditingStatusForDisplay);
                            break;
                        case AuditingStatusesForDisplay.WaitingOrApproved:
                        case AuditingStatusesForDisplay.AgainOrApproved:
                            sbWhere.AppendFormat(" and C.AuditingStatus>{0}", (int)auditingStatusForDisplay);
                            break;
                        default:
                            break;
                    }
                }

                // The body keyword is escaped and placed in an N'%...%' pattern, so it is matched
                // as Unicode text anywhere in the body.
                if (!string.IsNullOrEmpty(bodyKeywords))
                    sbWhere.AppendFormat(" and C.Body like N'%{0}%'", EscapeSqlLiteral(bodyKeywords));

                // Every condition here starts with " and ", so dropping five characters repairs
                // the first: " and C.UserID=3" becomes "C.UserID=3".
                if (sbWhere.Length > 0)
                    sbWhere.Remove(0, 5);

                cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = (pageIndex - 1);
                cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = sbFrom.ToString();
                cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "C.CommentID";
                cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = sbWhere.ToString();
                cmd.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "C.CommentID";
                cmd.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;
                cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                List<int> lstIDs = new List<int>();

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        lstIDs.Add(Convert.ToInt32(dr["CommentID"]));
                    }
                }

                int totalRecords = System.Convert.ToInt32(cmd.Parameters["@TotalRecords"].Value);
                bool reverseOrder = System.Convert.ToBoolean(cmd.Parameters["@ReverseOrder"].Value);
                cn.Close();

                if (reverseOrder)
                    lstIDs.Reverse();

                return new BlockPagingID(lstIDs, totalRecords);
            }
        }

        /// <summary>
        /// Pages the comment IDs of one item, optionally of one user's share of it, highest first.
        /// A threadID of 0 or below, and a null or non-positive userThreadID, each mean no filter
        /// on that column.
        /// </summary>
        public override BlockPagingID GetShareCommentIDsOfThread(int threadID, int? userThreadID, AuditingStatusesForDisplay? auditingStatusForDisplay, int maxRecords, int pageSize, int pageIndex)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_Common_GetPagingRecords", cn);
                cmd.CommandType = CommandType.StoredProcedure;

                StringBuilder sbFrom = new StringBuilder();
                StringBuilder sbWhere = new StringBuilder();

                sbFrom.Append(databaseOwner + ".spb_ShareComments C with (nolock)");

                if (threadID > 0)
                    sbWhere.AppendFormat(" and C.ThreadID={0} ", threadID);

                if (userThreadID != null && userThreadID > 0)
                    sbWhere.AppendFormat(" and C.UserThreadID={0} ", userThreadID.Value);

                if (auditingStatusForDisplay != null)
                {
                    switch (auditingStatusForDisplay)
                    {
                        case AuditingStatusesForDisplay.Rejected:
                        case AuditingStatusesForDisplay.Approved:
                        case AuditingStatusesForDisplay.Waiting:
                        case AuditingStatusesForDisplay.Again:
                            sbWhere.AppendFormat(" and C.AuditingStatus={0} ", (int)auditingStatusForDisplay);
                            break;
                        case AuditingStatusesForDisplay.WaitingOrApproved:
                        case AuditingStatusesForDisplay.AgainOrApproved:
                            sbWhere.AppendFormat(" and C.AuditingStatus>{0} ", (int)auditingStatusForDisplay);
                            break;
                        default:
                            break;
                    }
                }

                // Strips the " and " prefix from the first condition; when no filter was added,
                // the WHERE text is passed empty.
                if (sbWhere.Length > 0)
                    sbWhere.Remove(0, 5);

                cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = (pageIndex - 1);
                cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = sbFrom.ToString();
                cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "C.CommentID";
                cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = sbWhere.ToString();
                cmd.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "C.CommentID";
                cmd.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;
                cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                List<int> lstIDs = new List<int>();
                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        lstIDs.Add(Convert.ToInt32(dr["CommentID"]));
                    }
                }

                int totalRecords = System.Convert.ToInt32(cmd.Parameters["@TotalRecords"].Value);
                bool reverseOrder = System.Convert.ToBoolean(cmd.Parameters["@ReverseOrder"].Value);
                cn.Close();

                // A block read from the far end comes back ascending; reversing restores the
                // descending CommentID order, as the thread and admin lists do.
                if (reverseOrder)
                    lstIDs.Reverse();

                return new BlockPagingID(lstIDs, totalRecords);
            }
        }

        /// <summary>
        /// 得到所有评论(注：我的主页显示)
        /// </summary>
        /// <param name="ownerUserID"></param>
        /// <param name="auditingStatusForDisplay"></param>
        /// <param name="maxRecords"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public override BlockPagingID GetShareCommentIDs(int ownerUserID, AuditingStatusesForDisplay? auditingStatusForDisplay, int maxRecords, int pageSize, int pageIndex)
        {
            // Pages comments by OwnerUserID, the column CreateComment fills from
            // comment.OwnerUserID, rather than by the comment's own UserID.
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_Common_GetPagingRecords", cn);
                cmd.CommandType = CommandType.StoredProcedure;

                StringBuilder sbFrom = new StringBuilder();
                StringBuilder sbWhere = new StringBuilder();

                sbFrom.Append(databaseOwner + ".spb_ShareComments C with (nolock)");
                // The owner condition opens the WHERE text without "and", so nothing needs
                // stripping afterwards.
                sbWhere.AppendFormat(" C.OwnerUserID={0} ", ownerUserID);

                if (auditingStatusForDisplay != null)
                {
                    switch (auditingStatusForDisplay)
                    {
                        case AuditingStatusesForDisplay.Rejected:
                        case AuditingStatusesForDisplay.Approved:
                        case AuditingStatusesForDisplay.Waiting:
                        case AuditingStatusesForDisplay.Again:
                            sbWhere.AppendFormat(" and C.AuditingStatus={0} ", (int)auditingStatusForDisplay);
                            break;
                        case AuditingStatusesForDisplay.WaitingOrApproved:
                        case AuditingStatusesForDisplay.AgainOrApproved:
                            sbWhere.AppendFormat(" and C.AuditingStatus>{0} ", (int)auditingStatusForDisplay);
                            break;
                        default:
                            break;
                    }
                }

                cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = (pageIndex - 1);
                cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = sbFrom.ToString();
                cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "C.CommentID";
                cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = sbWhere.ToString();
                cmd.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "C.CommentID";
                cmd.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;
                cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                List<int> lstIDs = new List<int>();

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        lstIDs.Add(Convert.ToInt32(dr["CommentID"]));
                    }
                }
                int totalRecords = System.Convert.ToInt32(cmd.Parameters["@TotalRecords"].Value);
                bool reverseOrder = System.Convert.ToBoolean(cmd.Parameters["@ReverseOrder"].Value);
                cn.Close();

                // When the procedure pages from the far end, the ascending block is put back into
                // descending CommentID order.
                if (reverseOrder)
                    lstIDs.Reverse();

                return new BlockPagingID(lstIDs, totalRecords);
            }
        }
        #endregion

        /// <summary>
        /// Sends buffered view counts: each dictionary entry pairs an item ID with a web view count
        /// for spb_ShareThreadView_Add, one call per entry on one open connection. An empty
        /// dictionary results in no calls.
        /// </summary>
        public override void SaveShareThreadCounterQueue(Dictionary<int, int> webViewCounts)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_ShareThreadView_Add", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@ItemID", SqlDbType.Int);
                cmd.Parameters.Add("@WebViewCount", SqlDbType.Int);

                cn.Open();

                foreach (var item in webViewCounts)
                {
                    cmd.Parameters["@ItemID"].Value = item.Key;
                    cmd.Parameters["@WebViewCount"].Value = item.Value;
                    cmd.ExecuteNonQuery();
                }

                cn.Close();
            }
        }

        /// <summary>
        /// Runs one procedure with the user ID and the user name that receives the reassigned
        /// content; no result is read.
        /// </summary>
        public override void DeleteUserAndReassignContent(int userID, string reassignUserName)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                //删除掉用户的所有评论和Share,点击，指定的用户，默认为system
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_Share_DeleteUserAndReassignContent", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;
                cmd.Parameters.Add("@ReassignUserName", SqlDbType.NVarChar, 64).Value = reassignUserName;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        /// <summary>
        /// Runs the share statistics procedure once, with no parameters and no result.
        /// </summary>
        public override void ExecuteStatistics()
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_Task_Share_Statistics", cn);
                cmd.CommandType = CommandType.StoredProcedure;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        /// <summary>
        /// 根据threadID取得个人分享数据的ID集合
        /// </summary>
        /// <param name="threadID"></param>
        /// <returns></returns>
        public override IList<int> GetUserThreadIDsByThreadID(int threadID)
        {

            // Lists the UserThreadIDs of every per-user share of one item, read from the read-only
            // database.
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_UserShareThreads_GetByThreadID", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Value = threadID;

                cn.Open();

                IList<int> ids = new List<int>();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        int userThreadID = 0;
                        // The value is parsed from its string form, so DBNull (an empty string) or
                        // non-numeric text yields 0, and only IDs above zero are kept.
                        int.TryParse(Convert.ToString(dr["UserThreadID"]), out userThreadID);
                        if (userThreadID > 0) { ids.Add(userThreadID); }
                    }
                }
                cmd.Clone();
                cn.Close();

                return ids;
            }
        }

        /// <summary>
        /// 根据用户ID取得threadID和userThreadID的集合
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public override Dictionary<int, int> GetThreadID2UserThreadIDDictionaryOfUser(int userID)
        {
            // Builds a ThreadID-to-UserThreadID map of one user's shares, read through the
            // writable connection string.
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_UserShareThreads_GetByUserID", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;

                cn.Open();

                Dictionary<int, int> KVs = new Dictionary<int, int>();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        int threadID = 0;
                        int.TryParse(Convert.ToString(dr["ThreadID"]), out threadID);

                        int userThreadID = 0;
                        int.TryParse(Convert.ToString(dr["UserThreadID"]), out userThreadID);

                        // Assignment through the indexer keeps the last UserThreadID when a
                        // ThreadID repeats, and an unparsable ThreadID lands on key 0 instead of
                        // throwing.
                        KVs[threadID] = userThreadID;
                    }
                }
                cmd.Clone();
                cn.Close();

                return KVs;
            }
        }

        /// <summary>
        /// Fetches the three moderation counters in one call; they are read from output parameters,
        /// so no reader is used.
        /// </summary>
        public override Dictionary<ShareManageableCounts, int> GetManageableCounts()
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_ShareManageableCounts_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@PendingThreadCount", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@AgainThreadCount", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@PendingCommentCount", SqlDbType.Int).Direction = ParameterDirection.Output;

                Dictionary<ShareManageableCounts, int> retKVs = new Dictionary<ShareManageableCounts, int>();

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();

                // Convert.ToInt32 throws on DBNull, so the procedure has to set each of the three
                // outputs for this call to succeed.
                retKVs[ShareManageableCounts.PendingThreadCount] = System.Convert.ToInt32(cmd.Parameters["@PendingThreadCount"].Value);
                retKVs[ShareManageableCounts.AgainThreadCount] = System.Convert.ToInt32(cmd.Parameters["@AgainThreadCount"].Value);
                retKVs[ShareManageableCounts.PendingCommentCount] = System.Convert.ToInt32(cmd.Parameters["@PendingCommentCount"].Value);

                return retKVs;
            }
        }
    }
}
