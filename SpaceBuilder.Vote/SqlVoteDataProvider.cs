/*
 * Maps the vote module's data operations onto SQL Server stored procedures through ADO.NET. It
 * covers threads, options, comments, vote records, per-user data, sections, view counters and
 * moderation counts. Writes and the admin listings use the writable connection string, most other
 * reads use the read-only one, and two listing methods let the caller choose. Listing methods
 * build FROM and WHERE fragments as text, strip the leading " and ", and pass them to a shared
 * paging procedure that returns one page of IDs or rows plus output parameters for the total count
 * and for whether the page came back reversed. Each public method opens its own connection inside
 * a using block, so no state is shared between calls beyond the three strings set in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;

using SpaceBuilder.Common;
using SpaceBuilder.Utils;

namespace SpaceBuilder.Vote
{
    public class SqlVoteDataProvider : VoteDataProvider
    {
        /// <summary>
        /// Prefix for every procedure and table name in this class, joined as databaseOwner + "." +
        /// name, so it has to match the schema that holds the spb_ objects. The constructor
        /// overwrites this default with whatever it is given.
        /// </summary>
        private string databaseOwner = "dbo";
        /// <summary>
        /// Connection string for every create, update and delete, and also for the admin listings,
        /// GetAllVoterIDs and the user and owner listings when readFromWriteDB is true.
        /// </summary>
        private string writableConnectionString = null;
        /// <summary>
        /// Connection string for the remaining reads: single-item gets, the public listings, the
        /// comment and record paging, user data, sections and the manageable counts.
        /// </summary>
        private string readOnlyConnectionString = null;

        /// <summary>
        /// Stores the three values as given, with no checks. If both connection strings are the
        /// same, all reads and writes go to one database.
        /// </summary>
        public SqlVoteDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
        {
            this.databaseOwner = databaseOwner;
            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
        }

        /// <summary>
        /// Returns an unopened connection, and every caller opens it right before executing. The
        /// connection is not pooled or cached here, so each call gets a new SqlConnection object
        /// that its using block disposes.
        /// </summary>
        private SqlConnection GetWritableConnection()
        {
            // Building a SqlConnection parses the connection string. Any exception from that step,
            // such as a malformed string, is replaced by an SPBException of the data-provider
            // type, and the original exception is dropped.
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
        /// Writes a keyword as the body of a T-SQL LIKE string literal:
        /// quotes are doubled and LIKE wildcard characters match literally.
        /// </summary>
        private static string EscapeLikeLiteral(string value)
        {
            // The "[" replacement runs first so that the brackets added by the later replacements
            // are not escaped again. Example: "50%_a'b[x]" becomes "50[%][_]a''b[[]x]". Callers
            // wrap the result in '%...%', so the keyword matches as a plain substring.
            return value.Replace("'", "''")
                .Replace("[", "[[]")
                .Replace("%", "[%]")
                .Replace("_", "[_]");
        }

        /// <summary>
        /// Appends the listing's privacy condition on T.PrivacyStatus. Null adds none; plain values
        /// filter on equality, the _GreaterThanOrEqual values on a strict ">" against their own
        /// number.
        /// </summary>
        private static void AppendPrivacyFilter(StringBuilder whereBuilder, PrivacyStatusesForDisplay? privacyStatusForDisplay)
        {
            // Unlike the inline copy in GetVoteThreadIDsSortBy, there is no Value > 0 guard here.
            // Every non-null value reaches the switch, and members not listed in it add nothing.
            if (privacyStatusForDisplay.HasValue)
            {
                switch (privacyStatusForDisplay)
                {
                    case PrivacyStatusesForDisplay.Privacy:
                    case PrivacyStatusesForDisplay.NeedPassword:
                    case PrivacyStatusesForDisplay.OnlyFriend:
                    case PrivacyStatusesForDisplay.Public:
                        whereBuilder.AppendFormat(" and T.PrivacyStatus={0}", (int)privacyStatusForDisplay.Value);
                        break;
                    case PrivacyStatusesForDisplay.NeedPassword_GreaterThanOrEqual:
                    case PrivacyStatusesForDisplay.OnlyFriend_GreaterThanOrEqual:
                        whereBuilder.AppendFormat(" and T.PrivacyStatus>{0}", (int)privacyStatusForDisplay.Value);
                        break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Read-only counterpart of GetWritableConnection, with the same unopened result and the
        /// same wrapping of construction errors into an SPBException.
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

        #region VoteThread methods

        /// <summary>
        /// 新增、更新与删除投票话题，action为其依据
        /// </summary>
        /// <param name="thread">待新增、更新或删除的投票</param>
        /// <param name="action">action指明了方法的查询条件
        /// 详见<see cref="DataProviderAction"/></param>
        /// <returns></returns>
        public override VoteThread CreateUpdateThread(VoteThread thread, DataProviderAction action)
        {
            // One procedure handles create, update and delete, and the @Action value selects the
            // branch. On Create, the new ID comes back through the @ThreadID output parameter and
            // is written onto the same thread object, which is also the return value.
            using (SqlConnection conn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_VoteThread_CreateUpdateDelete", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                // Update sends the existing ID. Create declares @ThreadID as an output for the
                // procedure to fill. Any other action adds no @ThreadID parameter at all, so the
                // procedure then sees its own default for it.
                if (action == DataProviderAction.Update)
                    cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Value = thread.ThreadID;
                else if (action == DataProviderAction.Create)
                    cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Direction = ParameterDirection.Output;

                cmd.Parameters.Add("@OwnerID", SqlDbType.Int).Value = thread.OwnerID;
                cmd.Parameters.Add("@PresentAreaID", SqlDbType.Int).Value = thread.PresentAreaID;
                cmd.Parameters.Add("@Owner", SqlDbType.NVarChar, 64).Value = thread.Owner;

                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = thread.UserID;
                cmd.Parameters.Add("@Author", SqlDbType.NVarChar, 64).Value = thread.Author;
                cmd.Parameters.Add("@Subject", SqlDbType.NVarChar, 64).Value = thread.Subject;

                cmd.Parameters.Add("@Body", SqlDbType.NVarChar, 512).Value = thread.Body;

                cmd.Parameters.Add("@AuditingStatus", SqlDbType.Int).Value = (int)thread.AuditingStatus;
                // The enum values are sent as their integer codes, so reordering or renumbering
                // AuditingStatuses, VoteStatuses or PrivacyStatuses changes what is stored.
                cmd.Parameters.Add("@VoteStaus", SqlDbType.Int).Value = (int)thread.VoteStaus;

                cmd.Parameters.Add("@IsMultiple", SqlDbType.Bit).Value = thread.IsMultiple;
                cmd.Parameters.Add("@MaxChooseCount", SqlDbType.Int).Value = thread.MaxChooseCount;
                cmd.Parameters.Add("@PrivacyStatus", SqlDbType.Int).Value = (int)thread.PrivacyStatus;
                cmd.Parameters.Add("@UserHostAddress", SqlDbType.NVarChar, 64).Value = thread.UserHostAddress;

                cmd.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = thread.EndDate;

                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)action;

                // Extra properties that have no column of their own go through as two NText
                // strings, one with the keys and one with the values, taken from the thread's
                // SerializerData.
                SerializerData serializerData = thread.GetSerializerData();

                cmd.Parameters.Add("@PropertyNames", SqlDbType.NText).Value = serializerData.Keys;
                cmd.Parameters.Add("@PropertyValues", SqlDbType.NText).Value = serializerData.Values;

                // CommandType.StoredProcedure with the owner prefix makes the command text a
                // procedure name, and the values travel as typed parameters rather than being
                // formatted into SQL text.
                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();

                // Output parameters can be read once ExecuteNonQuery has returned, even after the
                // connection is closed, because their values are already copied onto the parameter
                // objects.
                try
                {
                    if (action == DataProviderAction.Create)
                    {
                        // If the output is DBNull, Convert.ToInt32 throws InvalidCastException.
                        // The empty catch then swallows it, and the thread keeps its previous
                        // ThreadID and DateCreated with no error reaching the caller.
                        thread.ThreadID = Convert.ToInt32(cmd.Parameters["@ThreadID"].Value);
                        // DateCreated is taken from the application server's local clock, not read
                        // back from the database row.
                        thread.DateCreated = DateTime.Now;

                    }
                }
                catch
                {
                }
            }
            return thread;
        }

        /// <summary>
        /// 根据ThreadID删除投票
        /// </summary>
        /// <param name="threadID"></param>
        public override void DeleteThread(int threadID)
        {
            // Reuses the create/update/delete procedure with the Delete action and only the ID.
            // None of the thread fields are sent, so every other parameter the procedure declares
            // falls back to its default.
            using (SqlConnection conn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_VoteThread_CreateUpdateDelete", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)DataProviderAction.Delete;
                cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Value = threadID;

                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        /// <summary>
        /// 将多个话题的审核状态设置为指定状态
        /// </summary>
        /// <param name="threadIDs">需要设置审核状态的话题编号列表</param>
        /// <param name="auditingStatus">要设置成的状态</param>
        public override void UpdateThreadAuditingStatus(List<int> threadIDs, AuditingStatuses auditingStatus)
        {
            // One command and one connection serve the whole list. Only the @ThreadID value
            // changes between executions, while @AuditingStatus stays the same.
            using (SqlConnection conn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_VoteThread_UpdateAuditingStatus", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                // Declared without a value here and filled in per ID inside the loop.
                cmd.Parameters.Add("@ThreadID", SqlDbType.Int);
                cmd.Parameters.Add("@AuditingStatus", SqlDbType.Int).Value = (int)auditingStatus;

                conn.Open();
                // An empty list opens and closes the connection without running the procedure. No
                // transaction wraps the loop, so an error on one ID leaves the IDs before it
                // updated and skips those after it.
                foreach (int threadID in threadIDs)
                {
                    cmd.Parameters["@ThreadID"].Value = threadID;
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
        }

        /// <summary>
        /// 增加投票话题参与人出数
        /// </summary>
        /// <param name="threadID">投票编号</param>
        public override void AddThreadVoterCount(int threadID)
        {
            // Hands the ID to a procedure that changes the thread's voter count. Nothing is
            // returned, so callers do not learn the new count.
            using (SqlConnection conn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_VoteThread_AddVoterCount", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Value = threadID;

                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        public override VoteThread GetThread(int threadID)
        {
            // Reads the thread from the first result set and its options from the second. If no
            // thread row comes back, the method returns null and never looks at the second result
            // set.
            using (SqlConnection conn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_VoteThread_Get", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Value = threadID;

                VoteThread thread = null;
                conn.Open();
                // CommandBehavior.CloseConnection closes the connection when the reader closes.
                // The explicit Close calls that follow then act on a connection that is already
                // closed, which SqlConnection treats as a no-op.
                using (SqlDataReader idr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    if (idr.Read())
                    {
                        thread = PopulateVoteThreadFromIDataReader(idr);
                        // NextResult moves to the option rows. If the procedure returns only one
                        // result set, the thread is returned with whatever VoteOptions it was
                        // populated with.
                        if (idr.NextResult())
                        {
                            while (idr.Read())
                            {
                                VoteOption option = PopulateVoteOptionFromIDataReader(idr);
                                // Options are keyed by OptionID, so a second row with the same ID
                                // replaces the first rather than adding an entry.
                                thread.VoteOptions[option.OptionID] = option;
                            }
                        }
                    }
                    idr.Close();
                }
                conn.Close();

                return thread;
            }
        }

        /// <summary>
        /// 依据presentAreaID、ownerID、sortBy、voteStatus等条件获取一组投票ID
        /// 适用于首页投票列表获取
        /// </summary>
        /// <param name="presentAreaID">展现区编号</param>
        /// <param name="ownerID">所有者编号</param>
        /// <param name="sortBy">排序字段，字段定义详见VoteThreadSortBy</param>
        /// <param name="voteStatus">投票状态</param>
        /// <param name="privacyStatusForDisplay">要显示投票的隐私状态</param>
        /// <param name="auditingStatusForDisplay">要显示投票的审核状态</param>
        /// <param name="maxRecords"> 返回的最大记录数</param>
        /// <returns>返回一组符合条件的投票ID</returns>
        public override BlockPagingID GetVoteThreadIDsSortBy(
            int? presentAreaID, int? ownerID,
            VoteThreadSortBy sortBy, VoteStatuses? voteStatus,
            PrivacyStatusesForDisplay? privacyStatusForDisplay,
            AuditingStatusesForDisplay? auditingStatusForDisplay,
            int maxRecords)
        {
            // Feeds the homepage-style list. It uses the NotIn paging procedure with a full ORDER
            // BY clause, rather than the SortField and SortFieldIsDesc pair used by the other
            // listings, so it can sort by counters and not only by ID.
            using (SqlConnection conn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_Common_GetPagingRecordsWithNotIn", conn);
                cmd.CommandType = CommandType.StoredProcedure;


                StringBuilder fromBuilder = new StringBuilder();
                StringBuilder whereBuilder = new StringBuilder();
                // Every fragment refers to the table through the alias T. "with(nolock)" lets the
                // read proceed without waiting on row locks held by writers.
                fromBuilder.Append(databaseOwner + ".spb_VoteThreads T with(nolock)");

                // A null or non-positive ID adds no condition, so 0 means "all areas" or "all
                // owners" rather than matching ID 0.
                if (presentAreaID.HasValue && presentAreaID.Value > 0)
                    whereBuilder.AppendFormat(" and T.PresentAreaID = {0} ", presentAreaID.Value);
                if (ownerID.HasValue && ownerID.Value > 0)
                    whereBuilder.AppendFormat(" and T.OwnerID = {0} ", ownerID.Value);

                if (voteStatus.HasValue)
                    whereBuilder.AppendFormat(" and T.VoteStaus={0}", (int)voteStatus.Value);
                // The Value > 0 guard means enum members whose integer is zero or negative never
                // filter here. AppendPrivacyFilter has no such guard.
                if (privacyStatusForDisplay.HasValue && privacyStatusForDisplay.Value > 0)
                {
                    switch (privacyStatusForDisplay)
                    {
                        case PrivacyStatusesForDisplay.Privacy:
                        case PrivacyStatusesForDisplay.NeedPassword:
                        case PrivacyStatusesForDisplay.OnlyFriend:
                        case PrivacyStatusesForDisplay.Public:
                            whereBuilder.AppendFormat(" and T.PrivacyStatus={0}", (int)privacyStatusForDisplay.Value);
                            break;
                        case PrivacyStatusesForDisplay.NeedPassword_GreaterThanOrEqual:
                        case PrivacyStatusesForDisplay.OnlyFriend_GreaterThanOrEqual:
                            whereBuilder.AppendFormat(" and T.PrivacyStatus>{0}", (int)privacyStatusForDisplay.Value);
                            break;
                        default: break;
                    }
                }

                // Auditing filtering follows the same pattern as privacy: exact values use "=",
                // and the combined values (WaitingOrApproved, AgainOrApproved) a strict ">" on their own number.
                if (auditingStatusForDisplay.HasValue && auditingStatusForDisplay.Value > 0)
                {
                    switch (auditingStatusForDisplay)
                    {
                        case AuditingStatusesForDisplay.Rejected:
                        case AuditingStatusesForDisplay.Waiting:
                        case AuditingStatusesForDisplay.Again:
                        case AuditingStatusesForDisplay.Approved:
                            whereBuilder.AppendFormat(" and T.AuditingStatus = {0}", (int)auditingStatusForDisplay.Value);
                            break;
                        case AuditingStatusesForDisplay.WaitingOrApproved:
                        case AuditingStatusesForDisplay.AgainOrApproved:
                            whereBuilder.AppendFormat(" and T.AuditingStatus>{0}", (int)auditingStatusForDisplay.Value);
                            break;
                        default: break;
                    }
                }

                // Every option sorts descending. DateCreated and any unlisted value both order by
                // T.ThreadID desc, so newer IDs come first.
                string orderField = null;
                switch (sortBy)
                {
                    case VoteThreadSortBy.CommentCount: orderField = "T.CommentCount desc"; break;
                    case VoteThreadSortBy.DateCreated: orderField = "T.ThreadID desc"; break;
                    case VoteThreadSortBy.HitTimes: orderField = "T.HitTimes desc"; break;
                    case VoteThreadSortBy.VoterCount: orderField = "T.VoterCount desc"; break;
                    case VoteThreadSortBy.StageHitTimes: orderField = "T.StageHitTimes desc"; break;
                    default: orderField = "T.ThreadID desc"; break;
                }

                // Every fragment starts with " and " (5 characters), and this strips the first
                // one. Example: " and T.OwnerID = 7  and T.VoteStaus=1" becomes "T.OwnerID = 7
                // and T.VoteStaus=1". An empty builder is left alone and sends an empty WHERE
                // clause.
                if (whereBuilder.Length > 0)
                    whereBuilder.Remove(0, 5);

                // Page 0 with a page size of maxRecords asks for just the first maxRecords IDs in
                // sort order. Example: maxRecords 10 returns at most the top 10 thread IDs.
                cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = 0;
                cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = maxRecords;
                cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromBuilder.ToString();
                cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "T.ThreadID";
                cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = whereBuilder.ToString();
                cmd.Parameters.Add("@OrderByClause", SqlDbType.VarChar, 256).Value = orderField;
                cmd.Parameters.Add("@UniqueField", SqlDbType.VarChar, 512).Value = "T.ThreadID";
                // No total is requested. The @TotalRecords output is declared but never read, and
                // the result is built from the IDs alone.
                cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = false;
                cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;

                cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;

                List<int> threadIDs = new List<int>();
                conn.Open();
                using (SqlDataReader idr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (idr.Read())
                    {
                        // The column is read by the name "ThreadID", without the T alias, because
                        // that is how the procedure's result set names the selected T.ThreadID.
                        threadIDs.Add(Convert.ToInt32(idr["ThreadID"]));
                    }
                    idr.Close();
                }
                conn.Close();

                return new BlockPagingID(threadIDs);
            }
        }
        public override BlockPagingID GetVoteThreadIDsForAdmin(int? presentAreaID, int? ownerID, int? userID,
            string subjectKeywords, AuditingStatusesForDisplay? auditingStatusForDisplay,
            int maxRecords, int pageSize, int pageIndex)
        {
            // Admin thread search. It filters by area, owner, author, auditing state and a subject
            // keyword, pages with a 1-based pageIndex, and returns the IDs of one page together
            // with the total count.
            using (SqlConnection conn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_Common_GetPagingRecords", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                StringBuilder fromBuilder = new StringBuilder();
                StringBuilder whereBuilder = new StringBuilder();
                fromBuilder.AppendFormat("{0}.spb_VoteThreads T with (nolock)", databaseOwner);

                // These column names are unqualified, which works because the FROM clause holds
                // only the one table T. Adding a join here would need the T. prefix to avoid
                // ambiguous columns.
                if (presentAreaID.HasValue && presentAreaID.Value > 0)
                    whereBuilder.AppendFormat(" and PresentAreaID = {0} ", presentAreaID.Value);
                if (ownerID.HasValue && ownerID.Value > 0)
                    whereBuilder.AppendFormat(" and OwnerID = {0} ", ownerID.Value);
                if (userID.HasValue && userID.Value > 0)
                    whereBuilder.AppendFormat(" and UserID = {0} ", userID.Value);

                if (auditingStatusForDisplay.HasValue && auditingStatusForDisplay.Value > 0)
                {
                    switch (auditingStatusForDisplay)
                    {
                        case AuditingStatusesForDisplay.Rejected:
                        case AuditingStatusesForDisplay.Waiting:
                        case AuditingStatusesForDisplay.Again:
                        case AuditingStatusesForDisplay.Approved:
                            whereBuilder.AppendFormat(" and AuditingStatus={0} ", (int)auditingStatusForDisplay.Value);
                            break;
                        case AuditingStatusesForDisplay.WaitingOrApproved:
                        case AuditingStatusesForDisplay.AgainOrApproved:
                            whereBuilder.AppendFormat(" and AuditingStatus > {0} ", (int)auditingStatusForDisplay.Value);
                            break;
                        default: break;
                    }
                }

                // The keyword is escaped and then formatted into the SQL text as a literal.
                // Example: keyword "100%" becomes " and T.Subject like '%100[%]%'", which matches
                // subjects containing the text "100%".
                if (!string.IsNullOrEmpty(subjectKeywords))
                    whereBuilder.AppendFormat(" and T.Subject like '%{0}%'", EscapeLikeLiteral(subjectKeywords));

                if (whereBuilder.Length > 0)
                    whereBuilder.Remove(0, 5);

                // pageIndex is 1-based on the way in and 0-based for the procedure. Example:
                // pageIndex 3 with pageSize 20 sends @PageIndex 2, which is the third block of 20.
                cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex - 1;
                cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromBuilder.ToString();
                cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "T.ThreadID";
                cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = whereBuilder.ToString();

                // Sorting is fixed to ThreadID descending, so the newest threads come first
                // whatever the filters are.
                cmd.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "T.ThreadID";
                cmd.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;

                // Asking for the record count makes the procedure fill @TotalRecords. maxRecords
                // is passed along as a separate cap.
                cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;

                cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                List<int> threadIDs = new List<int>();
                conn.Open();
                using (SqlDataReader idr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (idr.Read())
                    {
                        threadIDs.Add(Convert.ToInt32(idr["ThreadID"]));
                    }
                    idr.Close();
                }
                // The output parameters are read only after the reader has closed, because
                // SqlClient does not fill output values until the data reader is closed.
                int totalRecords = Convert.ToInt32(cmd.Parameters["@TotalRecords"].Value);
                bool reverseOrder = Convert.ToBoolean(cmd.Parameters["@ReverseOrder"].Value);
                conn.Close();

                // When the procedure reports that it returned the page in reverse order, the list
                // is flipped back so callers receive it in the requested descending order.
                if (reverseOrder)
                    threadIDs.Reverse();

                return new BlockPagingID(threadIDs, totalRecords);
            }
        }

        /// <summary>
        /// 获取某用户的话题ID
        /// </summary>
        /// <param name="presentAreaID">展示区编号</param>
        /// <param name="userID">用户编号</param>
        /// <param name="scope">用户参与的投票范围</param>
        /// <param name="privacyStatusForDisplay">显示的隐私状态</param>
        /// <param name="auditingStatusForDisplay">显示的审核状态</param>
        /// <param name="readFromWriteDB">是否从主服务器读数据</param>
        /// <param name="maxRecords">最大记录数</param>
        /// <param name="pageSize">分页数</param>
        /// <param name="pageIndex">当前页</param>
        /// <returns></returns>
        public override BlockPagingID GetUserVoteThreadIDs(int? presentAreaID, int userID, VoteScopes? scope,
            PrivacyStatusesForDisplay? privacyStatusForDisplay, AuditingStatusesForDisplay? auditingStatusForDisplay,
            bool readFromWriteDB, int maxRecords, int pageSize, int pageIndex)
        {
            // readFromWriteDB picks the writable database, for example for a read that must see a
            // write the caller has just made. Otherwise the read-only connection is used.
            using (SqlConnection conn = readFromWriteDB ? GetWritableConnection() : GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_Common_GetPagingRecords", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                StringBuilder fromBuilder = new StringBuilder();
                StringBuilder whereBuilder = new StringBuilder();
                fromBuilder.AppendFormat("{0}.spb_VoteThreads T with (nolock)", databaseOwner);

                // The filters are added in the order auditing, privacy, area, then user. The order
                // does not matter to SQL, but each fragment must keep its leading " and " for the
                // strip further down to work.
                if (auditingStatusForDisplay.HasValue && auditingStatusForDisplay.Value > 0)
                {
                    switch (auditingStatusForDisplay)
                    {
                        case AuditingStatusesForDisplay.Rejected:
                        case AuditingStatusesForDisplay.Waiting:
                        case AuditingStatusesForDisplay.Again:
                        case AuditingStatusesForDisplay.Approved:
                            whereBuilder.AppendFormat(" and AuditingStatus={0}", (int)auditingStatusForDisplay.Value);
                            break;
                        case AuditingStatusesForDisplay.WaitingOrApproved:
                        case AuditingStatusesForDisplay.AgainOrApproved:
                            whereBuilder.AppendFormat(" and AuditingStatus>{0}", (int)auditingStatusForDisplay.Value);
                            break;
                        default: break;
                    }
                }

                // Privacy filtering goes through the shared helper, which has no Value > 0 guard,
                // unlike the inline switch in GetVoteThreadIDsSortBy.
                AppendPrivacyFilter(whereBuilder, privacyStatusForDisplay);

                // presentAreaID is passed as the nullable itself, and formatting a nullable that
                // has a value prints that number, so the text matches the Value form used
                // elsewhere.
                if (presentAreaID.HasValue && presentAreaID.Value > 0)
                    whereBuilder.AppendFormat(" and T.PresentAreaID = {0} ", presentAreaID);
                // When userID is zero or negative, no join and no user condition are added and
                // scope is ignored, so the list covers all threads that pass the other filters.
                if (userID > 0)
                {
                    switch (scope)
                    {
                        case VoteScopes.myJoined:
                            // myJoined: threads in which the user has vote records, found by
                            // joining spb_VoteRecords on ThreadID and filtering on the record's
                            // UserID.
                            fromBuilder.AppendFormat(" inner join {0}.spb_VoteRecords R with (nolock) on T.ThreadID = R.ThreadID ", databaseOwner);
                            whereBuilder.AppendFormat(" and R.UserID = {0} ", userID);
                            break;
                        case VoteScopes.myFriend:
                            // myFriend: threads whose author's friend rows list this user as
                            // FriendUserID, found by joining spb_Friends on the author's UserID.
                            fromBuilder.AppendFormat(" inner join {0}.spb_Friends F with (nolock) on F.UserID = T.UserID ", databaseOwner);
                            whereBuilder.AppendFormat(" and F.FriendUserID = {0} ", userID);
                            break;
                        // A null scope, or any scope other than the two joins, lists threads the
                        // user wrote.
                        default:
                            whereBuilder.AppendFormat(" and T.UserID = {0} ", userID);
                            break;
                    }
                }
                if (whereBuilder.Length > 0)
                    whereBuilder.Remove(0, 5);

                cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex - 1;
                cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromBuilder.ToString();
                cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "T.ThreadID";
                cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = whereBuilder.ToString();

                cmd.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "T.ThreadID";
                cmd.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;

                cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;

                cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                List<int> threadIDs = new List<int>();
                conn.Open();
                int totalRecords = 0;
                using (SqlDataReader idr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (idr.Read())
                    {
                        threadIDs.Add(Convert.ToInt32(idr["ThreadID"]));
                    }
                    idr.Close();
                    // This read happens after idr.Close() and so follows the same rule as in the
                    // admin listing: output parameters are filled only once the reader is closed.
                    totalRecords = Convert.ToInt32(cmd.Parameters["@TotalRecords"].Value);
                    bool reverseOrder = Convert.ToBoolean(cmd.Parameters["@ReverseOrder"].Value);

                    if (reverseOrder)
                        threadIDs.Reverse();
                }
                conn.Close();

                return new BlockPagingID(threadIDs, totalRecords);
            }
        }

        public override BlockPagingID GetOwnerVoteThreadIDs(int presentAreaID, int ownerID,
            PrivacyStatusesForDisplay? privacyStatusForDisplay, AuditingStatusesForDisplay? auditingStatusForDisplay,
            bool readFromWriteDB, int maxRecords, int pageSize, int pageIndex)
        {
            // Lists the threads shown in one owner's space within a present area, with the same
            // auditing, privacy, paging and reverse-order handling as GetUserVoteThreadIDs.
            using (SqlConnection conn = readFromWriteDB ? GetWritableConnection() : GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_Common_GetPagingRecords", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                StringBuilder fromBuilder = new StringBuilder();
                StringBuilder whereBuilder = new StringBuilder();
                fromBuilder.AppendFormat("{0}.spb_VoteThreads T with (nolock)", databaseOwner);

                if (auditingStatusForDisplay.HasValue && auditingStatusForDisplay.Value > 0)
                {
                    switch (auditingStatusForDisplay)
                    {
                        case AuditingStatusesForDisplay.Rejected:
                        case AuditingStatusesForDisplay.Waiting:
                        case AuditingStatusesForDisplay.Again:
                        case AuditingStatusesForDisplay.Approved:
                            whereBuilder.AppendFormat(" and AuditingStatus={0}", (int)auditingStatusForDisplay.Value);
                            break;
                        case AuditingStatusesForDisplay.WaitingOrApproved:
                        case AuditingStatusesForDisplay.AgainOrApproved:
                            whereBuilder.AppendFormat(" and AuditingStatus>{0}", (int)auditingStatusForDisplay.Value);
                            break;
                        default: break;
                    }
                }

                AppendPrivacyFilter(whereBuilder, privacyStatusForDisplay);

                // The owner condition is nested under the area condition, so ownerID is used only
                // when presentAreaID > 0. Example: area 0 with owner 5 adds neither filter, while
                // area 2 with owner 5 adds both.
                if (presentAreaID > 0)
                {
                    whereBuilder.AppendFormat(" and T.PresentAreaID = {0}", presentAreaID);
                    if (ownerID > 0)
                        whereBuilder.AppendFormat(" and T.OwnerID = {0} ", ownerID);
                }
                if (whereBuilder.Length > 0)
                    whereBuilder.Remove(0, 5);

                cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex - 1;
                cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromBuilder.ToString();
                cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "T.ThreadID";
                cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = whereBuilder.ToString();

                cmd.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "T.ThreadID";
                cmd.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;

                cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;

                cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                List<int> threadIDs = new List<int>();
                conn.Open();
                int totalRecords = 0;
                using (SqlDataReader idr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (idr.Read())
                    {
                        threadIDs.Add(Convert.ToInt32(idr["ThreadID"]));
                    }
                    idr.Close();
                    totalRecords = Convert.ToInt32(cmd.Parameters["@TotalRecords"].Value);
                    bool reverseOrder = Convert.ToBoolean(cmd.Parameters["@ReverseOrder"].Value);

                    if (reverseOrder)
                        threadIDs.Reverse();
                }
                conn.Close();

                return new BlockPagingID(threadIDs, totalRecords);
            }
        }

        #endregion

        #region VoteOption methods

        public override void CreateUpdateVoteOption(VoteOption option, DataProviderAction action)
        {
            // Create gets its ID back from the procedure. Every other action sends the existing
            // OptionID, and the procedure uses @Action to choose its branch.
            using (SqlConnection conn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_VoteOption_CreateUpdate", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                // Any action other than Create, including Delete, is sent with the option's
                // current ID as an input value.
                if (action == DataProviderAction.Create)
                    cmd.Parameters.Add("@OptionID", SqlDbType.Int).Direction = ParameterDirection.Output;
                else
                    cmd.Parameters.Add("@OptionID", SqlDbType.Int).Value = option.OptionID;

                cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Value = option.ThreadID;
                cmd.Parameters.Add("@OptionName", SqlDbType.NVarChar, 512).Value = option.OptionName;

                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)action;

                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();

                // On Create this picks up the generated ID. On the other actions it reads back the
                // input value, so OptionID is unchanged. A DBNull output makes the conversion
                // throw, and the empty catch then leaves OptionID as it was.
                try
                {
                    option.OptionID = Convert.ToInt32(cmd.Parameters["@OptionID"].Value);
                }
                catch
                {
                }
            }
        }
        #endregion

        #region VoteComment methods

        /// <summary>
        /// 创建VoteComment
        /// </summary>
        /// <param name="comment">待创建的VoteComment</param>
        public override void CreateComment(VoteComment comment)
        {
            // Comments are only ever created through this method, by sending the Create action to
            // the create/delete procedure. The new CommentID comes back as an output and is set on
            // the passed-in comment along with a local DateCreated.
            using (SqlConnection conn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_VoteComment_CreateDelete", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)DataProviderAction.Create;
                cmd.Parameters.Add("@CommentID", SqlDbType.Int).Direction = ParameterDirection.Output;

                cmd.Parameters.Add("@ParentID", SqlDbType.Int).Value = comment.ParentID;
                cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Value = comment.ThreadID;
                cmd.Parameters.Add("@PresentAreaID", SqlDbType.Int).Value = comment.PresentAreaID;
                // ThreadOwnerID is stored with the comment itself, which lets the owner-based
                // comment listings filter on it without a join to the threads table.
                cmd.Parameters.Add("@ThreadOwnerID", SqlDbType.Int).Value = comment.ThreadOwnerID;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = comment.UserID;
                cmd.Parameters.Add("@Author", SqlDbType.NVarChar, 256).Value = comment.Author;

                cmd.Parameters.Add("@Body", SqlDbType.NText).Value = comment.Body;
                cmd.Parameters.Add("@AuditingStatus", SqlDbType.Int).Value = comment.AuditingStatus;
                cmd.Parameters.Add("@UserHostAddress", SqlDbType.NVarChar, 64).Value = comment.UserHostAddress;

                // Extended comment properties are serialized into key and value strings, in the
                // same way as for threads.
                SerializerData serializerData = comment.GetSerializerData();

                cmd.Parameters.Add("@PropertyNames", SqlDbType.NText).Value = serializerData.Keys;
                cmd.Parameters.Add("@PropertyValues", SqlDbType.NText).Value = serializerData.Values;

                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
                // If the output cannot be converted, the empty catch leaves CommentID and
                // DateCreated unchanged and the caller gets no error.
                try
                {
                    comment.CommentID = Convert.ToInt32(cmd.Parameters["@CommentID"].Value);
                    comment.DateCreated = DateTime.Now;
                }
                catch
                {
                }
            }
        }

        public override void UpdateCommentAuditingStatus(List<int> commentIDs, AuditingStatuses auditingStatus)
        {
            // Same loop pattern as UpdateThreadAuditingStatus: one open connection and one
            // command, with only @CommentID changing between calls. There is no transaction, so a
            // failure stops the loop partway.
            using (SqlConnection conn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_VoteComment_UpdateAuditingStatus", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@CommentID", SqlDbType.Int);
                cmd.Parameters.Add("@AuditingStatus", SqlDbType.Int).Value = (int)auditingStatus;

                conn.Open();
                foreach (int commentID in commentIDs)
                {
                    cmd.Parameters["@CommentID"].Value = commentID;
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
        }

        /// <summary>
        /// 删除一条话题评论
        /// </summary>
        /// <param name="commentID">待删除的评论编号</param>
        /// <param name="threadID">话题编号</param>
        public override void DeleteComment(int commentID, int threadID)
        {
            // ThreadID is sent next to the CommentID, so the procedure has the parent thread
            // available for its own use on delete.
            using (SqlConnection conn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_VoteComment_CreateDelete", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = commentID;
                cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Value = threadID;
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)DataProviderAction.Delete;

                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        /// <summary>
        /// 获取VoteComment
        /// </summary>
        /// <param name="commentID">待获取的VoteComment编号</param>
        /// <returns>返回待获取的VoteComment</returns>
        public override VoteComment GetVoteComment(int commentID)
        {
            // Returns null when the procedure returns no row. Only the first row is mapped.
            using (SqlConnection conn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_VoteComment_Get", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@CommentID", SqlDbType.Int).Value = commentID;

                VoteComment comment = null;
                conn.Open();
                using (SqlDataReader idr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    if (idr.Read())
                        comment = PopulateVoteCommentFromIDataReader(idr);
                    idr.Close();
                }
                conn.Close();

                return comment;
            }
        }

        public override BlockPagingID GetVoteCommentIDsForAdmin(int? presentAreaID, int? ownerID, int? userID,
           string bodyKeywords, AuditingStatusesForDisplay? auditingStatusForDisplay, int maxRecords, int pageSize, int pageIndex)
        {

            // Admin comment search over spb_VoteComments aliased C. The ownerID argument filters
            // on ThreadOwnerID, the owner of the commented thread, and not on who wrote the
            // comment; userID filters on that.
            using (SqlConnection conn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_Common_GetPagingRecords", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                StringBuilder fromBuilder = new StringBuilder();
                StringBuilder whereBuilder = new StringBuilder();
                fromBuilder.AppendFormat("{0}.spb_VoteComments C with (nolock)", databaseOwner);

                if (presentAreaID.HasValue && presentAreaID.Value > 0)
                    whereBuilder.AppendFormat(" and PresentAreaID = {0} ", presentAreaID.Value);
                if (ownerID.HasValue && ownerID.Value > 0)
                    whereBuilder.AppendFormat(" and ThreadOwnerID = {0} ", ownerID.Value);
                if (userID.HasValue && userID.Value > 0)
                    whereBuilder.AppendFormat(" and UserID = {0} ", userID.Value);

                // Same mapping as the thread listings: the four single states compare with "=",
                // and the two combined states compare with a strict ">" on their own number.
                if (auditingStatusForDisplay.HasValue && auditingStatusForDisplay.Value > 0)
                {
                    switch (auditingStatusForDisplay)
                    {
                        case AuditingStatusesForDisplay.Rejected:
                        case AuditingStatusesForDisplay.Waiting:
                        case AuditingStatusesForDisplay.Again:
                        case AuditingStatusesForDisplay.Approved:
                            whereBuilder.AppendFormat(" and AuditingStatus = {0} ", (int)auditingStatusForDisplay.Value);
                            break;
                        case AuditingStatusesForDisplay.WaitingOrApproved:
                        case AuditingStatusesForDisplay.AgainOrApproved:
                            whereBuilder.AppendFormat(" and AuditingStatus > {0} ", (int)auditingStatusForDisplay.Value);
                            break;
                        default: break;
                    }
                }
                // The escaped keyword is matched anywhere in the body. Example with userID 9 and
                // keyword "a_b": the WHERE text becomes "UserID = 9  and C.Body like '%a[_]b%' "
                // after the leading " and " is stripped.
                if (!string.IsNullOrEmpty(bodyKeywords))
                    whereBuilder.AppendFormat(" and C.Body like '%{0}%' ", EscapeLikeLiteral(bodyKeywords));

                if (whereBuilder.Length > 0)
                    whereBuilder.Remove(0, 5);

                // A 1-based pageIndex becomes 0-based. Example: pageIndex 1 sends 0, which is the
                // first page.
                cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex-1;
                cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromBuilder.ToString();
                cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "C.CommentID";
                cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = whereBuilder.ToString();

                cmd.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "C.CommentID";
                cmd.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;

                cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;

                cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                List<int> commentIDs = new List<int>();
                conn.Open();
                using (SqlDataReader idr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (idr.Read())
                    {
                        commentIDs.Add(Convert.ToInt32(idr["CommentID"]));
                    }
                    idr.Close();
                }
                int totalRecords = Convert.ToInt32(cmd.Parameters["@TotalRecords"].Value);
                bool reverseOrder = Convert.ToBoolean(cmd.Parameters["@ReverseOrder"].Value);
                conn.Close();

                // After the reverse, comment IDs come back newest first to match the
                // CommentID-descending sort.
                if (reverseOrder)
                    commentIDs.Reverse();

                return new BlockPagingID(commentIDs,  totalRecords);
            }
        }

        /// <summary>
        /// Lists comments on threads owned by threadOwnerID. A threadOwnerID of zero or less
        /// removes that condition and lists comments from every owner.
        /// </summary>
        public override BlockPagingID GetVoteCommentIDs(int threadOwnerID,AuditingStatusesForDisplay auditingStatusForDisplay, int maxRecords, int pageSize, int pageIndex)
        {
            using (SqlConnection conn = GetReadOnlyConnection())
            {
                using (SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_Common_GetPagingRecords", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    StringBuilder fromBuilder = new StringBuilder();
                    // This FROM clause has no "with (nolock)" hint, unlike the other comment
                    // listings, so this read takes normal shared locks.
                    fromBuilder.AppendFormat("{0}.spb_VoteComments C", databaseOwner);

                    StringBuilder whereBuilder = new StringBuilder();
                    if (threadOwnerID > 0)
                        whereBuilder.AppendFormat(" and C.ThreadOwnerID = {0} ", threadOwnerID);

                    // The parameter is not nullable and there is no Value > 0 guard. Any member
                    // not named in the cases adds no auditing condition.
                    switch (auditingStatusForDisplay)
                    {
                        case AuditingStatusesForDisplay.Rejected:
                        case AuditingStatusesForDisplay.Waiting:
                        case AuditingStatusesForDisplay.Again:
                        case AuditingStatusesForDisplay.Approved:
                            whereBuilder.AppendFormat(" and AuditingStatus={0} ", (int)auditingStatusForDisplay);
                            break;
                        case AuditingStatusesForDisplay.WaitingOrApproved:
                        case AuditingStatusesForDisplay.AgainOrApproved:
                            whereBuilder.AppendFormat(" and AuditingStatus > {0} ", (int)auditingStatusForDisplay);
                            break;
                        default: break;
                    }
                    if (whereBuilder.Length > 0)
                        whereBuilder.Remove(0, 5);

                    cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex - 1;
                    cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                    cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromBuilder.ToString();
                    cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "C.CommentID";
                    cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = whereBuilder.ToString();

                    cmd.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "C.CommentID";
                    cmd.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;

                    cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                    cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;

                    cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                    List<int> commentIDs = new List<int>();
                    conn.Open();
                    using (SqlDataReader idr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (idr.Read())
                        {
                            commentIDs.Add(Convert.ToInt32(idr["CommentID"]));
                        }
                        idr.Close();
                    }
                    int totalRecords = Convert.ToInt32(cmd.Parameters["@TotalRecords"].Value);
                    bool reverseOrder = Convert.ToBoolean(cmd.Parameters["@ReverseOrder"].Value);
                    conn.Close();

                    if (reverseOrder)
                        commentIDs.Reverse();

                    return new BlockPagingID(commentIDs, totalRecords);
                }
            }
        }

        /// <summary>
        /// 根据ThreadID得到话题的评论编号
        /// </summary>
        /// <param name="auditingStatusForDisplay"></param>
        /// <param name="maxRecords"> 至多返回前多少个结果，主要用于高效查询</param>
        /// <param name="pageSize"> 分页中每页有多少记录</param>
        /// <param name="pageIndex">当前第几页</param>
        /// <param name="threadID">话题编号</param>
        /// <returns> 返回当前话题的评论编号列表</returns>
        public override BlockPagingID GetVoteCommentIDsOfThread(
            AuditingStatusesForDisplay auditingStatusForDisplay, int maxRecords, int pageSize, int pageIndex, int threadID)
        {
            // Pages the comments of one thread, newest CommentID first, with the total count. The
            // thread condition is always present, so the WHERE text is built as a plain string.
            using (SqlConnection conn = GetReadOnlyConnection())
            {
                using (SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_Common_GetPagingRecords", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    StringBuilder fromBuilder = new StringBuilder();
                    fromBuilder.AppendFormat("{0}.spb_VoteComments C with (nolock)", databaseOwner);

                    // The clause starts with the thread condition rather than " and ", so no
                    // 5-character strip follows. Example: threadID 42 with Waiting gives "
                    // C.ThreadID = 42  and AuditingStatus=<Waiting's number> ".
                    string whereClause = string.Format(" C.ThreadID = {0} ", threadID);

                    switch (auditingStatusForDisplay)
                    {
                        case AuditingStatusesForDisplay.Rejected:
                        case AuditingStatusesForDisplay.Waiting:
                        case AuditingStatusesForDisplay.Again:
                        case AuditingStatusesForDisplay.Approved:
                            whereClause += string.Format(" and AuditingStatus={0} ", (int)auditingStatusForDisplay);
                            break;
                        case AuditingStatusesForDisplay.WaitingOrApproved:
                        case AuditingStatusesForDisplay.AgainOrApproved:
                            whereClause += string.Format(" and AuditingStatus > {0} ", (int)auditingStatusForDisplay);
                            break;
                        default: break;
                    }

                    cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex - 1;
                    cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                    cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromBuilder.ToString();
                    cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "C.CommentID";
                    cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = whereClause;

                    cmd.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "C.CommentID";
                    cmd.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;

                    cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                    cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;

                    cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                    List<int> commentIDs = new List<int>();
                    conn.Open();
                    using (SqlDataReader idr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (idr.Read())
                        {
                            commentIDs.Add(Convert.ToInt32(idr["CommentID"]));
                        }
                        idr.Close();
                    }
                    int totalRecords = Convert.ToInt32(cmd.Parameters["@TotalRecords"].Value);
                    bool reverseOrder = Convert.ToBoolean(cmd.Parameters["@ReverseOrder"].Value);
                    conn.Close();

                    if (reverseOrder)
                        commentIDs.Reverse();

                    return new BlockPagingID(commentIDs, totalRecords);
                }
            }
        }
        #endregion

        #region VoteRecord methods
        /// <summary>
        /// 保存VoteRecord
        /// </summary>
        /// <param name="records">待投票VoteRecord</param>
        public override void Vote(IList<VoteRecord> records)
        {
            // Saves a batch of vote records on one connection and fills in each record's RecordID
            // in place. An empty list opens and closes the connection without running the
            // procedure.
            using (SqlConnection conn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_VoteRecord_Create", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                // The parameters are declared once without values and refilled for each record, so
                // the same command object runs once per record.
                cmd.Parameters.Add("@UserID", SqlDbType.Int);
                cmd.Parameters.Add("@UserDisplayName", SqlDbType.NVarChar, 256);
                cmd.Parameters.Add("@OptionID", SqlDbType.Int);
                cmd.Parameters.Add("@ThreadID", SqlDbType.Int);
                cmd.Parameters.Add("@IsAnonymousVote", SqlDbType.Bit);
                conn.Open();
                foreach (VoteRecord record in records)
                {
                    cmd.Parameters["@UserID"].Value = record.UserID;
                    cmd.Parameters["@UserDisplayName"].Value = record.UserDisplayName;
                    cmd.Parameters["@OptionID"].Value = record.OptionID;
                    cmd.Parameters["@ThreadID"].Value = record.ThreadID;
                    cmd.Parameters["@IsAnonymousVote"].Value = record.IsAnonymousVote;
                    // Each record's new ID comes from the first column of the first row the
                    // procedure returns. A failure on one record ends the loop with its error, so
                    // the records before it stay stored and those after it are not sent.
                    record.RecordID = Convert.ToInt32(cmd.ExecuteScalar());
                }
                conn.Close();
            }
        }

        /// <summary>
        /// 获取所有投票者UserID
        /// </summary>
        /// <param name="threadID">投票编号</param>
        /// <returns>投票者UserID</returns>
        public override List<int> GetAllVoterIDs(int threadID)
        {
            // Reads from the writable database, so votes that were just written are included. It
            // returns one entry per row the procedure yields, and any repeated UserID values are
            // kept as they are.
            using (SqlConnection conn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_Voters_Get", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Value = threadID;
                List<int> userIDs = new List<int>();
                conn.Open();
                using (SqlDataReader idr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (idr.Read())
                    {
                        // The value goes through ToString before conversion. A DBNull would become
                        // an empty string, which Convert.ToInt32 rejects with a FormatException.
                        userIDs.Add(Convert.ToInt32(idr["UserID"].ToString()));
                    }
                    idr.Close();
                }
                conn.Close();
                return userIDs;
            }
        }
        /// <summary>
        /// Pages the full vote records of one option, newest RecordID first. It returns mapped
        /// objects rather than IDs, together with the total count.
        /// </summary>
        public override BlockPagingData<VoteRecord> GetVoteRecordsOfOption( int optionID, int maxRecords, int pageSize, int pageIndex)
        {
            using (SqlConnection conn = GetReadOnlyConnection())
            {
                using (SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_Common_GetPagingRecords", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    StringBuilder fromBuilder = new StringBuilder();
                    fromBuilder.AppendFormat("{0}.spb_VoteRecords R with (nolock)", databaseOwner);

                    string whereClause = string.Format(" R.OptionID = {0} ", optionID);

                    cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex - 1;
                    cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                    cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromBuilder.ToString();
                    // "*" selects every column of spb_VoteRecords, which
                    // PopulateVoteRecordFromIDataReader needs to build complete VoteRecord
                    // objects.
                    cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "*";
                    cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = whereClause;

                    cmd.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "R.RecordID";
                    cmd.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;

                    cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                    cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;

                    cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                    List<VoteRecord> threadVoteRecords = new List<VoteRecord>();
                    conn.Open();
                    using (SqlDataReader idr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (idr.Read())
                        {
                            threadVoteRecords.Add(PopulateVoteRecordFromIDataReader(idr));
                        }
                        idr.Close();
                    }
                    int totalRecords = Convert.ToInt32(cmd.Parameters["@TotalRecords"].Value);
                    bool reverseOrder = Convert.ToBoolean(cmd.Parameters["@ReverseOrder"].Value);
                    conn.Close();

                    // When the procedure reports a reversed page, the objects are flipped back
                    // into RecordID-descending order before they are wrapped with the total.
                    if (reverseOrder)
                        threadVoteRecords.Reverse();

                    return new BlockPagingData<VoteRecord>(threadVoteRecords, totalRecords);
                }
            }
        }
        #endregion

        /// <summary>
        /// 创建VoteUserData
        /// </summary>
        /// <param name="userData">待存储的VoteUserData</param>
        public override void CreateUserData(VoteUserData userData)
        {
            // Only the UserID is sent. Any other VoteUserData fields are left for the procedure to
            // set up.
            using (SqlConnection conn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_VoteUserData_Create", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userData.UserID;

                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        /// <summary>
        /// Returns the mapped user data when a row exists and null otherwise.
        /// </summary>
        public override VoteUserData GetUserData(int userID)
        {
            using (SqlConnection conn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_VoteUserData_Get", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;
                conn.Open();

                using (SqlDataReader sdr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    if (sdr.Read())
                    {
                        // Returning inside the using blocks still disposes the reader and the
                        // connection. The explicit Close calls below run only on the path where no
                        // row was found.
                        return PopulateVoteUserDataFromIDataReader(sdr);
                    }
                    sdr.Close();
                    conn.Close();
                }
                return null;
            }
        }

        /// <summary>
        /// Deletes by UserID through a single procedure call and returns nothing.
        /// </summary>
        public override void DeleteUserData(int userID)
        {
            using (SqlConnection conn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_VoteUserData_Delete", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;

                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        /// <summary>
        /// Section methods
        /// </summary>
        /// <param name="section"></param>
        public override void CreateSection(VoteSection section)
        {
            // Sections are keyed by present area and owner. Create and delete share one procedure,
            // and @Action picks the branch.
            using (SqlConnection conn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_VoteSection_CreateDelete", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)DataProviderAction.Create;
                cmd.Parameters.Add("@PresentAreaID", SqlDbType.Int).Value = section.PresentAreaID;
                cmd.Parameters.Add("@OwnerID", SqlDbType.Int).Value = section.OwnerID;
                
                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }
        /// <summary>
        /// Sends the Delete action with the same area and owner key that CreateSection uses.
        /// </summary>
        public override void DeleteSection(int presentAreaID,int ownerID)
        {
            using (SqlConnection conn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_VoteSection_CreateDelete", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)DataProviderAction.Delete;
                cmd.Parameters.Add("@PresentAreaID", SqlDbType.Int).Value = presentAreaID;
                cmd.Parameters.Add("@OwnerID", SqlDbType.Int).Value = ownerID;
                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            }
            
        }
        /// <summary>
        /// Looks a section up by its area and owner pair. It maps only the first row and returns
        /// null when there is none.
        /// </summary>
        public override VoteSection GetSection(int presentAreaID, int ownerID)
        {
            using (SqlConnection conn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_VoteSection_Get", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                
                cmd.Parameters.Add("@PresentAreaID", SqlDbType.Int).Value = presentAreaID;
                cmd.Parameters.Add("@OwnerID", SqlDbType.Int).Value = ownerID;
                conn.Open();
                using (SqlDataReader sdr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    if (sdr.Read())
                    {
                        return PopulateVoteSectionFromIDataReader(sdr);
                    }
                    sdr.Close();
                    conn.Close();
                }
                return null;
            }
        }

        /// <summary>
        /// 保存VoteThreadView队列
        /// </summary>
        /// <param name="webViewCounts">存储投票web访问情况的字典原型</param>
        public override void SaveVoteThreadCounterQueue(
            Dictionary<int, int> webViewCounts)
        {
            // Keys are thread IDs (sent as @ItemID) and values are view counts (sent as
            // @WebViewCount). Each dictionary entry becomes one procedure call on one connection.
            using (SqlConnection conn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_VoteThreadView_Add", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@ItemID", SqlDbType.Int);
                cmd.Parameters.Add("@WebViewCount", SqlDbType.Int);

                conn.Open();
                // An empty dictionary makes no calls. No transaction is used, so a failure partway
                // leaves the earlier entries saved and the dictionary itself is not changed here.
                foreach(KeyValuePair<int,int> counts in webViewCounts)
                {
                    cmd.Parameters["@ItemID"].Value = counts.Key;
                    cmd.Parameters["@WebViewCount"].Value = counts.Value;
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
        }
        public override void ExecVoteSectionResetStatistics(List<int> sectionIDs)
        {
            // Runs the reset procedure once per section ID on a shared connection and command. An
            // empty list runs nothing.
            using (SqlConnection conn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_VoteSection_ResetStatistics", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@SectionID", SqlDbType.Int);

                conn.Open();
                foreach (int sectionID in sectionIDs)
                {
                    cmd.Parameters["@SectionID"].Value = sectionID;
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
        }

        /// <summary>
        /// 删除一个用户并重新分配他/她发表的内容
        /// </summary>
        /// <param name="userID">被删除的用户编号</param>
        /// <param name="reassignUserName">重新分配内容的用户名称</param>
        public override void DeleteUserAndReassignContent(int userID, string reassignUserName)
        {
            // Removing the user and moving their vote content to reassignUserName happen in one
            // procedure call, so any ordering between the two steps is handled by the procedure.
            using (SqlConnection conn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_Vote_DeleteUserAndReassignContent", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;
                cmd.Parameters.Add("@ReassignUserName", SqlDbType.NVarChar, 64).Value = reassignUserName;

                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        public override void ExecuteStatistics()
        {
            // Takes no parameters and returns nothing. All of the statistics work happens inside
            // spb_Task_Vote_Statistics.
            using (SqlConnection conn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_Task_Vote_Statistics", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        /// <summary>
        /// All six counts come back as output parameters of one procedure call, with no result set
        /// to read.
        /// </summary>
        public override Dictionary<VoteManageableCounts, int> GetManageableCounts()
        {
            using (SqlConnection conn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_VoteManageableCounts_Get", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@PendingThreadCount", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@AgainThreadCount", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@PendingCommentCount", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@PendingClubThreadCount", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@AgainClubThreadCount", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@PendingClubCommentCount", SqlDbType.Int).Direction = ParameterDirection.Output;

                Dictionary<VoteManageableCounts, int> dictionary = new Dictionary<VoteManageableCounts, int>();
                conn.Open();
                // Because no reader is involved, the output values are available as soon as
                // ExecuteNonQuery returns, and closing the connection first does not lose them.
                cmd.ExecuteNonQuery();
                conn.Close();

                // Each output is copied into the dictionary under the matching enum key. A DBNull
                // output would make Convert.ToInt32 throw, so the procedure has to set every one
                // of the six.
                dictionary[VoteManageableCounts.PendingThreadCount] =
                    Convert.ToInt32(cmd.Parameters["@PendingThreadCount"].Value);
                dictionary[VoteManageableCounts.AgainThreadCount] =
                    Convert.ToInt32(cmd.Parameters["@AgainThreadCount"].Value);
                dictionary[VoteManageableCounts.PendingCommentCount] =
                    Convert.ToInt32(cmd.Parameters["@PendingCommentCount"].Value);
                dictionary[VoteManageableCounts.PendingClubThreadCount] =
                    Convert.ToInt32(cmd.Parameters["@PendingClubThreadCount"].Value);
                dictionary[VoteManageableCounts.AgainClubThreadCount] =
                    Convert.ToInt32(cmd.Parameters["@AgainClubThreadCount"].Value);
                dictionary[VoteManageableCounts.PendingClubCommentCount] =
                    Convert.ToInt32(cmd.Parameters["@PendingClubCommentCount"].Value);

                return dictionary;
            }
        }
    }
}
