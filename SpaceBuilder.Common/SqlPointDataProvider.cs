/*
 * Writes point records and reads the point values set for each point item, through stored
 * procedures. Each method builds a new connection from one of two connection strings, read-only
 * for the item lookup and writable for the two inserts, and runs a single procedure over it. The
 * item values come back as a dictionary keyed by item key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Point records on SQL Server stored procedures.
    /// </summary>
    public class SqlPointDataProvider : PointDataProvider
    {
        /// <summary>
        /// Prefix joined to every procedure name, so "dbo" gives calls like
        /// dbo.spb_UserPointRecord_Create.
        /// </summary>
        private string databaseOwner = "dbo";
        private string writableConnectionString = null;
        private string readOnlyConnectionString = null;

        public SqlPointDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
        {
            this.databaseOwner = databaseOwner;
            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
        }

        /// <summary>
        /// Constructing the connection parses the string without opening it; a malformed string is
        /// rethrown as an SPBException of the data-provider type.
        /// </summary>
        private SqlConnection GetReadOnlyConnection()
        {
            try
            {
                return new SqlConnection(this.readOnlyConnectionString);
            }
            catch
            {
                throw new SPBException(ExceptionTypes.Instance().DataProvider(), "SQL Connection String is invalid.");
            }
        }

        private SqlConnection GetWritableConnection()
        {
            try
            {
                return new SqlConnection(this.writableConnectionString);
            }
            catch
            {
                throw new SPBException(ExceptionTypes.Instance().DataProvider(), "SQL Connection String is invalid.");
            }
        }

        /// <summary>
        /// Records a trade of points against the system rather than a user, so no user ID is sent.
        /// </summary>
        public override void CreateSystemTradePointRecord(int tradePoints, string itemName, string description)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_SystemTradePointRecord_Create", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@TradePoints", SqlDbType.Int).Value = tradePoints;
                cmd.Parameters.Add("@ItemName", SqlDbType.NVarChar, 256).Value = itemName;
                cmd.Parameters.Add("@Description", SqlDbType.NVarChar, 512).Value = description;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }
    
        /// <summary>
        /// Builds each role from three columns of the row; a repeated ItemKey keeps the last row
        /// read.
        /// </summary>
        public override Dictionary<string, UserPointItemRole> GetUserPointItemRoles()
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_UserPointItemRoles_GetAll", cn);
                cmd.CommandType = CommandType.StoredProcedure;

                Dictionary<string, UserPointItemRole> roles = new Dictionary<string, UserPointItemRole>();
                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        UserPointItemRole role = new UserPointItemRole();
                        role.ItemKey = Convert.ToString(dr["ItemKey"]);
                        role.ItemName = Convert.ToString(dr["ItemName"]);
                        role.Points = Convert.ToInt32(dr["Points"]);
                        roles[role.ItemKey] = role;
                    }
                }
                // Returning inside the using blocks disposes the reader and the connection; with
                // CloseConnection, disposing the reader closes the connection too.
                return roles;
            }
        }

        /// <summary>
        /// Sends the record's fields as they are; any changes that follow from the new record are
        /// left to the procedure.
        /// </summary>
        public override void CreateUserPointRecord(UserPointRecord record)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_UserPointRecord_Create", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = record.UserID;
                cmd.Parameters.Add("@ItemName", SqlDbType.NVarChar, 256).Value = record.ItemName;
                cmd.Parameters.Add("@Description", SqlDbType.NVarChar, 512).Value = record.Description;
                cmd.Parameters.Add("@Points", SqlDbType.Int).Value = record.Points;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }
    }
}
