/*
 * Stores advertisements, advertising positions and the links between them through SQL Server
 * stored procedures whose names start with the configured database owner. Every method builds its
 * own connection, command and parameters, and opens the connection only around the call, so the
 * instance keeps no state beyond its three constructor strings. Writes always go through the
 * writable connection string. Reads use the read-only one unless a readFromWriteDB argument asks
 * for the writable one. A new advertisement gets its ID back through an output parameter, and
 * paged ID lists come from a shared paging procedure that can hand the page back in reverse order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Advertisements, advertising positions and their links on SQL Server stored procedures.
    /// </summary>
    public class SqlAdvertisingDataProvider : AdvertisingDataProvider
    {
        /// <summary>
        /// Schema owner put in front of every procedure and table name, as in
        /// owner.spb_Advertising_Get; the constructor replaces this default.
        /// </summary>
        private string databaseOwner = "dbo";
        /// <summary>
        /// Used for every change; the read-only string below serves queries.
        /// </summary>
        private string writableConnectionString = null;
        private string readOnlyConnectionString = null;

        public SqlAdvertisingDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
        {
            this.databaseOwner = databaseOwner;
            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
        }

        #region Private methods to get connection
        /// <summary>
        /// Only constructs the connection, without opening it. A string the SqlConnection
        /// constructor rejects comes out as an SPBException of the data-provider type, while an
        /// unreachable server fails later, at Open.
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
        /// The same wrapping as GetWritableConnection, for the read-only string.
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

        #region Advertising

        public override void CreateUpdateAdvertising(Advertising advertising, DataProviderAction action)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_Advertising_CreateUpdateDelete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)action;
                // On Create the ID is an output for the procedure to fill. On any other action it
                // is the key of the row to change.
                if (action == DataProviderAction.Create)
                    cmd.Parameters.Add("@AdvertisingID", SqlDbType.Int).Direction = ParameterDirection.Output;
                else
                    cmd.Parameters.Add("@AdvertisingID", SqlDbType.Int).Value = advertising.AdvertisingID;
                cmd.Parameters.Add("@PresentAreaID", SqlDbType.Int).Value = advertising.PresentAreaID;
                cmd.Parameters.Add("@OwnerID", SqlDbType.Int).Value = advertising.OwnerID;

                cn.Open();
                // ExecuteNonQuery fills output parameters when it returns, so closing the
                // connection next does not lose the new ID.
                cmd.ExecuteNonQuery();
                cn.Close();

                // Only after Create is the new ID copied into the object, so the caller reads it
                // from advertising.AdvertisingID.
                if (action == DataProviderAction.Create)
                    advertising.AdvertisingID = Convert.ToInt32(cmd.Parameters["@AdvertisingID"].Value);
            }
        }

        /// <summary>
        /// Deletes the advertisement with its links to positions.
        /// </summary>
        public override void DeleteAdvertising(int advertisingID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                // Reuses the create/update procedure with the Delete action, sending the ID and
                // nothing else.
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_Advertising_CreateUpdateDelete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)DataProviderAction.Delete;
                cmd.Parameters.Add("@AdvertisingID", SqlDbType.Int).Value = advertisingID;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        /// <summary>
        /// Null when no row matches.
        /// </summary>
        public override Advertising GetAdvertising(bool readFromWriteDB, int advertisingID)
        {
            Advertising advertising = null;
            // The writable string is used when readFromWriteDB is true, the read-only one
            // otherwise.
            using (SqlConnection cn = readFromWriteDB ? GetWritableConnection() : GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_Advertising_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@AdvertisingID", SqlDbType.Int).Value = advertisingID;

                cn.Open();
                // CloseConnection makes the reader close the connection when it closes; the
                // cn.Close below then finds it already closed, which SqlConnection accepts without
                // error.
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    // Only the first row is mapped; any further rows are ignored, and no row
                    // leaves the result null.
                    if (dr.Read())
                        advertising = PopulateAdvertisingFromIDataReader(dr);
                    dr.Close();
                }
                cn.Close();
            }
            return advertising;
        }

        /// <summary>
        /// The area's advertisement IDs, newest first.
        /// </summary>
        public override BlockPagingID GetAdvertisingIDs(int maxRecords, int pageSize, int pageIndex, int presentAreaID, int? ownerID)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                using (SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_Common_GetPagingRecords", cn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    StringBuilder strWhereClause = new StringBuilder();
                    // The filter is SQL text built from the integer arguments. Area 3 with owner 7
                    // gives "PresentAreaID = 3 and OwnerID = 7". A null ownerID leaves the owner
                    // unfiltered, so every owner's advertisements in the area count.
                    strWhereClause.AppendFormat("PresentAreaID = {0}", presentAreaID);
                    if (ownerID.HasValue)
                        strWhereClause.AppendFormat(" and OwnerID = {0}", ownerID.Value);

                    // Callers count pages from 1 and the procedure counts from 0, so page 1 is
                    // sent as 0 and page 3 as 2.
                    cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex - 1;
                    cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                    // The NOLOCK hint lets the page and the count be read without waiting on
                    // locks, at the price of possibly seeing uncommitted rows.
                    cmd.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = this.databaseOwner + ".spb_Advertisings with (nolock)";
                    cmd.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "AdvertisingID";
                    cmd.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = strWhereClause.ToString();
                    // With @SortFieldIsDesc set, the highest AdvertisingID comes first.
                    cmd.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "AdvertisingID";
                    cmd.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;
                    // Asks for the number of matching rows in @TotalRecords; maxRecords is passed
                    // on unchanged.
                    cmd.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                    cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                    cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                    // Set by the procedure; when it comes back true the list is reversed below.
                    cmd.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                    // The list is filled in the order the rows arrive, which may be the reverse of
                    // the order asked for.
                    List<int> advertisingIDs = new List<int>();
                    cn.Open();
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (dr.Read())
                            advertisingIDs.Add(Convert.ToInt32(dr["AdvertisingID"]));
                        dr.Close();
                    }

                    // Output parameters of a command run with ExecuteReader are filled only once
                    // its reader is closed, so they are read after the reader's using block.
                    int totalRecords = Convert.ToInt32(cmd.Parameters["@TotalRecords"].Value);
                    bool reverseOrder = Convert.ToBoolean(cmd.Parameters["@ReverseOrder"].Value);
                    cn.Close();

                    // Restores descending order: rows returned as 11, 12, 13 become 13, 12, 11.
                    if (reverseOrder)
                        advertisingIDs.Reverse();

                    // The page's IDs travel together with the total of matching rows.
                    return new BlockPagingID(advertisingIDs, totalRecords);
                }
            }
        }

        /// <summary>
        /// Oldest first. The system's own advertisements are those of OwnerID 0.
        /// </summary>
        public override List<int> GetAdvertisings(bool readFromWriteDB, string positionCode, int? ownerID, bool includeSystem)
        {
            // Only IDs come back, in the order the procedure returns them; each advertisement can
            // then be loaded with GetAdvertising.
            List<int> advertisingIDs = new List<int>();
            using (SqlConnection cn = readFromWriteDB ? GetWritableConnection() : GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_Advertisings_GetByPositionCode", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@PositionCode", SqlDbType.NVarChar, 64).Value = positionCode;
                // A null ownerID is sent as SQL NULL rather than as 0, so it stays distinct from
                // the system owner 0.
                cmd.Parameters.Add("@OwnerID", SqlDbType.Int).Value = ownerID.HasValue ? (object)ownerID.Value : DBNull.Value;
                cmd.Parameters.Add("@IncludeSystem", SqlDbType.Bit).Value = includeSystem;

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                        advertisingIDs.Add(Convert.ToInt32(dr["AdvertisingID"]));
                    dr.Close();
                }
                cn.Close();
            }
            return advertisingIDs;
        }

        #endregion

        #region Positions of advertising

        public override List<AdvertisingPosition> GetPositionsOfAdvertising(int advertisingID)
        {
            // Returns an empty list, not null, when the advertisement has no positions.
            List<AdvertisingPosition> positions = new List<AdvertisingPosition>();
            // Always the read-only string; this method has no readFromWriteDB choice.
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_AdvertisingPositions_GetByAdvertisingID", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@AdvertisingID", SqlDbType.Int).Value = advertisingID;

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                        positions.Add(PopulateAdvertisingPositionFromIDataReader(dr));
                    dr.Close();
                }
                cn.Close();
            }
            return positions;
        }

        /// <summary>
        /// The advertisement's positions become exactly those of positionCodes (null: none), one
        /// call per code over one open connection.
        /// </summary>
        public override void UpdatePositionsOfAdvertising(int advertisingID, List<string> positionCodes)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                // Every existing link of the advertisement is removed first, so the codes given
                // replace the old set rather than add to it.
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_AdvertisingsInPositions_Delete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@AdvertisingID", SqlDbType.Int).Value = advertisingID;

                cn.Open();
                cmd.ExecuteNonQuery();

                // A null list stops after the delete, which is how DeletePositionsOfAdvertising
                // clears the links; an empty list does the same.
                if (positionCodes != null)
                {
                    // The same command is reused. Its text switches to the create procedure,
                    // @AdvertisingID stays, and @PositionCode is added once, so each pass only
                    // sets the code. Codes A and B make one delete call followed by two create
                    // calls on the one open connection.
                    cmd.CommandText = this.databaseOwner + ".spb_AdvertisingsInPositions_Create";
                    SqlParameter pamPositionCode = cmd.Parameters.Add("@PositionCode", SqlDbType.NVarChar, 64);
                    foreach (string positionCode in positionCodes)
                    {
                        pamPositionCode.Value = positionCode;
                        cmd.ExecuteNonQuery();
                    }
                }
                cn.Close();
            }
        }

        public override void DeletePositionsOfAdvertising(int advertisingID)
        {
            // Passing null makes the update run only its delete step.
            UpdatePositionsOfAdvertising(advertisingID, null);
        }

        #endregion

        #region AdvertisingPosition

        public override void CreateUpdateAdvertisingPosition(AdvertisingPosition advertisingPosition, DataProviderAction action)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                // One procedure creates, updates or deletes, chosen by @Action. Positions are
                // keyed by their code, so no ID comes back and nothing is written into the object.
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_AdvertisingPosition_CreateUpdateDelete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)action;
                cmd.Parameters.Add("@PositionCode", SqlDbType.NVarChar, 64).Value = advertisingPosition.PositionCode;
                cmd.Parameters.Add("@PresentAreaID", SqlDbType.Int).Value = advertisingPosition.PresentAreaID;
                cmd.Parameters.Add("@Width", SqlDbType.Int).Value = advertisingPosition.Width;
                cmd.Parameters.Add("@Height", SqlDbType.Int).Value = advertisingPosition.Height;
                // A null description or image URL is sent as an empty string rather than SQL NULL.
                cmd.Parameters.Add("@Description", SqlDbType.NVarChar, 512).Value = advertisingPosition.Description ?? string.Empty;
                cmd.Parameters.Add("@Maximum", SqlDbType.Int).Value = advertisingPosition.Maximum;
                cmd.Parameters.Add("@AllowSystem", SqlDbType.Bit).Value = advertisingPosition.AllowSystem;
                cmd.Parameters.Add("@ImageUrl", SqlDbType.NVarChar, 256).Value = advertisingPosition.ImageUrl ?? string.Empty;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        /// <summary>
        /// Deletes the position with its links to advertisements.
        /// </summary>
        public override void DeleteAdvertisingPosition(string positionCode)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                // Delete sends only the action and the code to the shared procedure.
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_AdvertisingPosition_CreateUpdateDelete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)DataProviderAction.Delete;
                cmd.Parameters.Add("@PositionCode", SqlDbType.NVarChar, 64).Value = positionCode;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        /// <summary>
        /// Null when no row matches.
        /// </summary>
        public override AdvertisingPosition GetAdvertisingPosition(bool readFromWriteDB, string positionCode)
        {
            AdvertisingPosition position = null;
            // The writable string when readFromWriteDB is true, the read-only one otherwise.
            using (SqlConnection cn = readFromWriteDB ? GetWritableConnection() : GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_AdvertisingPosition_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@PositionCode", SqlDbType.NVarChar, 64).Value = positionCode;

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    // Only the first matching row is mapped; with none, the result stays null.
                    if (dr.Read())
                        position = PopulateAdvertisingPositionFromIDataReader(dr);
                    dr.Close();
                }
                cn.Close();
            }
            return position;
        }

        public override List<string> GetAdvertisingPositionCodes(int? presentAreaID, bool? allowSystem)
        {
            List<string> positionCodes = new List<string>();
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_AdvertisingPositions_GetCodes", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                // Each null filter is sent as SQL NULL, while a value is passed as given.
                cmd.Parameters.Add("@PresentAreaID", SqlDbType.Int).Value = presentAreaID.HasValue ? (object)presentAreaID.Value : DBNull.Value;
                cmd.Parameters.Add("@AllowSystem", SqlDbType.Bit).Value = allowSystem.HasValue ? (object)allowSystem.Value : DBNull.Value;

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                        positionCodes.Add(Convert.ToString(dr["PositionCode"]));
                    dr.Close();
                }
                cn.Close();
            }
            return positionCodes;
        }

        #endregion
    }
}
