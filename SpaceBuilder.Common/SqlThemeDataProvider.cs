/*
 * Stores and reads owners' widget instances through stored procedures whose names are prefixed
 * with the configured schema. Each call opens a new connection from one of two connection strings.
 * Lookups by ID and by zone share ReadWidgetInstances, which maps each row through the base
 * class's PopulateWidgetInstanceFromIDataReader. Page-wide calls first turn a theme's page into a
 * comma-separated list of its zone IDs through GetZoneIDs, which asks Themes for the layout and
 * zones, and pass only that list and the owner to the procedure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Widget instances on SQL Server stored procedures. The zones of a theme's page come from the
    /// theme's file, through Themes.
    /// </summary>
    public class SqlThemeDataProvider : ThemeDataProvider
    {
        /// <summary>
        /// Schema prefix joined to every procedure name with a dot, e.g. "dbo" gives
        /// "dbo.spb_WidgetInstance_Get"; the initial value is always replaced by the constructor's
        /// argument.
        /// </summary>
        private string databaseOwner = "dbo";
        private string writableConnectionString = null;
        private string readOnlyConnectionString = null;

        public SqlThemeDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
        {
            this.databaseOwner = databaseOwner;
            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
        }

        #region Private methods to get connection
        /// <summary>
        /// The SqlConnection constructor parses the connection string, so a malformed one fails
        /// here, before any command is built; any exception is replaced by an SPBException of the
        /// data-provider type.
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
        /// Stores the instance, with the widget XML of its current state, at its DisplayOrder in
        /// its zone, and sets its InstanceID.
        /// </summary>
        public override void InsertWidgetInstance(WidgetInstance widgetInstance)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                // The connection is opened only after all parameters are set, so it is held just
                // for the execution, and the using block disposes it even when the call throws.
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_WidgetInstance_Insert", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                // Output parameter through which the procedure hands back the new row's ID.
                cmd.Parameters.Add("@InstanceID", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@OwnerID", SqlDbType.Int).Value = widgetInstance.OwnerID;
                cmd.Parameters.Add("@WidgetID", SqlDbType.NVarChar, 64).Value = widgetInstance.WidgetID;
                cmd.Parameters.Add("@ZoneID", SqlDbType.Int).Value = widgetInstance.ZoneID;
                cmd.Parameters.Add("@DisplayOrder", SqlDbType.Int).Value = widgetInstance.DisplayOrder;
                // The instance is serialized at the time of the call, so later changes to the
                // object are stored only by UpdateWidgetInstance.
                cmd.Parameters.Add("@WidgetXml", SqlDbType.NText).Value = widgetInstance.ToXmlString();

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();

                // Read after execution, when output values are filled in; if the value comes back
                // null, Convert.ToInt32 of DBNull throws InvalidCastException and InstanceID keeps
                // its old value.
                widgetInstance.InstanceID = Convert.ToInt32(cmd.Parameters["@InstanceID"].Value);
            }
        }

        /// <summary>
        /// Stores the instance's display order and the widget XML of its current state (its user
        /// preferences).
        /// </summary>
        public override void UpdateWidgetInstance(WidgetInstance widgetInstance)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                // Only display order and XML are sent, so owner, widget and zone stay as stored; a
                // change of zone goes through MoveWidgetInstance.
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_WidgetInstance_Update", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@InstanceID", SqlDbType.Int).Value = widgetInstance.InstanceID;
                cmd.Parameters.Add("@DisplayOrder", SqlDbType.Int).Value = widgetInstance.DisplayOrder;
                cmd.Parameters.Add("@WidgetXml", SqlDbType.NText).Value = widgetInstance.ToXmlString();

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        public override void DeleteWidgetInstance(int instanceID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_WidgetInstance_Delete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@InstanceID", SqlDbType.Int).Value = instanceID;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        /// <summary>
        /// Copies the page's default instances (those of owner 0) to an owner who has none there.
        /// </summary>
        public override void InitializeUserWidgetInstance(int ownerID, string theme, string pageCode)
        {
            // The procedure receives the owner and the page's zone list, not the theme and page
            // code.
            ExecuteOnPage("spb_WidgetInstances_Initialize", ownerID, theme, pageCode);
        }

        public override void RestoreDefaultWidgetInstanceSettings(int ownerID, string theme, string pageCode)
        {
            ExecuteOnPage("spb_WidgetInstances_Restore", ownerID, theme, pageCode);
        }

        public override void MoveWidgetInstance(int instanceID, int toZoneID, int toBeforeInstanceID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                // All three IDs are passed unchanged; placement, including a toBeforeInstanceID
                // that does not exist, is left to the procedure.
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_WidgetInstance_Move", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@InstanceID", SqlDbType.Int).Value = instanceID;
                cmd.Parameters.Add("@ToZoneID", SqlDbType.Int).Value = toZoneID;
                cmd.Parameters.Add("@ToBeforeInstanceID", SqlDbType.Int).Value = toBeforeInstanceID;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        public override WidgetInstance GetWidgetInstance(int instanceID)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_WidgetInstance_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@InstanceID", SqlDbType.Int).Value = instanceID;
                // FirstOrDefault keeps the first row read and gives null when there is none, as
                // the base contract asks.
                return ReadWidgetInstances(cn, cmd).FirstOrDefault();
            }
        }

        public override List<WidgetInstance> GetOwnerWidgetInstances(int ownerID, int zoneID)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_WidgetInstances_GetByZoneID", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@OwnerID", SqlDbType.Int).Value = ownerID;
                cmd.Parameters.Add("@ZoneID", SqlDbType.Int).Value = zoneID;
                // The list is empty, not null, for an empty zone.
                return ReadWidgetInstances(cn, cmd);
            }
        }

        /// <summary>
        /// The arguments come as pageCode before theme, the reverse of the order GetZoneIDs takes.
        /// </summary>
        public override Dictionary<string, int> GetUsedWidgetIDs(int ownerID, string pageCode, string theme)
        {
            Dictionary<string, int> widgetIDs = new Dictionary<string, int>();
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_WidgetInstances_GetUsedWidgetIDs", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@OwnerID", SqlDbType.Int).Value = ownerID;
                // The zone list is computed from the theme files on every call, e.g. "3,4,7".
                cmd.Parameters.Add("@ZoneIDs", SqlDbType.NVarChar, 1024).Value = GetZoneIDs(theme, pageCode);

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                        widgetIDs[Convert.ToString(dr["WidgetID"])] = Convert.ToInt32(dr["InstanceCount"]);
                    dr.Close();
                }
                cn.Close();
            }
            return widgetIDs;
        }

        /// <summary>
        /// Shared body of the initialize and restore calls: procedureName follows the schema and a
        /// dot.
        /// </summary>
        private void ExecuteOnPage(string procedureName, int ownerID, string theme, string pageCode)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + "." + procedureName, cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@OwnerID", SqlDbType.Int).Value = ownerID;
                cmd.Parameters.Add("@ZoneIDs", SqlDbType.NVarChar, 1024).Value = GetZoneIDs(theme, pageCode);

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        /// <summary>
        /// Expects cn closed and cmd bound to it. CommandBehavior.CloseConnection closes cn again
        /// when the reader is disposed, so nothing stays open for the caller's using block.
        /// </summary>
        private static List<WidgetInstance> ReadWidgetInstances(SqlConnection cn, SqlCommand cmd)
        {
            List<WidgetInstance> widgetInstances = new List<WidgetInstance>();
            cn.Open();
            using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
            {
                while (dr.Read())
                    widgetInstances.Add(PopulateWidgetInstanceFromIDataReader(dr));
                dr.Close();
            }
            cn.Close();
            return widgetInstances;
        }

        /// <summary>
        /// The IDs of all the zones of a theme's page, comma-separated.
        /// </summary>
        private static string GetZoneIDs(string theme, string pageCode)
        {
            List<int> zoneIDs = new List<int>();
            // The layout is always taken for owner 0, so every owner's zone list for a page comes
            // from the same layout.
            string layout = Themes.GetOwnerLayout(0, theme, pageCode, false);
            // One layout index per character, counted from 1. A two-character layout gives indexes
            // 1 and 2; with zones 3 and 4 at index 1 and zone 7 at index 2, the result is "3,4,7".
            // An empty layout gathers no zones.
            for (int layoutIndex = 1; layoutIndex <= layout.Length; layoutIndex++)
                zoneIDs.AddRange(Themes.GetWidgetZones(theme, pageCode, layoutIndex, false).Select(n => n.ZoneID));
            return string.Join(",", zoneIDs);
        }
    }
}
