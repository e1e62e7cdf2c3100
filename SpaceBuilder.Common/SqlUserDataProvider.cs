/*
 * Looks up users, roles and users' role IDs, and writes a user's database quota used, through
 * stored procedures whose names are prefixed with the configured schema. Each call builds its
 * command on a new connection that its using block disposes. Single-row lookups map at most the
 * first row with the base class's populate methods, while the role-ID lookup collects every row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Users and roles on SQL Server stored procedures. Reads use the read-only connection string
    /// and writes the writable one.
    /// </summary>
    public class SqlUserDataProvider : UserDataProvider
    {
        /// <summary>
        /// Schema prefix for procedure names; the default is always replaced by the constructor.
        /// </summary>
        private string databaseOwner = "dbo";
        private string writableConnectionString = null;
        private string readOnlyConnectionString = null;

        public SqlUserDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
        {
            this.databaseOwner = databaseOwner;
            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
        }

        #region Private methods to get connection
        /// <summary>
        /// A malformed connection string makes the SqlConnection constructor throw; the exception
        /// is replaced by an SPBException of the data-provider type.
        /// </summary>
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
        #endregion

        public override User GetUser(int userID)
        {
            User user = null;
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_User_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    // Only the first row is mapped and any further rows are ignored; with no row,
                    // user stays null.
                    if (dr.Read())
                        user = PopulateUserFromIDataReader(dr);
                    dr.Close();
                }
                // The reader's CloseConnection has already closed cn, and Close on a closed
                // connection does nothing.
                cn.Close();
            }
            return user;
        }

        /// <summary>
        /// Same flow as the lookup by ID, keyed by user name.
        /// </summary>
        public override User GetUser(string userName)
        {
            User user = null;
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_User_GetByUserName", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserName", SqlDbType.NVarChar, 64).Value = userName;

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    if (dr.Read())
                        user = PopulateUserFromIDataReader(dr);
                    dr.Close();
                }
                cn.Close();
            }
            return user;
        }

        public override void UpdateDatabaseQuotaUsed(int userID, int databaseQuotaUsed)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_User_UpdateDatabaseQuotaUsed", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                // The caller's figure is passed to the procedure unchanged.
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;
                cmd.Parameters.Add("@DatabaseQuotaUsed", SqlDbType.Int).Value = databaseQuotaUsed;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        public override Role GetRole(int roleID)
        {
            Role role = null;
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_Role_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@RoleID", SqlDbType.Int).Value = roleID;

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    // Null when the procedure returns no row.
                    if (dr.Read())
                        role = PopulateRoleFromIDataReader(dr);
                    dr.Close();
                }
                cn.Close();
            }
            return role;
        }

        public override List<int> GetUserRoleIDs(int userID)
        {
            List<int> roleIDs = new List<int>();
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_UsersInRoles_GetRoleIDs", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    // One ID per row in the order returned. A user with no roles gets an empty
                    // list, and a repeated RoleID appears twice.
                    while (dr.Read())
                        roleIDs.Add(Convert.ToInt32(dr["RoleID"]));
                    dr.Close();
                }
                cn.Close();
            }
            return roleIDs;
        }
    }
}
