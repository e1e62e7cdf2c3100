/*
 * Reads and writes privacy data through stored procedures, each named with the database owner as
 * prefix. Every read goes through ReadRows, which opens the connection it is given, runs the
 * procedure and passes each row to a callback; the callbacks fill a list or a dictionary keyed by
 * item key, language code or the other user's ID, and a repeated key keeps its last row. Writes
 * that take a list open the writable connection once and reuse one command, changing only the
 * parameter values for each item. The Get...Connection helpers only build connections; the calling
 * method opens them, and its using block disposes them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Privacy items, the site's and members' privacy settings, special users and stopped users
    /// on SQL Server stored procedures. Settings are kept by item key.
    /// </summary>
    public class SqlPrivacyDataProvider : PrivacyDataProvider
    {
        /// <summary>
        /// Schema prefix put before every procedure name; with an owner of dbo, the call becomes
        /// dbo.spb_PrivacyItems_GetAll.
        /// </summary>
        private string databaseOwner = "dbo";
        private string writableConnectionString = null;
        /// <summary>
        /// Used for every read except GetPrivacyItems when it is asked to read from the writable
        /// database; every write uses the writable string.
        /// </summary>
        private string readOnlyConnectionString = null;

        public SqlPrivacyDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
        {
            this.databaseOwner = databaseOwner;
            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
        }

        #region Private methods to get connection
        /// <summary>
        /// Only builds the connection object; the method that runs the command opens it. A
        /// malformed connection string makes the SqlConnection constructor throw, and that is
        /// rethrown as an SPBException of the data provider type; a server that can't be reached
        /// fails later, at Open.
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
        /// Runs the procedure with the given parameters and hands each row to read.
        /// </summary>
        private void ReadRows(SqlConnection cn, string procedureName, Action<SqlDataReader> read, params SqlParameter[] parameters)
        {
            SqlCommand cmd = new SqlCommand(this.databaseOwner + "." + procedureName, cn);
            cmd.CommandType = CommandType.StoredProcedure;
            // The parameters now belong to this command, and a SqlParameter can sit in only one
            // command's collection, so callers build fresh ones with IntParameter on each call
            // instead of sharing instances.
            cmd.Parameters.AddRange(parameters);

            cn.Open();
            // CloseConnection closes the connection as soon as the reader is disposed. With no
            // rows, read is never called and the caller's collection stays empty.
            using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
            {
                while (dr.Read())
                    read(dr);
                dr.Close();
            }
            cn.Close();
        }

        /// <summary>
        /// Builds an input parameter typed as Int explicitly, so its type doesn't depend on
        /// inference from the boxed value.
        /// </summary>
        private static SqlParameter IntParameter(string name, int value)
        {
            SqlParameter parameter = new SqlParameter(name, SqlDbType.Int);
            parameter.Value = value;
            return parameter;
        }

        #region Privacy items

        /// <summary>
        /// One entry per row, in the order the procedure returns them, with no de-duplication;
        /// readFromWriteDB set to true picks the writable database.
        /// </summary>
        public override List<PrivacyItem> GetPrivacyItems(bool readFromWriteDB)
        {
            List<PrivacyItem> items = new List<PrivacyItem>();
            using (SqlConnection cn = readFromWriteDB ? GetWritableConnection() : GetReadOnlyConnection())
                ReadRows(cn, "spb_PrivacyItems_GetAll", dr => items.Add(PopulatePrivacyItemFromIDataReader(dr)));
            return items;
        }

        /// <summary>
        /// Maps language code to item name. A language code returned twice keeps the name from its
        /// last row, because the indexer replaces an entry where Add would throw; no rows give an
        /// empty dictionary.
        /// </summary>
        public override Dictionary<string, string> GetItemNameRes(int itemID)
        {
            Dictionary<string, string> nameRes = new Dictionary<string, string>();
            using (SqlConnection cn = GetReadOnlyConnection())
                ReadRows(cn, "spb_PrivacyItemRes_Get", dr => nameRes[Convert.ToString(dr["LanguageCode"])] = Convert.ToString(dr["ItemName"]),
                    IntParameter("@ItemID", itemID));
            return nameRes;
        }

        /// <summary>
        /// Runs the same procedure as GetItemNameRes and keeps the Description column instead of
        /// ItemName, so both dictionaries come from one row layout.
        /// </summary>
        public override Dictionary<string, string> GetDescriptionRes(int itemID)
        {
            Dictionary<string, string> descriptionRes = new Dictionary<string, string>();
            using (SqlConnection cn = GetReadOnlyConnection())
                ReadRows(cn, "spb_PrivacyItemRes_Get", dr => descriptionRes[Convert.ToString(dr["LanguageCode"])] = Convert.ToString(dr["Description"]),
                    IntParameter("@ItemID", itemID));
            return descriptionRes;
        }

        #endregion

        #region Settings

        /// <summary>
        /// Each row is turned into settings by the inherited mapper and stored under its ItemKey; a
        /// repeated key keeps the last row.
        /// </summary>
        public override Dictionary<string, PrivacyItemSettings> GetGlobalPrivacyItemSettingss()
        {
            Dictionary<string, PrivacyItemSettings> settingss = new Dictionary<string, PrivacyItemSettings>();
            using (SqlConnection cn = GetReadOnlyConnection())
                ReadRows(cn, "spb_PrivacyItemSettingssInGlobal_GetAll", dr =>
                {
                    PrivacyItemSettings settings = PopulatePrivacyItemSettingsFromIDataReader(dr);
                    settingss[settings.ItemKey] = settings;
                });
            return settingss;
        }

        /// <summary>
        /// Sets the site's degree of each given item; other items keep theirs.
        /// </summary>
        public override void UpdateGlobalPrivacyItemSettingss(List<PrivacyItemSettings> privacyItemSettingss)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_PrivacyItemSettingsInGlobal_Update", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                // One connection and one command serve all items: the two parameters are declared
                // once, typed and sized, and only their values change per call. Items are written
                // one by one with no transaction, so an exception partway leaves the earlier items
                // stored; an empty list opens and closes the connection without a call.
                cmd.Parameters.Add("@ItemKey", SqlDbType.NVarChar, 64);
                cmd.Parameters.Add("@PrivacyDegree", SqlDbType.Int);

                cn.Open();
                foreach (PrivacyItemSettings settings in privacyItemSettingss)
                {
                    cmd.Parameters["@ItemKey"].Value = settings.ItemKey;
                    // The degree enum is sent as its int value.
                    cmd.Parameters["@PrivacyDegree"].Value = (int)settings.PrivacyDegree;
                    cmd.ExecuteNonQuery();
                }
                cn.Close();
            }
        }

        public override Dictionary<string, PrivacyItemSettings> GetUserPrivacyItemSettingss(int userID)
        {
            Dictionary<string, PrivacyItemSettings> settingss = new Dictionary<string, PrivacyItemSettings>();
            // Same row mapping as GetGlobalPrivacyItemSettingss, limited to the member by @UserID.
            using (SqlConnection cn = GetReadOnlyConnection())
                ReadRows(cn, "spb_PrivacyItemSettingssInUser_Get", dr =>
                {
                    PrivacyItemSettings settings = PopulatePrivacyItemSettingsFromIDataReader(dr);
                    settingss[settings.ItemKey] = settings;
                }, IntParameter("@UserID", userID));
            return settingss;
        }

        /// <summary>
        /// The member's own settings become exactly the given ones.
        /// </summary>
        public override void UpdateUserPrivacyItemSettingss(int userID, List<PrivacyItemSettings> privacyItemSettingss)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_PrivacyItemSettingssInUser_Delete", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;

                cn.Open();
                // The delete has to run first: all of the member's rows are removed before the
                // given ones are created. An empty list leaves the member with none, and an
                // exception during the creates leaves only those created so far.
                cmd.ExecuteNonQuery();

                // Changing CommandText keeps the @UserID parameter already on the command, so each
                // create call receives the member's ID along with the item key and degree added
                // next.
                cmd.CommandText = this.databaseOwner + ".spb_PrivacyItemSettingsInUser_Create";
                cmd.Parameters.Add("@ItemKey", SqlDbType.NVarChar, 64);
                cmd.Parameters.Add("@PrivacyDegree", SqlDbType.Int);
                foreach (PrivacyItemSettings settings in privacyItemSettingss)
                {
                    cmd.Parameters["@ItemKey"].Value = settings.ItemKey;
                    cmd.Parameters["@PrivacyDegree"].Value = (int)settings.PrivacyDegree;
                    cmd.ExecuteNonQuery();
                }
                cn.Close();
            }
        }

        #endregion

        #region Special users

        /// <summary>
        /// Records whether userID allows toUserID each item, keyed by ItemKey; rows are mapped
        /// inline from ItemKey and IsAllowed, and a repeated key keeps the last row.
        /// </summary>
        public override Dictionary<string, SpecialPrivacyItemSettings> GetUserSpecialPrivacyItemSettingss(int userID, int toUserID)
        {
            Dictionary<string, SpecialPrivacyItemSettings> settingss = new Dictionary<string, SpecialPrivacyItemSettings>();
            using (SqlConnection cn = GetReadOnlyConnection())
                ReadRows(cn, "spb_SpecialPrivacyItemSettingss_Get", dr =>
                {
                    SpecialPrivacyItemSettings settings = new SpecialPrivacyItemSettings();
                    settings.ItemKey = Convert.ToString(dr["ItemKey"]);
                    settings.IsAllowed = Convert.ToBoolean(dr["IsAllowed"]);
                    settingss[settings.ItemKey] = settings;
                }, IntParameter("@UserID", userID), IntParameter("@ToUserID", toUserID));
            return settingss;
        }

        /// <summary>
        /// Sets each given item for toUserID; items not given keep what was set before.
        /// </summary>
        public override void UpdateUserSpecialPrivacyItemSettingss(int userID, int toUserID, string toUserDisplayName,
            List<SpecialPrivacyItemSettings> specialPrivacyItemSettingss)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_SpecialPrivacyUser_Update", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;
                cmd.Parameters.Add("@ToUserID", SqlDbType.Int).Value = toUserID;
                // A null display name is sent as an empty string, because a null Value would leave
                // the parameter unsent.
                SqlParameter pamDisplayName = cmd.Parameters.Add("@ToUserDisplayName", SqlDbType.NVarChar, 64);
                pamDisplayName.Value = toUserDisplayName ?? string.Empty;

                cn.Open();
                // The pair and its display name are written before any of its item settings.
                cmd.ExecuteNonQuery();

                cmd.CommandText = this.databaseOwner + ".spb_SpecialPrivacyItemSettings_Update";
                // The display name goes only to the first procedure, so it is removed here;
                // @UserID and @ToUserID stay on the command and go with every item call.
                cmd.Parameters.Remove(pamDisplayName);
                cmd.Parameters.Add("@ItemKey", SqlDbType.NVarChar, 64);
                cmd.Parameters.Add("@IsAllowed", SqlDbType.Bit);
                // An empty list still runs the first procedure but sends no item.
                foreach (SpecialPrivacyItemSettings settings in specialPrivacyItemSettingss)
                {
                    cmd.Parameters["@ItemKey"].Value = settings.ItemKey;
                    cmd.Parameters["@IsAllowed"].Value = settings.IsAllowed;
                    cmd.ExecuteNonQuery();
                }
                cn.Close();
            }
        }

        /// <summary>
        /// Keyed by ToUserID, so there is one entry per other user; a repeated ToUserID keeps the
        /// last row.
        /// </summary>
        public override Dictionary<int, SpecialPrivacyUser> GetSpecialPrivacyUsers(int userID)
        {
            Dictionary<int, SpecialPrivacyUser> users = new Dictionary<int, SpecialPrivacyUser>();
            using (SqlConnection cn = GetReadOnlyConnection())
                ReadRows(cn, "spb_SpecialPrivacyUsers_Get", dr =>
                {
                    SpecialPrivacyUser user = new SpecialPrivacyUser();
                    user.UserID = Convert.ToInt32(dr["UserID"]);
                    user.ToUserID = Convert.ToInt32(dr["ToUserID"]);
                    user.ToUserDisplayName = Convert.ToString(dr["ToUserDisplayName"]);
                    users[user.ToUserID] = user;
                }, IntParameter("@UserID", userID));
            return users;
        }

        /// <summary>
        /// Deletes the special user with the settings kept for him.
        /// </summary>
        public override void DeleteSpecialPrivacyUser(int userID, int toUserID)
        {
            ExecuteUserPair("spb_SpecialPrivacyUser_Delete", userID, toUserID);
        }

        #endregion

        #region Stopped users

        /// <summary>
        /// Only the two user IDs of stopedUser are stored; they go through ExecuteUserPair like the
        /// deletes.
        /// </summary>
        public override void CreateStopedUser(StopedUser stopedUser)
        {
            ExecuteUserPair("spb_StopedUser_Create", stopedUser.UserID, stopedUser.ToUserID);
        }

        public override void DeleteStopedUser(int userID, int toUserID)
        {
            ExecuteUserPair("spb_StopedUser_Delete", userID, toUserID);
        }

        /// <summary>
        /// Users stopped by userID, keyed by ToUserID; each entry carries only the two IDs.
        /// </summary>
        public override Dictionary<int, StopedUser> GetStopedUsers(int userID)
        {
            Dictionary<int, StopedUser> users = new Dictionary<int, StopedUser>();
            using (SqlConnection cn = GetReadOnlyConnection())
                ReadRows(cn, "spb_StopedUsers_Get", dr =>
                {
                    StopedUser user = new StopedUser();
                    user.UserID = Convert.ToInt32(dr["UserID"]);
                    user.ToUserID = Convert.ToInt32(dr["ToUserID"]);
                    users[user.ToUserID] = user;
                }, IntParameter("@UserID", userID));
            return users;
        }

        #endregion

        private void ExecuteUserPair(string procedureName, int userID, int toUserID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + "." + procedureName, cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;
                cmd.Parameters.Add("@ToUserID", SqlDbType.Int).Value = toUserID;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }
    }
}
