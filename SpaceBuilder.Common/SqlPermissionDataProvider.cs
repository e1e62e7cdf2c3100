/*
 * Reads permission items and reads and writes the permission grants attached to user roles and to
 * user ranks, all through stored procedures. Role and rank handling differ only in procedure and
 * owner-parameter names, so both pairs of public methods hand off to the same two private helpers.
 * Reads go to the read-only connection string except when a caller asks for the writable one;
 * writes always use the writable one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Permission items and the grants of user roles and user ranks on SQL Server stored
    /// procedures.
    /// </summary>
    public class SqlPermissionDataProvider : PermissionDataProvider
    {
        /// <summary>
        /// Prefix for every procedure name; with "dbo" the helpers build names such as
        /// dbo.spb_PermissionItemInUserRank_Update.
        /// </summary>
        private string databaseOwner = "dbo";
        private string writableConnectionString = null;
        private string readOnlyConnectionString = null;

        public SqlPermissionDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
        {
            this.databaseOwner = databaseOwner;
            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
        }

        #region Private methods to get connection
        /// <summary>
        /// Constructing the connection only parses the string, so a malformed connection string
        /// surfaces here as an SPBException of the data-provider type rather than on Open.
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

        /// <summary>
        /// Returns items in the order the procedure yields them; an empty table gives an empty
        /// list.
        /// </summary>
        public override List<PermissionItem> GetPermissionItems()
        {
            List<PermissionItem> items = new List<PermissionItem>();
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_PermissionItems_GetAll", cn);
                cmd.CommandType = CommandType.StoredProcedure;

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                        items.Add(PopulatePermissionItemFromIDataReader(dr));
                    dr.Close();
                }
                cn.Close();
            }
            return items;
        }

        /// <summary>
        /// Stores each given grant of the role; grants of other items stay.
        /// </summary>
        public override void UpdatePermissionItemRolesInUserRole(int roleID, List<PermissionItemRole> itemRoles)
        {
            // The role and rank updates differ only in procedure name and the name of the owner
            // parameter, so both delegate to one helper.
            UpdatePermissionItemRoles("spb_PermissionItemInUserRole_Update", "@RoleID", roleID, itemRoles);
        }

        /// <summary>
        /// Stores each given grant of the rank; grants of other items stay.
        /// </summary>
        public override void UpdatePermissionItemRolesInUserRank(int rank, List<PermissionItemRole> itemRoles)
        {
            UpdatePermissionItemRoles("spb_PermissionItemInUserRank_Update", "@Rank", rank, itemRoles);
        }

        public override PermissionCollection GetPermissionItemRolesInUserRole(bool readFromWriteDB, int roleID, int applicationID)
        {
            // readFromWriteDB picks the writable connection; the using block disposes the
            // connection after the helper has read and closed it.
            using (SqlConnection cn = readFromWriteDB ? GetWritableConnection() : GetReadOnlyConnection())
                return GetPermissionItemRoles(cn, "spb_PermissionItemsInUserRole_Get", "@RoleID", roleID, applicationID);
        }

        public override PermissionCollection GetPermissionItemRolesInUserRank(int rank, int applicationID)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
                return GetPermissionItemRoles(cn, "spb_PermissionItemsInUserRank_Get", "@Rank", rank, applicationID);
        }

        /// <summary>
        /// One call per grant over one open connection.
        /// </summary>
        private void UpdatePermissionItemRoles(string procedureName, string ownerParameterName, int ownerID, List<PermissionItemRole> itemRoles)
        {
            // Parameters are declared once and only their values change per grant; an empty list
            // opens and closes the connection without any call. For a role, ownerParameterName is
            // "@RoleID" and ownerID the role's ID.
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + "." + procedureName, cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add(ownerParameterName, SqlDbType.Int).Value = ownerID;
                cmd.Parameters.Add("@ItemKey", SqlDbType.NVarChar, 64);
                cmd.Parameters.Add("@AllowType", SqlDbType.Int);
                cmd.Parameters.Add("@AllowedValue", SqlDbType.Real);
                cmd.Parameters.Add("@IsLocked", SqlDbType.Bit);

                cn.Open();
                foreach (PermissionItemRole itemRole in itemRoles)
                {
                    cmd.Parameters["@ItemKey"].Value = itemRole.ItemKey;
                    // The enum goes to the database as its integer value.
                    cmd.Parameters["@AllowType"].Value = (int)itemRole.AllowType;
                    cmd.Parameters["@AllowedValue"].Value = itemRole.AllowedValue;
                    cmd.Parameters["@IsLocked"].Value = itemRole.IsLocked;
                    cmd.ExecuteNonQuery();
                }
                cn.Close();
            }
        }

        /// <summary>
        /// The grants of a role or rank for one application, keyed by item key.
        /// </summary>
        private PermissionCollection GetPermissionItemRoles(SqlConnection cn, string procedureName, string ownerParameterName, int ownerID, int applicationID)
        {
            // ApplicationID is set before reading, so even with no rows the returned collection
            // records which application it covers.
            PermissionCollection permissions = new PermissionCollection();
            permissions.ApplicationID = applicationID;

            SqlCommand cmd = new SqlCommand(this.databaseOwner + "." + procedureName, cn);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(ownerParameterName, SqlDbType.Int).Value = ownerID;
            cmd.Parameters.Add("@ApplicationID", SqlDbType.Int).Value = applicationID;

            // Opens the connection given by the caller, so it must arrive unopened;
            // CloseConnection then closes it when the reader is closed.
            cn.Open();
            using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
            {
                while (dr.Read())
                {
                    PermissionItemRole itemRole = PopulatePermissionItemRoleFromIDataReader(dr);
                    // Indexing by ItemKey means a key returned twice keeps only the last grant
                    // read.
                    permissions[itemRole.ItemKey] = itemRole;
                }
                dr.Close();
            }
            cn.Close();
            return permissions;
        }
    }
}
