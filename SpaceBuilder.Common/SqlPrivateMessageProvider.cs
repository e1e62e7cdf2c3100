/*
 * Sends private messages, replies, box listings and read flags to stored procedures named with the
 * database owner as prefix. Creates set PostDate on the object before the call, then copy the IDs
 * the procedure returns in output parameters back onto it, so the caller's object ends up matching
 * the stored row. Inbox and outbox listings build a where clause from integers and enum values
 * only, and pass it, together with box-specific select fields and a row mapper, to
 * GetMessageBoxPage. That method runs the shared paging procedure over the box table joined with
 * threads and posts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Private messages on SQL Server stored procedures: threads with their posts, and each user's
    /// inbox and outbox, which hold one row per thread.
    /// </summary>
    public class SqlPrivateMessageProvider : PrivateMessageProvider
    {
        /// <summary>
        /// Schema prefix put before each procedure and table name; with dbo, the inbox table in the
        /// paging query becomes dbo.spb_PrivateMessageInbox.
        /// </summary>
        private string databaseOwner = "dbo";
        private string writableConnectionString = null;
        /// <summary>
        /// Used by the reads: the message, the unread count and both box listings. All writes use
        /// the writable string.
        /// </summary>
        private string readOnlyConnectionString = null;

        public SqlPrivateMessageProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
        {
            this.databaseOwner = databaseOwner;
            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
        }

        #region Private methods to get connection
        /// <summary>
        /// Only builds the connection; a malformed connection string makes the SqlConnection
        /// constructor throw, and that is rethrown as a data provider SPBException.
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
        /// Same as GetWritableConnection, for the read-only connection string.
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
        /// Sets the message's ThreadID, PostID and PostDate (now).
        /// </summary>
        public override void CreatePrivateMessage(PrivateMessage pm)
        {
            // Set before the call, so the object and the stored row share the same local time.
            pm.PostDate = DateTime.Now;
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_PrivateMessage_Create", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                // Both IDs are output parameters that the procedure fills; they are read only
                // after ExecuteNonQuery.
                cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@PostID", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@SenderUserID", SqlDbType.Int).Value = pm.SenderUserID;
                // Null strings are sent as empty strings, because a null Value would leave the
                // parameter unsent.
                cmd.Parameters.Add("@Sender", SqlDbType.NVarChar, 64).Value = pm.Sender ?? string.Empty;
                cmd.Parameters.Add("@ReceiverUserID", SqlDbType.Int).Value = pm.ReceiverUserID;
                cmd.Parameters.Add("@Receiver", SqlDbType.NVarChar, 64).Value = pm.Receiver ?? string.Empty;
                cmd.Parameters.Add("@RelativeItemID", SqlDbType.Int).Value = pm.RelativeItemID;
                cmd.Parameters.Add("@RelativeItemName", SqlDbType.NVarChar, 256).Value = pm.RelativeItemName ?? string.Empty;
                cmd.Parameters.Add("@MessageType", SqlDbType.Int).Value = (int)pm.MessageType;
                cmd.Parameters.Add("@IsLocked", SqlDbType.Bit).Value = pm.IsLocked;
                cmd.Parameters.Add("@PostDate", SqlDbType.DateTime).Value = pm.PostDate;
                cmd.Parameters.Add("@Subject", SqlDbType.NVarChar, 256).Value = pm.Subject ?? string.Empty;
                cmd.Parameters.Add("@Body", SqlDbType.NText).Value = pm.Body ?? string.Empty;
                cmd.Parameters.Add("@UserHostAddress", SqlDbType.NVarChar, 64).Value = pm.UserHostAddress ?? string.Empty;

                // Extended attributes travel as two NText strings, the property names and their
                // values.
                SerializerData sd = pm.GetSerializerData();
                cmd.Parameters.Add("@PropertyNames", SqlDbType.NText).Value = sd.Keys;
                cmd.Parameters.Add("@PropertyValues", SqlDbType.NText).Value = sd.Values;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();

                // Output values stay on the command's parameters after the connection closes, so
                // they can still be read here.
                pm.ThreadID = Convert.ToInt32(cmd.Parameters["@ThreadID"].Value);
                pm.PostID = Convert.ToInt32(cmd.Parameters["@PostID"].Value);
            }
        }

        /// <summary>
        /// Stores the reply to its ThreadID and sets its PostID and PostDate (now).
        /// </summary>
        public override void ReplayPrivateMessage(PrivateMessagePost pmPost)
        {
            // Same timestamp rule as CreatePrivateMessage: the reply's PostDate is the local time
            // sent to the procedure.
            pmPost.PostDate = DateTime.Now;
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_PrivateMessagePost_Create", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@PostID", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Value = pmPost.ThreadID;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = pmPost.UserID;
                cmd.Parameters.Add("@Subject", SqlDbType.NVarChar, 256).Value = pmPost.Subject ?? string.Empty;
                cmd.Parameters.Add("@Body", SqlDbType.NText).Value = pmPost.Body ?? string.Empty;
                cmd.Parameters.Add("@PostDate", SqlDbType.DateTime).Value = pmPost.PostDate;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();

                // Only the new PostID comes back; ThreadID and UserID stay as given.
                pmPost.PostID = Convert.ToInt32(cmd.Parameters["@PostID"].Value);
            }
        }

        public override PrivateMessage GetPrivateMessage(int threadID)
        {
            // Stays null when the procedure returns no thread row, and in that case the replies
            // set is never read.
            PrivateMessage pm = null;
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_PrivateMessage_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Value = threadID;

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    if (dr.Read())
                    {
                        pm = PopulatePrivateMessageFromIDataReader(dr);

                        // The second result set holds the replies.
                        dr.NextResult();
                        // Replies are appended in the order returned; an empty second set leaves
                        // Replies as the mapper made it.
                        while (dr.Read())
                            pm.Replies.Add(PopulatePrivateMessagePostFromIDataReader(dr));
                    }
                    dr.Close();
                }
                cn.Close();
            }
            return pm;
        }

        /// <summary>
        /// Runs on the writable database and returns the first value of the first row the procedure
        /// selects; no row gives 0, because Convert.ToInt32 turns null into 0.
        /// </summary>
        public override int BatchDeletePrivateMessages(int beforeDays)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_PrivateMessages_BatchDelete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@beforeDays", SqlDbType.Int).Value = beforeDays;

                cn.Open();
                int result = Convert.ToInt32(cmd.ExecuteScalar());
                cn.Close();
                return result;
            }
        }

        /// <summary>
        /// The inbox's threads, the one with the newest post first.
        /// </summary>
        public override BlockPagingData<PrivateMessageInboxItem> GetPrivateMessagesFromInbox(int maxRecords, int pageSize, int pageIndex,
            int userID, PrivateMessageType? messageType, ReadFlag? readFlag)
        {
            // Only integers go into the clause text: userID and the int values of the enums. With
            // userID 7, a message type whose value is 2 and a read flag whose value is 1, the
            // clause reads B.UserID = 7 and T.MessageType = 2 and B.IsRead = 1. A null filter adds
            // nothing.
            StringBuilder strWhereClause = new StringBuilder();
            strWhereClause.AppendFormat("B.UserID = {0}", userID);
            if (messageType.HasValue)
                strWhereClause.AppendFormat(" and T.MessageType = {0}", (int)messageType.Value);
            if (readFlag.HasValue)
                strWhereClause.AppendFormat(" and B.IsRead = {0}", (int)readFlag.Value);

            // The inbox adds B.UserID and B.IsRead to the select list. The trailing comma and
            // space are needed because GetMessageBoxPage puts this text directly before
            // B.MostRecentPostID.
            return GetMessageBoxPage("spb_PrivateMessageInbox", "B.UserID, B.IsRead, ", strWhereClause.ToString(),
                maxRecords, pageSize, pageIndex, PopulateInboxItemFromIDataReader);
        }

        /// <summary>
        /// The outbox's threads, the one with the newest post first.
        /// </summary>
        public override BlockPagingData<PrivateMessageOutboxItem> GetPrivateMessagesFromOutbox(int maxRecords, int pageSize, int pageIndex,
            int userID, PrivateMessageType? messageType)
        {
            StringBuilder strWhereClause = new StringBuilder();
            strWhereClause.AppendFormat("B.UserID = {0}", userID);
            if (messageType.HasValue)
                strWhereClause.AppendFormat(" and T.MessageType = {0}", (int)messageType.Value);

            // The outbox adds no box fields, so the select list is B.ThreadID, B.MostRecentPostID
            // and the post columns. A mapper here can't read IsRead, because it isn't selected.
            return GetMessageBoxPage("spb_PrivateMessageOutbox", string.Empty, strWhereClause.ToString(),
                maxRecords, pageSize, pageIndex, PopulateOutboxItemFromIDataReader);
        }

        /// <summary>
        /// Returns the scalar the procedure selects for userID; no row gives 0.
        /// </summary>
        public override int GetNoReadCountOfPrivateMessage(int userID)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_PrivateMessageInbox_GetNoReadCount", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;

                cn.Open();
                int count = Convert.ToInt32(cmd.ExecuteScalar());
                cn.Close();
                return count;
            }
        }

        /// <summary>
        /// One call per thread over one open connection.
        /// </summary>
        public override void SetReadFlag(int userID, List<int> threadIDs, bool isRead)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                // The command and its three parameters are built once; only @ThreadID changes per
                // thread, through the kept reference pamThreadID. An empty list opens and closes
                // the connection without a call, and with no transaction an exception leaves the
                // earlier threads updated.
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_PrivateMessageInbox_SetReadFlag", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;
                SqlParameter pamThreadID = cmd.Parameters.Add("@ThreadID", SqlDbType.Int);
                cmd.Parameters.Add("@IsRead", SqlDbType.Bit).Value = isRead;

                cn.Open();
                foreach (int threadID in threadIDs)
                {
                    pamThreadID.Value = threadID;
                    cmd.ExecuteNonQuery();
                }
                cn.Close();
            }
        }

        public override void SetReadFlag(int userID, int threadID, bool isRead)
        {
            // Wraps the ID in a one-item list, so both overloads run the same loop.
            SetReadFlag(userID, new List<int> { threadID }, isRead);
        }

        public override void DeletePrivateMessageFromMessageBox(int userID, int threadID, PrivateMessageBoxType boxType)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_PrivateMessageBox_Delete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;
                cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Value = threadID;
                // boxType is sent as its int value, which is the only thing that tells the
                // procedure which box the thread leaves.
                cmd.Parameters.Add("@BoxType", SqlDbType.Int).Value = (int)boxType;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        /// <summary>
        /// A page of a box's rows (alias B) joined with their threads (T) and most recent posts,
        /// newest post first.
        /// </summary>
        private BlockPagingData<T> GetMessageBoxPage<T>(string boxTableName, string boxFields, string whereClause,
            int maxRecords, int pageSize, int pageIndex, Func<IDataReader, T> populate)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                using (SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_Common_GetPagingRecords", cn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    // The box table is aliased B, the thread table T and the posts P. P is joined
                    // on B.MostRecentPostID, so each row carries the subject, body and date of
                    // that box row's most recent post. The with (nolock) hints read without
                    // waiting on locks, so uncommitted rows can be included.
                    string fromClause = string.Format("{0}.{1} B with (nolock) inner join {0}.spb_PrivateMessages T with (nolock) on T.ThreadID = B.ThreadID"
                        + " inner join {0}.spb_PrivateMessagePosts P with (nolock) on P.PostID = B.MostRecentPostID", this.databaseOwner, boxTableName);

                    // Callers count pages from 1 and the procedure counts from 0: page 1 is sent
                    // as 0, and page 3 as 2.
                    cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex - 1;
                    cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                    cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromClause;
                    // The list starts with B.ThreadID, then boxFields, then the most recent post's
                    // columns renamed with a MostRecentPost prefix.
                    cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "B.ThreadID, " + boxFields
                        + "B.MostRecentPostID, P.Subject as MostRecentPostSubject, P.Body as MostRecentPostBody, P.PostDate as MostRecentPostDate";
                    cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = whereClause;
                    cmd.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "B.MostRecentPostID";
                    cmd.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;
                    cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                    cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                    cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                    List<T> items = new List<T>();
                    cn.Open();
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (dr.Read())
                            items.Add(populate(dr));
                        dr.Close();
                    }

                    // Output values are filled only once the reader is closed, so @TotalRecords
                    // and @ReverseOrder are read after the using block has disposed it.
                    int totalRecords = Convert.ToInt32(cmd.Parameters["@TotalRecords"].Value);
                    bool reverseOrder = Convert.ToBoolean(cmd.Parameters["@ReverseOrder"].Value);
                    cn.Close();

                    // A true @ReverseOrder flips the rows read: if they came as posts 8, 9, 10,
                    // they are returned as 10, 9, 8.
                    if (reverseOrder)
                        items.Reverse();

                    // The total comes from @TotalRecords, not from the number of rows read for
                    // this page.
                    return new BlockPagingData<T>(items, totalRecords);
                }
            }
        }
    }
}
