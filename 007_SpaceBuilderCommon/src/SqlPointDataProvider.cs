using System;
using System.Data;
using System.Data.SqlClient;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Point records on SQL Server stored procedures.
    /// </summary>
    public class SqlPointDataProvider : PointDataProvider
    {
        private string databaseOwner = "dbo";
        private string writableConnectionString = null;
        private string readOnlyConnectionString = null;

        public SqlPointDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
        {
            this.databaseOwner = databaseOwner;
            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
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

        public override UserPointItemRole GetUserPointItemRole(string itemKey)
        {
            using (SqlConnection cn = new SqlConnection(this.readOnlyConnectionString))
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_UserPointItemRole_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@ItemKey", SqlDbType.NVarChar, 64).Value = itemKey;

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    if (!dr.Read())
                        return null;
                    UserPointItemRole role = new UserPointItemRole();
                    role.ItemKey = Convert.ToString(dr["ItemKey"]);
                    role.ItemName = Convert.ToString(dr["ItemName"]);
                    role.Points = Convert.ToInt32(dr["Points"]);
                    return role;
                }
            }
        }

        public override void CreateUserPointRecord(UserPointRecord record)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_UserPointRecord_Create", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = record.UserID;
                cmd.Parameters.Add("@ItemKey", SqlDbType.NVarChar, 64).Value = record.ItemKey;
                cmd.Parameters.Add("@PointItemName", SqlDbType.NVarChar, 256).Value = record.PointItemName;
                cmd.Parameters.Add("@Description", SqlDbType.NVarChar, 512).Value = record.Description;
                cmd.Parameters.Add("@Points", SqlDbType.Int).Value = record.Points;
                cmd.Parameters.Add("@RecordID", SqlDbType.Int).Direction = ParameterDirection.Output;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();

                record.RecordID = Convert.ToInt32(cmd.Parameters["@RecordID"].Value);
                record.DateCreated = DateTime.Now;
            }
        }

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
    }
}
