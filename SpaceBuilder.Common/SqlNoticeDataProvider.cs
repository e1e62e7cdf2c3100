/*
 * Reads and writes notice items, notice-way settings and in-site notice records through stored
 * procedures, sending read-only queries to one connection string and writes to another. Every
 * public method builds a fresh connection from one of the two private factories and runs one
 * procedure, or one delete followed by repeated inserts, over it. The notice-item reads share
 * ReadNoticeItems, which opens the connection, turns each row into a NoticeItem and hands back a
 * list that each caller then keys by ItemKey or ItemID. The in-site record methods create, mark
 * read, count, page and purge rows of the records table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Notice items, notice settings and in-site notice records on SQL Server stored procedures.
    /// The settings of a notice way are the set of items it sends.
    /// </summary>
    public class SqlNoticeDataProvider : NoticeDataProvider
    {
        /// <summary>
        /// Schema prefix put before every procedure name, so "dbo" yields calls such as
        /// dbo.spb_NoticeItems_Get.
        /// </summary>
        private string databaseOwner = "dbo";
        /// <summary>
        /// Used for every write and for reads that ask for the writable database; the read-only
        /// string serves the remaining reads.
        /// </summary>
        private string writableConnectionString = null;
        private string readOnlyConnectionString = null;

        public SqlNoticeDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
        {
            this.databaseOwner = databaseOwner;
            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
        }

        #region Private methods to get connection
        /// <summary>
        /// Building a SqlConnection parses the connection string without opening it, so a malformed
        /// string fails here and comes back as an SPBException of the data-provider type instead of
        /// an ArgumentException.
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

        #region Notice items and settings

        /// <summary>
        /// Keys the result by ItemKey, so if two rows share a key the later row replaces the
        /// earlier one.
        /// </summary>
        public override Dictionary<string, NoticeItem> GetNoticeItems(UserTypes userType)
        {
            Dictionary<string, NoticeItem> items = new Dictionary<string, NoticeItem>();
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_NoticeItems_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserType", SqlDbType.Int).Value = (int)userType;
                foreach (NoticeItem item in ReadNoticeItems(cn, cmd))
                    items[item.ItemKey] = item;
            }
            return items;
        }

        /// <summary>
        /// The items of the user type that the notice way sends.
        /// </summary>
        public override Dictionary<int, NoticeItem> GetGlobalNoticeItemSettingss(bool readFromWriteDB, string noticeWayCode, UserTypes userType)
        {
            Dictionary<int, NoticeItem> items = new Dictionary<int, NoticeItem>();
            // With readFromWriteDB true the query runs against the writable database instead of
            // the read-only one; both paths return the same shape.
            using (SqlConnection cn = readFromWriteDB ? GetWritableConnection() : GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_NoticeItemSettingssInGlobal_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@NoticeWayCode", SqlDbType.NVarChar, 32).Value = noticeWayCode;
                cmd.Parameters.Add("@UserType", SqlDbType.Int).Value = (int)userType;
                // Keyed by ItemID, unlike GetNoticeItems; a repeated ID keeps only the last row
                // read.
                foreach (NoticeItem item in ReadNoticeItems(cn, cmd))
                    items[item.ItemID] = item;
            }
            return items;
        }

        /// <summary>
        /// The notice way sends exactly the given items from now on.
        /// </summary>
        public override void UpdateGlobalNoticeItemSettingss(string noticeWayCode, Dictionary<int, NoticeItem> noticeItems)
        {
            // The delete must run before the inserts so the stored set ends up equal to the keys
            // given; an empty dictionary leaves the way with no items at all.
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_NoticeItemSettingssInGlobal_Delete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@NoticeWayCode", SqlDbType.NVarChar, 32).Value = noticeWayCode;

                cn.Open();
                cmd.ExecuteNonQuery();

                // Changing CommandText keeps the Parameters collection, so @NoticeWayCode stays
                // bound and the create procedure receives it along with @ItemID. Only the
                // dictionary keys are sent; the NoticeItem values are ignored. For keys 3 and 7
                // this is one delete then two inserts.
                cmd.CommandText = this.databaseOwner + ".spb_NoticeItemSettingsInGlobal_Create";
                SqlParameter pamItemID = cmd.Parameters.Add("@ItemID", SqlDbType.Int);
                foreach (int itemID in noticeItems.Keys)
                {
                    pamItemID.Value = itemID;
                    cmd.ExecuteNonQuery();
                }
                // The connection is already open from the delete, so all inserts share it; Close
                // is repeated by the using block's Dispose, which does no harm.
                cn.Close();
            }
        }

        public override Dictionary<int, NoticeItem> GetUserNoticeItemSettingss(string noticeWayCode, int userID)
        {
            Dictionary<int, NoticeItem> items = new Dictionary<int, NoticeItem>();
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_NoticeItemSettingssInUser_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@NoticeWayCode", SqlDbType.NVarChar, 32).Value = noticeWayCode;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;
                foreach (NoticeItem item in ReadNoticeItems(cn, cmd))
                    items[item.ItemID] = item;
            }
            return items;
        }

        /// <summary>
        /// The notice way sends the user exactly the given items from now on; none brings back
        /// the site's settings.
        /// </summary>
        public override void UpdateUserNoticeItemSettingss(string noticeWayCode, int userID, Dictionary<int, NoticeItem> noticeItems)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                // The delete is scoped to both the way and the user, so other users' settings and
                // the site-wide settings are untouched.
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_NoticeItemSettingssInUser_Delete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@NoticeWayCode", SqlDbType.NVarChar, 32).Value = noticeWayCode;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;

                cn.Open();
                cmd.ExecuteNonQuery();

                // As in the global update, @NoticeWayCode and @UserID stay attached when the
                // procedure name changes, and each key in the dictionary produces one insert.
                cmd.CommandText = this.databaseOwner + ".spb_NoticeItemSettingsInUser_Create";
                SqlParameter pamItemID = cmd.Parameters.Add("@ItemID", SqlDbType.Int);
                foreach (int itemID in noticeItems.Keys)
                {
                    pamItemID.Value = itemID;
                    cmd.ExecuteNonQuery();
                }
                cn.Close();
            }
        }

        /// <summary>
        /// Maps each language code to the item's name in that language; a code returned twice keeps
        /// the last name read, and an item with no rows yields an empty dictionary.
        /// </summary>
        public override Dictionary<string, string> GetItemNameRes(int itemID)
        {
            Dictionary<string, string> nameRes = new Dictionary<string, string>();
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_NoticeItemNameRes_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@ItemID", SqlDbType.Int).Value = itemID;

                cn.Open();
                // CloseConnection closes the connection when the reader closes, so the later
                // cn.Close finds it already closed, which SqlConnection allows.
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                        nameRes[Convert.ToString(dr["LanguageCode"])] = Convert.ToString(dr["ItemName"]);
                    dr.Close();
                }
                cn.Close();
            }
            return nameRes;
        }

        /// <summary>
        /// Opens the connection itself, so callers must pass one that is not yet open; the command
        /// must already be bound to that connection with its parameters set. Each row is converted
        /// by PopulateNoticeItemFromIDataReader in reader order.
        /// </summary>
        private static List<NoticeItem> ReadNoticeItems(SqlConnection cn, SqlCommand cmd)
        {
            List<NoticeItem> items = new List<NoticeItem>();
            cn.Open();
            using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
            {
                while (dr.Read())
                    items.Add(PopulateNoticeItemFromIDataReader(dr));
                dr.Close();
            }
            cn.Close();
            return items;
        }

        #endregion

        #region In-site notice records

        /// <summary>
        /// Sets the record's RecordID.
        /// </summary>
        public override void CreateInstationNoticeRecord(InstationNoticeRecord record)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_InstationNoticeRecord_Create", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                // Output parameter; the procedure fills it with the new row's ID, read back after
                // execution.
                cmd.Parameters.Add("@RecordID", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = record.UserID;
                // Null strings are sent as empty strings so each text parameter carries a value;
                // the same applies to every string field below.
                cmd.Parameters.Add("@Receiver", SqlDbType.NVarChar, 64).Value = record.Receiver ?? string.Empty;
                cmd.Parameters.Add("@ApplicationID", SqlDbType.Int).Value = record.ApplicationID;
                cmd.Parameters.Add("@NoticeItemID", SqlDbType.Int).Value = record.NoticeItemID;
                cmd.Parameters.Add("@NoticeItemKey", SqlDbType.NVarChar, 64).Value = record.NoticeItemKey ?? string.Empty;
                cmd.Parameters.Add("@LeadingActorUserID", SqlDbType.Int).Value = record.LeadingActorUserID;
                cmd.Parameters.Add("@LeadingActor", SqlDbType.NVarChar, 64).Value = record.LeadingActor ?? string.Empty;
                cmd.Parameters.Add("@LeadingActorUrl", SqlDbType.NVarChar, 512).Value = record.LeadingActorUrl ?? string.Empty;
                cmd.Parameters.Add("@RelativeItemID", SqlDbType.Int).Value = record.RelativeItemID;
                cmd.Parameters.Add("@RelativeItemName", SqlDbType.NVarChar, 256).Value = record.RelativeItemName ?? string.Empty;
                cmd.Parameters.Add("@RelativeItemUrl", SqlDbType.NVarChar, 512).Value = record.RelativeItemUrl ?? string.Empty;
                // NText has no size limit here, unlike the other text parameters, which are capped
                // at 64, 256 or 512 characters.
                cmd.Parameters.Add("@Subject", SqlDbType.NText).Value = record.Subject ?? string.Empty;
                cmd.Parameters.Add("@IsReaded", SqlDbType.Bit).Value = record.IsReaded;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();

                // Output values are available once ExecuteNonQuery has returned, so reading after
                // Close still sees the generated ID.
                record.RecordID = Convert.ToInt32(cmd.Parameters["@RecordID"].Value);
            }
        }

        /// <summary>
        /// Marks the user's given records read, one call per record over one open connection.
        /// </summary>
        public override void BatchSetIsRead(int userID, IList<InstationNoticeRecord> noticeRecords)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_InstationNoticeRecord_SetIsRead", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;
                // Added once without a value; the loop sets it per record while @UserID stays
                // fixed for every call.
                SqlParameter pamRecordID = cmd.Parameters.Add("@RecordID", SqlDbType.Int);

                cn.Open();
                // An empty list opens and closes the connection without calling the procedure.
                foreach (InstationNoticeRecord record in noticeRecords)
                {
                    pamRecordID.Value = record.RecordID;
                    cmd.ExecuteNonQuery();
                }
                cn.Close();
            }
        }

        public override int GetNoReadCount(int userID)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_InstationNoticeRecords_GetNoReadCount", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;

                cn.Open();
                // ExecuteScalar returns the first column of the first row; if no row comes back it
                // returns null, which Convert.ToInt32 turns into 0.
                int count = Convert.ToInt32(cmd.ExecuteScalar());
                cn.Close();
                return count;
            }
        }

        /// <summary>
        /// The user's records, newest first.
        /// </summary>
        public override BlockPagingData<InstationNoticeRecord> GetInstationNoticeRecords(int maxRecords, int pageSize, int pageIndex, int userID)
        {
            // Pages through the generic paging procedure rather than a dedicated one, passing
            // table, filter and sort as text.
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                using (SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_Common_GetPagingRecords", cn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    // Callers give a 1-based page index and the procedure takes a 0-based one, so
                    // page 1 is sent as 0.
                    cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex - 1;
                    cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                    cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = this.databaseOwner + ".spb_InstationNoticeRecords with (nolock)";
                    cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "*";
                    // userID is an int, so the filter text is always a plain number, such as
                    // "UserID = 42".
                    cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = string.Format("UserID = {0}", userID);
                    cmd.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "RecordID";
                    cmd.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;
                    cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                    // Passed through to the paging procedure alongside the page size; how it
                    // limits the result is decided there.
                    cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                    cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                    cmd.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                    List<InstationNoticeRecord> records = new List<InstationNoticeRecord>();
                    cn.Open();
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (dr.Read())
                            records.Add(PopulateInstationNoticeRecordFromIDataReader(dr));
                        dr.Close();
                    }

                    // Output parameters are only filled after the reader is closed, which is why
                    // they are read here and not inside the loop.
                    int totalRecords = Convert.ToInt32(cmd.Parameters["@TotalRecords"].Value);
                    bool reverseOrder = Convert.ToBoolean(cmd.Parameters["@ReverseOrder"].Value);
                    cn.Close();

                    // When the procedure reports it returned the page in reverse order, flipping
                    // the list restores newest-first order by RecordID.
                    if (reverseOrder)
                        records.Reverse();

                    return new BlockPagingData<InstationNoticeRecord>(records, totalRecords);
                }
            }
        }

        /// <summary>
        /// Deletes the records older than the procedure keeps them.
        /// </summary>
        public override void DeleteDelayedNoticeRecords()
        {
            // Takes no parameters; which records count as old enough is settled entirely inside
            // the procedure.
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_InstationNoticeRecords_DeleteDelayed", cn);
                cmd.CommandType = CommandType.StoredProcedure;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        #endregion
    }
}
