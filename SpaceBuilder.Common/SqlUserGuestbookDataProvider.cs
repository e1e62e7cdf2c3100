/*
 * Stores and reads user guestbooks and guestbook posts in SQL Server through stored procedures,
 * each named with the configured owner prefix. Writes run on the writable connection string.
 * Single-item reads and the user paging query run on the read-only one. GetGuestbook persists a
 * new guestbook through CreateUpdateGuestbook when none exists, so a guestbook record is made on
 * first read. The list-based update and delete methods reuse one command on one open connection
 * and change only @PostID per item. The two paging methods build FROM and WHERE text for the
 * shared paging procedure and wrap the returned post IDs and total count in a BlockPagingID.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Sql;
using System.Text;
using System.Collections.Generic;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Every method opens its own connection inside a using block, so the connection is disposed
    /// even when a command throws.
    /// </summary>
    public class SqlUserGuestbookDataProvider : UserGuestbookDataProvider
    {
        /// <summary>
        /// Prefixed to every procedure name and written into the FROM clause text of both paging
        /// queries; the constructor replaces the "dbo" default with whatever it is given.
        /// </summary>
        private string databaseOwner = "dbo";
        private string writableConnectionString = null;
        private string readOnlyConnectionString = null;

        /// <summary>
        /// Stores the three values as given, without checks; an empty or malformed connection
        /// string only surfaces when a connection is built or opened.
        /// </summary>
        public SqlUserGuestbookDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
        {
            this.databaseOwner = databaseOwner;
            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
        }

        /// <summary>
        /// Builds but does not open the connection; callers open it themselves. Any exception from
        /// the SqlConnection constructor, such as a malformed connection string, is rethrown as an
        /// SPBException of the data-provider type, and the original exception is not kept.
        /// </summary>
        private SqlConnection GetWritableConnection()
        {
            try {
                return new SqlConnection(writableConnectionString);
            } catch { throw new SPBException(ExceptionTypes.Instance().DataProvider(), "SQL Connection String is invalid."); }
        }

        /// <summary>
        /// Same as GetWritableConnection, but uses the read-only connection string; the reader
        /// methods here use it for fetching single items and for the user paging query.
        /// </summary>
        private SqlConnection GetReadOnlyConnection()
        {
            try {
                return new SqlConnection(readOnlyConnectionString);
            } catch { throw new SPBException(ExceptionTypes.Instance().DataProvider(), "SQL Connection String is invalid."); }
        }

        public override void CreateUpdateGuestbook(Guestbook guestbook, DataProviderAction action)
        {
            using (SqlConnection myConnection = GetWritableConnection())
            {
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_UserGuestbook_CreateUpdateDelete", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@Action", SqlDbType.Int).Value = (int)action;
                if (action == DataProviderAction.Create || action == DataProviderAction.Update)
                {
                    myCommand.Parameters.Add("@GuestbookID", SqlDbType.Int).Value = guestbook.GuestbookID;
                    myCommand.Parameters.Add("@IsActive", SqlDbType.Bit).Value = guestbook.IsActive;
                    myCommand.Parameters.Add("@MostRecentPostDate", SqlDbType.DateTime).Value = guestbook.MostRecentPostDate;
                    myCommand.Parameters.Add("@EnableAnonymousPosting", SqlDbType.Bit).Value = guestbook.EnableAnonymousPosting;
                    myCommand.Parameters.Add("@PostCount", SqlDbType.Int).Value = guestbook.PostCount;
                    SerializerData serializerData = guestbook.GetSerializerData();
                    myCommand.Parameters.Add("@PropertyNames", SqlDbType.NText).Value = serializerData.Keys;
                    myCommand.Parameters.Add("@PropertyValues", SqlDbType.NText).Value = serializerData.Values;
                }

                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();
            }
        }

        /// <summary>
        /// Reads at most the first row returned. If none is found, a new Guestbook carrying only
        /// the requested ID is saved with the Create action and returned as constructed, not
        /// re-read. So this method does not return null, and apart from the ID the new object holds
        /// Guestbook's default values.
        /// </summary>
        public override Guestbook GetGuestbook(int guestbookID)
        {
            Guestbook guestbook = null;
            using (SqlConnection myConnection = GetReadOnlyConnection())
            {
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_UserGuestbook_Get", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@GuestbookID", SqlDbType.Int).Value = guestbookID;

                myConnection.Open();
                // CommandBehavior.CloseConnection closes the connection when the reader closes, so
                // the Close call after the block finds it already closed, which SqlConnection
                // ignores.
                using (SqlDataReader reader = myCommand.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    if (reader.Read())
                    {
                        guestbook = GuestbookDataProvider.PopulateGuestbookFromIDataReader(reader);
                    }
                    reader.Close();
                }
                myConnection.Close();
            }

            // The create call opens a separate writable connection; the read-only one is already
            // closed at this point.
            if (guestbook == null)
            {
                guestbook = new Guestbook();
                guestbook.GuestbookID = guestbookID;
                CreateUpdateGuestbook(guestbook, DataProviderAction.Create);
            }

            return guestbook;
        }

        #region For User
        public override void CreateGuestbookPost(GuestbookPost post)
        {
            using (SqlConnection myConnection = GetWritableConnection())
            {
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_UserGuestbookPost_CreateUpdateDelete", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                post.PostDate = DateTime.Now;
                myCommand.Parameters.Add("@Action", SqlDbType.Int).Value = (int)DataProviderAction.Create;
                myCommand.Parameters.Add("@PostID", SqlDbType.Int).Direction = ParameterDirection.Output;
                myCommand.Parameters.Add("@ParentID", SqlDbType.Int).Value = post.ParentID;
                myCommand.Parameters.Add("@ParentUserID", SqlDbType.Int).Value = post.ParentUserID;
                myCommand.Parameters.Add("@IsPrivate", SqlDbType.Bit).Value = post.IsPrivate;
                myCommand.Parameters.Add("@GuestbookID", SqlDbType.Int).Value = post.GuestbookID;
                myCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = post.UserID;
                // The explicit sizes (256, 512 and 64 characters for author, subject and host
                // address) set the maximum length each parameter sends.
                myCommand.Parameters.Add("@Author", SqlDbType.NVarChar, 256).Value = post.Author;
                myCommand.Parameters.Add("@Subject", SqlDbType.NVarChar, 512).Value = post.Subject;
                myCommand.Parameters.Add("@Body", SqlDbType.NText).Value = post.Body;
                myCommand.Parameters.Add("@IsApproved", SqlDbType.Bit).Value = post.IsApproved;
                myCommand.Parameters.Add("@AuditingStatus", SqlDbType.Int).Value = (int)post.AuditingStatus;
                myCommand.Parameters.Add("@UserHostAddress", SqlDbType.NVarChar, 64).Value = post.UserHostAddress;
                SerializerData serializerData = post.GetSerializerData();
                myCommand.Parameters.Add("@PropertyNames", SqlDbType.NText).Value = serializerData.Keys;
                myCommand.Parameters.Add("@PropertyValues", SqlDbType.NText).Value = serializerData.Values;

                myConnection.Open();
                myCommand.ExecuteNonQuery();
                post.PostID = Convert.ToInt32(myCommand.Parameters["@PostID"].Value);
                myConnection.Close();

            }
        }

        public override void UpdatePostApprovalStatus(List<int> postIDs, bool isApproved)
        {
            using (SqlConnection myConnection = GetWritableConnection())
            {
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_UserGuestbookPost_UpdateApprovalStatus", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@PostID", SqlDbType.Int);
                myCommand.Parameters.Add("@IsApproved", SqlDbType.Bit).Value = isApproved;

                myConnection.Open();

                foreach (int postID in postIDs)
                {
                    myCommand.Parameters["@PostID"].Value = postID;
                    myCommand.ExecuteNonQuery();
                }

                myConnection.Close();
            }
        }

        /// <summary>
        /// Works the same way as UpdatePostApprovalStatus, one execution per ID and no transaction,
        /// but sends the auditing status as its integer enum value.
        /// </summary>
        public override void UpdatePostAuditingStatus(List<int> postIDs, AuditingStatuses auditingStatus)
        {
            using (SqlConnection myConnection = GetWritableConnection())
            {
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_UserGuestbookPost_UpdateAuditingStatus", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@PostID", SqlDbType.Int);
                myCommand.Parameters.Add("@AuditingStatus", SqlDbType.Int).Value = (int)auditingStatus;

                myConnection.Open();

                foreach (int postID in postIDs)
                {
                    myCommand.Parameters["@PostID"].Value = postID;
                    myCommand.ExecuteNonQuery();
                }

                myConnection.Close();
            }
        }

        public override void DeleteGuestbookPost(int postID)
        {
            using (SqlConnection myConnection = GetWritableConnection())
            {
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_UserGuestbookPost_CreateUpdateDelete", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@Action", SqlDbType.Int).Value = (int)DataProviderAction.Delete;
                myCommand.Parameters.Add("@PostID", SqlDbType.Int).Value = postID;

                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();
            }
        }

        /// <summary>
        /// Deletes in a loop over one prepared command; a failure partway leaves the posts already
        /// deleted removed, and duplicate IDs simply run the delete again.
        /// </summary>
        public override void DeleteGuestbookPost(List<int> postIDs)
        {
            using (SqlConnection myConnection = GetWritableConnection())
            {
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_UserGuestbookPost_CreateUpdateDelete", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@Action", SqlDbType.Int).Value = (int)DataProviderAction.Delete;
                myCommand.Parameters.Add("@PostID", SqlDbType.Int);

                myConnection.Open();

                foreach (int postID in postIDs)
                {
                    myCommand.Parameters["@PostID"].Value = postID;
                    myCommand.ExecuteNonQuery();
                }

                myConnection.Close();
            }
        }

        /// <summary>
        /// The count comes from ExecuteScalar, which returns the first column of the first row. If
        /// the procedure returns no rows, ExecuteScalar gives null and Convert.ToInt32(null) yields
        /// 0, so the method reports 0 deletions.
        /// </summary>
        public override int BatchDeleteGuestbookPosts(int beforeDays)
        {
            using (SqlConnection myConnection = GetWritableConnection())
            {
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_UserGuestbookPosts_BatchDelete", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@beforeDays", SqlDbType.Int).Value = beforeDays;

                myConnection.Open();
                int deletedCount = Convert.ToInt32(myCommand.ExecuteScalar());
                myConnection.Close();
                return deletedCount;
            }
        }

        /// <summary>
        /// Returns null when no row matches, unlike GetGuestbook, which creates the missing record.
        /// </summary>
        public override SpaceBuilder.Common.GuestbookPost GetGuestbookPost(int postID)
        {
            GuestbookPost guestbookPost = null;
            using (SqlConnection myConnection = GetReadOnlyConnection())
            {
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_UserGuestbookPost_Get", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@PostID", SqlDbType.Int).Value = postID;

                myConnection.Open();
                using (SqlDataReader reader = myCommand.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    if (reader.Read())
                    {
                        guestbookPost = GuestbookDataProvider.PopulateGuestbookPostFromIDataReader(reader);
                    }
                    reader.Close();
                }
                myConnection.Close();
            }

            return guestbookPost;
        }

        /// <summary>
        /// Each filter is appended with a leading " and ". The guestbook filter is always present,
        /// so the WHERE text is never empty here. Only integers and enum integer values are
        /// formatted into the text. pageIndex is taken as 1-based and sent as 0-based; for example,
        /// page 1 is sent as 0.
        /// </summary>
        public override BlockPagingID GetGuestbookPosts(int maxRecords, int pageSize, int pageIndex, int guestBookID, ApprovalStatuses? approvalStatus, AuditingStatusesForDisplay? auditingStatusForDisplay)
        {
            using (SqlConnection myConnection = GetReadOnlyConnection())
            {
                using (SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_Common_GetPagingRecords", myConnection))
                {
                    myCommand.CommandType = CommandType.StoredProcedure;

                    StringBuilder fromSql = new StringBuilder();
                    fromSql.AppendFormat(" {0}.spb_UserGuestbookPosts with (nolock) ", databaseOwner);

                    StringBuilder whereSql = new StringBuilder();
                    whereSql.AppendFormat(" and GuestbookID={0} ", guestBookID);

                    if (approvalStatus.HasValue)
                        whereSql.AppendFormat(" and IsApproved = {0} ", (int)approvalStatus.Value);

                    // The four single statuses match exactly. The two combined statuses select
                    // every AuditingStatus above their own integer value. Any other enum value
                    // adds no condition.
                    if (auditingStatusForDisplay.HasValue)
                    {
                        switch (auditingStatusForDisplay.Value)
                        {
                            case AuditingStatusesForDisplay.Rejected:
                            case AuditingStatusesForDisplay.Waiting:
                            case AuditingStatusesForDisplay.Again:
                            case AuditingStatusesForDisplay.Approved:
                                whereSql.AppendFormat(" and AuditingStatus={0} ", (int)auditingStatusForDisplay.Value);
                                break;
                            case AuditingStatusesForDisplay.WaitingOrRejected:
                            case AuditingStatusesForDisplay.WaitingOrApproved:
                                whereSql.AppendFormat(" and AuditingStatus > {0} ", (int)auditingStatusForDisplay.Value);
                                break;

                        }
                    }
                    // Removes the first five characters, the leading " and ". For example, " and
                    // GuestbookID=7  and IsApproved = 1 " becomes "GuestbookID=7  and IsApproved =
                    // 1 ".
                    if (whereSql.Length > 0) whereSql.Remove(0, 5);

                    myCommand.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex - 1;
                    myCommand.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                    myCommand.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromSql.ToString();
                    // Only PostID is selected, sorted descending by PostID. The full posts are not
                    // loaded here; the caller gets IDs alone.
                    myCommand.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "PostID";
                    myCommand.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = whereSql.ToString();
                    myCommand.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "PostID";
                    myCommand.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;
                    myCommand.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                    myCommand.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                    myCommand.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                    myCommand.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                    List<int> ids = new List<int>();
                    myConnection.Open();
                    using (SqlDataReader myDataReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (myDataReader.Read())
                        {
                            ids.Add(Convert.ToInt32(myDataReader["PostID"]));
                        }
                        myDataReader.Close();
                    }
                    // Output parameters are read only after the reader is closed, because
                    // SqlCommand fills them once the result set has been fully consumed.
                    int totalRecords = Convert.ToInt32(myCommand.Parameters["@TotalRecords"].Value);
                    bool reverseOrder = Convert.ToBoolean(myCommand.Parameters["@ReverseOrder"].Value);

                    myConnection.Close();

                    // When the procedure reports @ReverseOrder, the collected IDs are reversed
                    // before being wrapped with the total count.
                    if (reverseOrder) ids.Reverse();

                    return new BlockPagingID(ids, totalRecords);
                }
            }
        }
        #endregion

        #region For Administrator
        /// <summary>
        /// Same paging flow as GetGuestbookPosts, but across all guestbooks, with an optional
        /// auditing filter and an optional author filter. This method opens its connection from the
        /// writable connection string.
        /// </summary>
        public override BlockPagingID GetGuestbookPostsForAdmin(int maxRecords, int pageSize, int pageIndex,
            AuditingStatusesForDisplay? auditingStatusForDisplay, int? userID)
        {
            using (SqlConnection myConnection = GetWritableConnection())
            {
                using (SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_Common_GetPagingRecords", myConnection))
                {
                    myCommand.CommandType = CommandType.StoredProcedure;

                    StringBuilder fromSql = new StringBuilder();
                    fromSql.AppendFormat(" {0}.spb_UserGuestbookPosts with (nolock) ", databaseOwner);

                    StringBuilder whereSql = new StringBuilder();


                    if (auditingStatusForDisplay.HasValue)
                    {
                        switch (auditingStatusForDisplay.Value)
                        {
                            case AuditingStatusesForDisplay.Rejected:
                            case AuditingStatusesForDisplay.Waiting:
                            case AuditingStatusesForDisplay.Again:
                            case AuditingStatusesForDisplay.Approved:
                                whereSql.AppendFormat(" and AuditingStatus={0} ", (int)auditingStatusForDisplay.Value);
                                break;
                            case AuditingStatusesForDisplay.WaitingOrRejected:
                            case AuditingStatusesForDisplay.WaitingOrApproved:
                                whereSql.AppendFormat(" and AuditingStatus > {0} ", (int)auditingStatusForDisplay.Value);
                                break;

                        }
                    }

                    // Only a positive userID filters by author; null, 0 or a negative value leaves
                    // posts from every user.
                    if (userID.HasValue && userID.Value > 0)
                    {
                        whereSql.AppendFormat(" and UserID={0} ", userID.Value);
                    }

                    // With no filters the WHERE text stays empty. This guard skips the Remove,
                    // which would otherwise throw ArgumentOutOfRangeException on an empty builder,
                    // and the procedure receives an empty WHERE clause.
                    if (whereSql.Length > 0) whereSql.Remove(0, 5);

                    myCommand.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex - 1;
                    myCommand.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                    myCommand.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromSql.ToString();
                    myCommand.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "PostID";
                    myCommand.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = whereSql.ToString();
                    myCommand.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "PostID";
                    myCommand.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;
                    myCommand.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                    myCommand.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                    myCommand.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                    myCommand.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                    List<int> ids = new List<int>();
                    myConnection.Open();
                    using (SqlDataReader myDataReader = myCommand.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (myDataReader.Read())
                        {
                            ids.Add(Convert.ToInt32(myDataReader["PostID"]));
                        }
                        myDataReader.Close();
                    }
                    int totalRecords = Convert.ToInt32(myCommand.Parameters["@TotalRecords"].Value);
                    bool reverseOrder = Convert.ToBoolean(myCommand.Parameters["@ReverseOrder"].Value);

                    myConnection.Close();

                    if (reverseOrder) ids.Reverse();

                    return new BlockPagingID(ids, totalRecords);
                }
            }
        }
        #endregion
    }
}
