/*
 * Maps recommendations, areas, schools, code sets, gifts and announcements to stored procedures
 * named with the database owner as prefix. Most public methods build a command through
 * CreateCommand on a connection held in a using block, fill typed parameters and hand the command
 * to a shared runner: ExecuteNonQuery for writes, ReadList or ReadOne for rows mapped by the
 * inherited Populate methods, and ReadIDs for ID lists. Creates read the new ID from an output or
 * input-output parameter after the call and set it on the object passed in. Names per language
 * share one row layout through GetNameRes and UpdateNameRes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Recommendations, areas, schools, code sets, the gift store, announcements and the daily
    /// jobs on SQL Server stored procedures. Reads use the read-only connection string unless a
    /// method is asked to read from the writable database; writes use the writable one.
    /// </summary>
    public class SqlServiceDataProvider : ServiceDataProvider
    {
        /// <summary>
        /// Schema prefix for every procedure name; with dbo, CreateCommand calls
        /// dbo.spb_School_Get.
        /// </summary>
        private string databaseOwner = "dbo";
        private string writableConnectionString = null;
        /// <summary>
        /// Used for reads unless readFromWriteDB is true or the method uses the writable connection
        /// itself, as the admin listings, IsRecommendationTypeIDExist and GetManageableCounts do.
        /// </summary>
        private string readOnlyConnectionString = null;

        public SqlServiceDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
        {
            this.databaseOwner = databaseOwner;
            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
        }

        #region Private methods to get connection and run commands
        /// <summary>
        /// Only builds the connection; the runners open it. A malformed connection string makes the
        /// SqlConnection constructor throw, and that is rethrown as a data provider SPBException; a
        /// server that can't be reached fails later, at Open.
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

        /// <summary>
        /// true reads from the writable database, where this class's writes go, so a read right
        /// after a write can see its result.
        /// </summary>
        private SqlConnection GetConnection(bool readFromWriteDB)
        {
            return readFromWriteDB ? GetWritableConnection() : GetReadOnlyConnection();
        }

        /// <summary>
        /// The connection is only attached, not opened; callers add parameters and then run the
        /// command with one of the runners below.
        /// </summary>
        private SqlCommand CreateCommand(string procedureName, SqlConnection cn)
        {
            SqlCommand cmd = new SqlCommand(this.databaseOwner + "." + procedureName, cn);
            cmd.CommandType = CommandType.StoredProcedure;
            return cmd;
        }

        /// <summary>
        /// The command's connection must be closed on entry, because Open throws on an open
        /// connection. If the call throws, Close is skipped and the caller's using block disposes
        /// the connection instead.
        /// </summary>
        private static void ExecuteNonQuery(SqlCommand cmd)
        {
            cmd.Connection.Open();
            cmd.ExecuteNonQuery();
            cmd.Connection.Close();
        }

        /// <summary>
        /// Runs a procedure that takes no parameters.
        /// </summary>
        private void ExecuteProcedure(string procedureName)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                ExecuteNonQuery(CreateCommand(procedureName, cn));
            }
        }

        /// <summary>
        /// Calls populate once per row, in the order returned; no rows give an empty list.
        /// CloseConnection closes the connection when the reader is disposed, so the connection is
        /// closed when this returns and the command's output parameters can be read afterwards.
        /// </summary>
        private static List<T> ReadList<T>(SqlCommand cmd, Func<IDataReader, T> populate)
        {
            List<T> list = new List<T>();
            cmd.Connection.Open();
            using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
            {
                while (dr.Read())
                {
                    list.Add(populate(dr));
                }
                dr.Close();
            }
            return list;
        }

        /// <summary>
        /// The first row, or null when there is none.
        /// </summary>
        private static T ReadOne<T>(SqlCommand cmd, Func<IDataReader, T> populate) where T : class
        {
            // Every row is still mapped; all rows but the first are dropped.
            List<T> list = ReadList(cmd, populate);
            return list.Count > 0 ? list[0] : null;
        }

        /// <summary>
        /// The IDs in the column idField; the total is the @TotalRecords output when the command
        /// has one, else the number of IDs read. Output values are only filled once the reader is
        /// closed, so they are read after ReadList.
        /// </summary>
        private static BlockPagingID ReadIDs(SqlCommand cmd, string idField)
        {
            List<int> ids = ReadList(cmd, dr => Convert.ToInt32(dr[idField]));
            // Procedures run without AddPagingParameters have no @TotalRecords, such as the
            // recommended item, school and gift sort lookups. In that case, with 4 IDs read, the
            // total is 4.
            if (!cmd.Parameters.Contains("@TotalRecords"))
                return new BlockPagingID(ids);
            return new BlockPagingID(ids, Convert.ToInt32(cmd.Parameters["@TotalRecords"].Value));
        }

        /// <summary>
        /// A page (pageIndex starts at 1) of at most maxRecords records; the procedure returns
        /// their total in @TotalRecords.
        /// </summary>
        private static void AddPagingParameters(SqlCommand cmd, int maxRecords, int pageSize, int pageIndex)
        {
            // The procedure must declare all four parameters, and it gets pageIndex as given: page
            // 1 is sent as 1, unlike the private message pager, which subtracts one.
            cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
            cmd.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
            cmd.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex;
            cmd.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
        }

        private static object ToDBValue(int? value)
        {
            // A null becomes DBNull so the parameter is sent as SQL NULL; a null Value would leave
            // the parameter unsent, and the procedure would then use its default or fail.
            return value.HasValue ? (object)value.Value : DBNull.Value;
        }

        private static object ToDBValue(string value)
        {
            // Both null and an empty string become NULL. For example, GetSchoolIDs with an empty
            // area code sends NULL, which asks for the schools of all areas.
            return string.IsNullOrEmpty(value) ? (object)DBNull.Value : value;
        }

        private static void AddSerializerData(SqlCommand cmd, ExtendedAttributes entity)
        {
            // The entity's extended attributes go as two NText strings, the property names and
            // their values.
            SerializerData sd = entity.GetSerializerData();
            cmd.Parameters.Add("@PropertyNames", SqlDbType.NText).Value = sd.Keys;
            cmd.Parameters.Add("@PropertyValues", SqlDbType.NText).Value = sd.Values;
        }

        /// <summary>
        /// Names per language code, from rows of LanguageCode and Name.
        /// </summary>
        private Dictionary<string, string> GetNameRes(string procedureName, bool readFromWriteDB, params SqlParameter[] keys)
        {
            using (SqlConnection cn = GetConnection(readFromWriteDB))
            {
                SqlCommand cmd = CreateCommand(procedureName, cn);
                // The identifying parameters are built fresh by Parameter for each call, because a
                // SqlParameter can belong to only one command. A language code returned twice
                // keeps its last name, and no rows give an empty dictionary.
                cmd.Parameters.AddRange(keys);
                Dictionary<string, string> nameRes = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> name in ReadList(cmd, dr => new KeyValuePair<string, string>(Convert.ToString(dr["LanguageCode"]), Convert.ToString(dr["Name"]))))
                {
                    nameRes[name.Key] = name.Value;
                }
                return nameRes;
            }
        }

        /// <summary>
        /// Stores the name of each language in the dictionary, one call per language over one
        /// connection; languages not in it keep their names.
        /// </summary>
        private void UpdateNameRes(string procedureName, Dictionary<string, string> nameRes, params SqlParameter[] keys)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = CreateCommand(procedureName, cn);
                cmd.Parameters.AddRange(keys);
                // @LanguageCode and @Name are declared once with their types and sizes, and the
                // identifying parameters stay the same for every call. An empty dictionary opens
                // and closes the connection without a call; with no transaction, an exception
                // leaves the earlier languages stored.
                cmd.Parameters.Add("@LanguageCode", SqlDbType.VarChar, 16);
                cmd.Parameters.Add("@Name", SqlDbType.NVarChar, 256);

                cn.Open();
                foreach (KeyValuePair<string, string> name in nameRes)
                {
                    cmd.Parameters["@LanguageCode"].Value = name.Key;
                    cmd.Parameters["@Name"].Value = name.Value;
                    cmd.ExecuteNonQuery();
                }
                cn.Close();
            }
        }

        /// <summary>
        /// Builds a typed input parameter with no size given, so for VarChar values the size is
        /// inferred from the value.
        /// </summary>
        private static SqlParameter Parameter(string name, SqlDbType type, object value)
        {
            SqlParameter parameter = new SqlParameter(name, type);
            parameter.Value = value;
            return parameter;
        }
        #endregion

        #region Recommendations
        public override void CreateUpdateRecommendedItem(RecommendedItem commendedItem, DataProviderAction action)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = CreateCommand("spb_RecommendedItem_CreateUpdate", cn);
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)action;
                cmd.Parameters.Add("@CommendID", SqlDbType.Int).Value = commendedItem.CommendID;
                // @CommendID is input-output: an update sends the item's ID, and a create has the
                // new ID written back. The value is copied to the object only for Create, so other
                // actions keep the ID they passed.
                cmd.Parameters["@CommendID"].Direction = ParameterDirection.InputOutput;
                cmd.Parameters.Add("@CommendTypeID", SqlDbType.Int).Value = commendedItem.CommendTypeID;
                cmd.Parameters.Add("@ApplicationID", SqlDbType.Int).Value = commendedItem.ApplicationID;
                cmd.Parameters.Add("@ItemID", SqlDbType.Int).Value = commendedItem.ItemID;
                cmd.Parameters.Add("@ItemName", SqlDbType.NVarChar, 512).Value = commendedItem.ItemName;
                cmd.Parameters.Add("@CommenderUserID", SqlDbType.Int).Value = commendedItem.CommenderUserID;
                cmd.Parameters.Add("@Commender", SqlDbType.NVarChar, 64).Value = commendedItem.Commender;
                cmd.Parameters.Add("@AuthorUserID", SqlDbType.Int).Value = commendedItem.AuthorUserID;
                cmd.Parameters.Add("@Author", SqlDbType.NVarChar, 64).Value = commendedItem.Author;
                cmd.Parameters.Add("@Deadline", SqlDbType.DateTime).Value = commendedItem.Deadline;
                cmd.Parameters.Add("@DisplayOrder", SqlDbType.Int).Value = commendedItem.DisplayOrder;
                AddSerializerData(cmd, commendedItem);

                ExecuteNonQuery(cmd);

                if (action == DataProviderAction.Create)
                    commendedItem.CommendID = Convert.ToInt32(cmd.Parameters["@CommendID"].Value);
            }
        }

        public override T GetRecommendedItem<T>(int commendID)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = CreateCommand("spb_RecommendedItem_Get", cn);
                cmd.Parameters.Add("@CommendID", SqlDbType.Int).Value = commendID;
                RecommendedItem read = ReadOne(cmd, PopulateRecommendedItemFromIDataReader);
                // No row returns null before any T is built.
                if (read == null)
                    return null;

                // The mapper builds a RecommendedItem; its values are copied into the T asked for.
                T commendedItem = new T();
                // Every public property that RecommendedItem declares or inherits and can write is
                // copied from the read item. Properties that only T adds keep the values new T()
                // gave them, and read-only properties are skipped.
                foreach (PropertyInfo property in typeof(RecommendedItem).GetProperties())
                {
                    if (property.CanWrite)
                        property.SetValue(commendedItem, property.GetValue(read, null), null);
                }
                // The extended attributes are copied separately, through the serializer data.
                commendedItem.SetSerializerData(read.GetSerializerData());
                return commendedItem;
            }
        }

        /// <summary>
        /// The IDs of the items that match every filter given, in display order.
        /// </summary>
        public override BlockPagingID GetRecommendedItemIDs(int? applicationID, int? commendTypeID, int? itemID)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = CreateCommand("spb_RecommendedItems_GetIDs", cn);
                // A null filter goes as NULL. With no paging parameters, the total is the number
                // of IDs read.
                cmd.Parameters.Add("@ApplicationID", SqlDbType.Int).Value = ToDBValue(applicationID);
                cmd.Parameters.Add("@CommendTypeID", SqlDbType.Int).Value = ToDBValue(commendTypeID);
                cmd.Parameters.Add("@ItemID", SqlDbType.Int).Value = ToDBValue(itemID);
                return ReadIDs(cmd, "CommendID");
            }
        }

        /// <summary>
        /// Deletes the items whose deadline has passed.
        /// </summary>
        public override void DeleteDelayedRecommendedItems()
        {
            ExecuteProcedure("spb_RecommendedItems_DeleteDelayed");
        }

        public override void CreateUpdateDeleteRecommendationType(RecommendationType type, DataProviderAction action)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = CreateCommand("spb_RecommendationType_CreateUpdateDelete", cn);
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)action;
                // @TypeID is input only and nothing is read back, so on every action the object
                // keeps the TypeID it was given; the same method also deletes when action asks for
                // it.
                cmd.Parameters.Add("@TypeID", SqlDbType.Int).Value = type.TypeID;
                cmd.Parameters.Add("@ApplicationID", SqlDbType.Int).Value = type.ApplicationID;
                cmd.Parameters.Add("@Name", SqlDbType.NVarChar, 128).Value = type.Name;
                cmd.Parameters.Add("@Description", SqlDbType.NVarChar, 512).Value = type.Description;
                ExecuteNonQuery(cmd);
            }
        }

        public override bool IsRecommendationTypeIDExist(int typeID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = CreateCommand("spb_RecommendationType_Exists", cn);
                cmd.Parameters.Add("@TypeID", SqlDbType.Int).Value = typeID;
                cn.Open();
                // Checked against the writable database, so a type created just before is found.
                // No row gives 0 and therefore false.
                int count = Convert.ToInt32(cmd.ExecuteScalar());
                cn.Close();
                return count > 0;
            }
        }

        public override Dictionary<int, RecommendationType> GetAllRecommendationType()
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                Dictionary<int, RecommendationType> types = new Dictionary<int, RecommendationType>();
                // Keyed by TypeID; a repeated TypeID keeps the last row.
                foreach (RecommendationType type in ReadList(CreateCommand("spb_RecommendationTypes_GetAll", cn), PopulateRecommendationTypeFromIDataReader))
                {
                    types[type.TypeID] = type;
                }
                return types;
            }
        }

        public override Dictionary<string, string> GetRecommendationTypeRes(int typeID, bool readFromWriteDB)
        {
            return GetNameRes("spb_RecommendationTypeNameRes_Get", readFromWriteDB, Parameter("@TypeID", SqlDbType.Int, typeID));
        }

        public override void UpdateRecommendationTypeRes(int typeID, Dictionary<string, string> recommendationTypeRes)
        {
            UpdateNameRes("spb_RecommendationTypeNameRes_Update", recommendationTypeRes, Parameter("@TypeID", SqlDbType.Int, typeID));
        }
        #endregion

        #region Job sorts, areas and schools
        /// <summary>
        /// Job sort names by their keys.
        /// </summary>
        public override SortedList<string, string> GetJobSorts()
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                // SortedList keeps the keys ordered by the default string comparer, whatever order
                // the rows arrive in.
                SortedList<string, string> jobSorts = new SortedList<string, string>();
                SqlCommand cmd = CreateCommand("spb_JobSorts_GetAll", cn);
                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        // The inherited mapper adds the row to jobSorts itself, so the rows are
                        // read here rather than through ReadList, which needs an item back for
                        // each row.
                        PopulateSortedListFromIDataReaderForString(dr, jobSorts);
                    }
                    dr.Close();
                }
                return jobSorts;
            }
        }

        public override Dictionary<string, string> GetJobSortNameRes(string jobSortKey)
        {
            // Always reads the read-only database.
            return GetNameRes("spb_JobSortNameRes_Get", false, Parameter("@JobSortKey", SqlDbType.VarChar, jobSortKey));
        }

        /// <summary>
        /// A new area gets the depth below its parent's; returns the area as stored.
        /// </summary>
        public override Area CreateUpdateArea(Area area, DataProviderAction action)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = CreateCommand("spb_Area_CreateUpdate", cn);
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)action;
                cmd.Parameters.Add("@AreaCode", SqlDbType.VarChar, 16).Value = area.AreaCode;
                cmd.Parameters.Add("@ParentCode", SqlDbType.VarChar, 16).Value = area.ParentCode;
                cmd.Parameters.Add("@Name", SqlDbType.NVarChar, 128).Value = area.Name;
                cmd.Parameters.Add("@PostCode", SqlDbType.VarChar, 16).Value = area.PostCode;
                cmd.Parameters.Add("@DisplayOrder", SqlDbType.Int).Value = area.DisplayOrder;
                // Nothing is written back into area: the caller gets the row the procedure selects
                // after the write, or null if it selects none.
                return ReadOne(cmd, PopulateAreaFromIDataReader);
            }
        }

        /// <summary>
        /// Adds differenceDepth to the depth of the area and of all the areas below it.
        /// </summary>
        public override void UpdateAreaDepth(string areaCode, int differenceDepth)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = CreateCommand("spb_Area_UpdateDepth", cn);
                cmd.Parameters.Add("@AreaCode", SqlDbType.VarChar, 16).Value = areaCode;
                // For example, an area moved from depth 3 to depth 1 takes -2, and a child of it
                // at depth 4 goes to depth 2.
                cmd.Parameters.Add("@DifferenceDepth", SqlDbType.Int).Value = differenceDepth;
                ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Deletes the area with the areas below it and their names.
        /// </summary>
        public override void DeleteArea(string areaCode)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = CreateCommand("spb_Area_Delete", cn);
                cmd.Parameters.Add("@AreaCode", SqlDbType.VarChar, 16).Value = areaCode;
                ExecuteNonQuery(cmd);
            }
        }

        public override List<Area> GetAllAreas(bool readFromWriteDB, out int maxDepth)
        {
            using (SqlConnection cn = GetConnection(readFromWriteDB))
            {
                SqlCommand cmd = CreateCommand("spb_Areas_GetAll", cn);
                // @MaxDepth is an output, read after ReadList has closed the reader; a NULL leaves
                // maxDepth at 0.
                cmd.Parameters.Add("@MaxDepth", SqlDbType.Int).Direction = ParameterDirection.Output;
                List<Area> areas = ReadList(cmd, PopulateAreaFromIDataReader);

                maxDepth = 0;
                if (cmd.Parameters["@MaxDepth"].Value != DBNull.Value)
                    maxDepth = Convert.ToInt32(cmd.Parameters["@MaxDepth"].Value);
                return areas;
            }
        }

        public override Dictionary<string, string> GetAreaNameRes(string areaCode, bool readFromWriteDB)
        {
            return GetNameRes("spb_AreaNameRes_Get", readFromWriteDB, Parameter("@AreaCode", SqlDbType.VarChar, areaCode));
        }

        public override void UpdateAreaNameRes(string areaCode, Dictionary<string, string> areaNameRes)
        {
            UpdateNameRes("spb_AreaNameRes_Update", areaNameRes, Parameter("@AreaCode", SqlDbType.VarChar, areaCode));
        }

        /// <summary>
        /// Returns the school as stored, with its new SchoolID after a create.
        /// </summary>
        public override School CreateUpdateSchool(School school, DataProviderAction action)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = CreateCommand("spb_School_CreateUpdate", cn);
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)action;
                // @SchoolID is input only; a new ID reaches the caller through the returned row,
                // not through school.
                cmd.Parameters.Add("@SchoolID", SqlDbType.Int).Value = school.SchoolID;
                cmd.Parameters.Add("@SchoolName", SqlDbType.NVarChar, 128).Value = school.SchoolName;
                cmd.Parameters.Add("@SchoolType", SqlDbType.Int).Value = (int)school.SchoolType;
                cmd.Parameters.Add("@AreaCode", SqlDbType.VarChar, 16).Value = school.AreaCode;
                cmd.Parameters.Add("@DisplayOrder", SqlDbType.Int).Value = school.DisplayOrder;
                return ReadOne(cmd, PopulateSchoolFromIDataReader);
            }
        }

        public override void DeleteSchool(int schoolID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = CreateCommand("spb_School_Delete", cn);
                cmd.Parameters.Add("@SchoolID", SqlDbType.Int).Value = schoolID;
                ExecuteNonQuery(cmd);
            }
        }

        public override School GetSchool(int schoolID)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = CreateCommand("spb_School_Get", cn);
                cmd.Parameters.Add("@SchoolID", SqlDbType.Int).Value = schoolID;
                // Null when no row comes back.
                return ReadOne(cmd, PopulateSchoolFromIDataReader);
            }
        }

        /// <summary>
        /// The schools of the area (all areas for an empty code), of the type when one is given,
        /// in display order.
        /// </summary>
        public override BlockPagingID GetSchoolIDs(string areaCode, SchoolTypes? schoolType, bool readFromWriteDB)
        {
            using (SqlConnection cn = GetConnection(readFromWriteDB))
            {
                SqlCommand cmd = CreateCommand("spb_Schools_GetIDs", cn);
                cmd.Parameters.Add("@AreaCode", SqlDbType.VarChar, 16).Value = ToDBValue(areaCode);
                // Casting the nullable enum to int? keeps null as null, so no type sends NULL and
                // a given type sends its int value.
                cmd.Parameters.Add("@SchoolType", SqlDbType.Int).Value = ToDBValue((int?)schoolType);
                return ReadIDs(cmd, "SchoolID");
            }
        }

        /// <summary>
        /// The code of the area whose address range holds the IP (as a number); empty when none
        /// does.
        /// </summary>
        public override string GetAreaCodeByIP(long ip)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = CreateCommand("spb_Area_GetAreaCodeByIP", cn);
                cmd.Parameters.Add("@IP", SqlDbType.BigInt).Value = ip;
                cn.Open();
                // No row makes ExecuteScalar return null, and a NULL value comes back as DBNull;
                // Convert.ToString turns both into an empty string.
                string areaCode = Convert.ToString(cmd.ExecuteScalar());
                cn.Close();
                return areaCode;
            }
        }
        #endregion

        #region Daily jobs
        /// <summary>
        /// Runs the procedure on the writable database with no parameters and reads no result.
        /// </summary>
        public override void ExecutePerDay()
        {
            ExecuteProcedure("spb_ExecutePerDay");
        }

        public override void ExecutePerStage()
        {
            ExecuteProcedure("spb_ExecutePerStage");
        }

        /// <summary>
        /// Ends the moderation of the users whose moderation period is over.
        /// </summary>
        public override void UpdateUserModeratedStatusTask()
        {
            ExecuteProcedure("spb_Users_UpdateModeratedStatus");
        }
        #endregion

        #region Code sets and items
        /// <summary>
        /// A new item gets the depth below its parent's (0 without a parent).
        /// </summary>
        public override void CreateUpdateCodeItem(CodeItem item, DataProviderAction dataProviderAction)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = CreateCommand("spb_CodeItem_CreateUpdate", cn);
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)dataProviderAction;
                cmd.Parameters.Add("@CodeSetCode", SqlDbType.VarChar, 32).Value = item.CodeSetCode;
                // @ItemID is input only and nothing is read back, so item keeps the ItemID it was
                // given.
                cmd.Parameters.Add("@ItemID", SqlDbType.Int).Value = item.ItemID;
                cmd.Parameters.Add("@ParentItemID", SqlDbType.Int).Value = item.ParentItemID;
                cmd.Parameters.Add("@Name", SqlDbType.NVarChar, 128).Value = item.Name;
                cmd.Parameters.Add("@DisplayOrder", SqlDbType.Int).Value = item.DisplayOrder;
                ExecuteNonQuery(cmd);
            }
        }

        public override void DeleteCodeItem(string codeSetCode, int itemID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = CreateCommand("spb_CodeItem_Delete", cn);
                cmd.Parameters.Add("@CodeSetCode", SqlDbType.VarChar, 32).Value = codeSetCode;
                cmd.Parameters.Add("@ItemID", SqlDbType.Int).Value = itemID;
                ExecuteNonQuery(cmd);
            }
        }

        public override CodeItem GetCodeItem(string codeSetCode, int itemID)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = CreateCommand("spb_CodeItem_Get", cn);
                cmd.Parameters.Add("@CodeSetCode", SqlDbType.VarChar, 32).Value = codeSetCode;
                cmd.Parameters.Add("@ItemID", SqlDbType.Int).Value = itemID;
                return ReadOne(cmd, PopulateCodeItemFromIDataReader);
            }
        }

        /// <summary>
        /// The items of the code set by ItemID, added in display order.
        /// </summary>
        public override Dictionary<int, CodeItem> GetCodeItems(string codeSetCode)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = CreateCommand("spb_CodeItems_Get", cn);
                cmd.Parameters.Add("@CodeSetCode", SqlDbType.VarChar, 32).Value = codeSetCode;
                Dictionary<int, CodeItem> items = new Dictionary<int, CodeItem>();
                foreach (CodeItem item in ReadList(cmd, PopulateCodeItemFromIDataReader))
                {
                    // A repeated ItemID keeps the last row.
                    items[item.ItemID] = item;
                }
                return items;
            }
        }

        public override Dictionary<string, string> GetCodeItemNameRes(string codeSetCode, int itemID)
        {
            // The names are identified by both the code set and the item, and are always read from
            // the read-only database.
            return GetNameRes("spb_CodeItemNameRes_Get", false, Parameter("@CodeSetCode", SqlDbType.VarChar, codeSetCode), Parameter("@ItemID", SqlDbType.Int, itemID));
        }

        public override void UpdateCodeItemNameRes(string codeSetCode, int itemID, Dictionary<string, string> codeItemNameRes)
        {
            UpdateNameRes("spb_CodeItemNameRes_Update", codeItemNameRes, Parameter("@CodeSetCode", SqlDbType.VarChar, codeSetCode), Parameter("@ItemID", SqlDbType.Int, itemID));
        }

        public override CodeSet GetCodeSet(string codeSetCode)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = CreateCommand("spb_CodeSet_Get", cn);
                cmd.Parameters.Add("@CodeSetCode", SqlDbType.VarChar, 32).Value = codeSetCode;
                return ReadOne(cmd, PopulateCodeSetFromIDataReader);
            }
        }

        public override Dictionary<string, CodeSet> GetCodeSets()
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                Dictionary<string, CodeSet> codeSets = new Dictionary<string, CodeSet>();
                foreach (CodeSet codeSet in ReadList(CreateCommand("spb_CodeSets_GetAll", cn), PopulateCodeSetFromIDataReader))
                {
                    // Keyed by each set's Code; a repeated code keeps the last row.
                    codeSets[codeSet.Code] = codeSet;
                }
                return codeSets;
            }
        }

        public override Dictionary<string, string> GetCodeSetNameRes(string codeSetCode)
        {
            return GetNameRes("spb_CodeSetNameRes_Get", false, Parameter("@CodeSetCode", SqlDbType.VarChar, codeSetCode));
        }
        #endregion

        #region Gift store
        public override void CreateUpdateDeleteGift(ConvertibleGift gift, DataProviderAction action)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = CreateCommand("spb_ConvertibleGift_CreateUpdateDelete", cn);
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)action;
                cmd.Parameters.Add("@GiftID", SqlDbType.Int).Value = gift.GiftID;
                // @GiftID is input-output; only a create copies the returned ID back to gift, so
                // updates and deletes keep theirs.
                cmd.Parameters["@GiftID"].Direction = ParameterDirection.InputOutput;
                cmd.Parameters.Add("@Subject", SqlDbType.NVarChar, 256).Value = gift.Subject;
                cmd.Parameters.Add("@Body", SqlDbType.NText).Value = gift.Body;
                cmd.Parameters.Add("@Price", SqlDbType.Int).Value = gift.Price;
                cmd.Parameters.Add("@ImageFileName", SqlDbType.NVarChar, 256).Value = gift.ImageFileName;
                cmd.Parameters.Add("@IsEnabled", SqlDbType.Bit).Value = gift.IsEnabled;
                cmd.Parameters.Add("@TotalCount", SqlDbType.Int).Value = gift.TotalCount;
                ExecuteNonQuery(cmd);

                if (action == DataProviderAction.Create)
                    gift.GiftID = Convert.ToInt32(cmd.Parameters["@GiftID"].Value);
            }
        }

        public override ConvertibleGift GetGift(int giftID)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = CreateCommand("spb_ConvertibleGift_Get", cn);
                cmd.Parameters.Add("@GiftID", SqlDbType.Int).Value = giftID;
                return ReadOne(cmd, PopulateConvertibleGiftFromIDataReader);
            }
        }

        /// <summary>
        /// Newest first; only gifts whose subject starts with the keywords when they are given.
        /// </summary>
        public override BlockPagingID GetGiftIDsForAdmin(int maxRecords, int pageSize, int pageIndex, string subjectKeywords)
        {
            // Reads the writable database, so a gift just saved is listed. An empty or null
            // keyword string goes as NULL.
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = CreateCommand("spb_ConvertibleGifts_GetIDsForAdmin", cn);
                cmd.Parameters.Add("@SubjectKeywords", SqlDbType.NVarChar, 256).Value = ToDBValue(subjectKeywords);
                AddPagingParameters(cmd, maxRecords, pageSize, pageIndex);
                return ReadIDs(cmd, "GiftID");
            }
        }

        /// <summary>
        /// Enabled gifts within the price range given: cheapest first by price, otherwise the
        /// highest count or the latest date first.
        /// </summary>
        public override BlockPagingID GetGiftIDsSortBy(ConvertibleGiftSortBy sortBy, int? minPrice, int? maxPrice, int maxRecords)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = CreateCommand("spb_ConvertibleGifts_GetIDsSortBy", cn);
                cmd.Parameters.Add("@SortBy", SqlDbType.Int).Value = (int)sortBy;
                cmd.Parameters.Add("@MinPrice", SqlDbType.Int).Value = ToDBValue(minPrice);
                cmd.Parameters.Add("@MaxPrice", SqlDbType.Int).Value = ToDBValue(maxPrice);
                // Only a record cap is sent, not a page, so the total is the number of IDs read:
                // 10 IDs give a total of 10.
                cmd.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                return ReadIDs(cmd, "GiftID");
            }
        }

        /// <summary>
        /// A create stores the whole application and returns its new ApplyID; an update stores its
        /// status and extended attributes.
        /// </summary>
        public override void CreateUpdateApply(ConvertibleGiftExchangeApply apply, DataProviderAction action)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = CreateCommand("spb_ConvertibleGiftExchangeApply_CreateUpdate", cn);
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)action;
                cmd.Parameters.Add("@ApplyID", SqlDbType.Int).Value = apply.ApplyID;
                // Input-output as with gifts: the new ApplyID is copied back only on Create.
                cmd.Parameters["@ApplyID"].Direction = ParameterDirection.InputOutput;
                cmd.Parameters.Add("@GiftID", SqlDbType.Int).Value = apply.GiftID;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = apply.UserID;
                cmd.Parameters.Add("@UserDisplayName", SqlDbType.NVarChar, 64).Value = apply.UserDisplayName;
                cmd.Parameters.Add("@ApplyStatus", SqlDbType.Int).Value = (int)apply.ApplyStatus;
                cmd.Parameters.Add("@Price", SqlDbType.Int).Value = apply.Price;
                cmd.Parameters.Add("@TotalCount", SqlDbType.Int).Value = apply.TotalCount;
                AddSerializerData(cmd, apply);
                ExecuteNonQuery(cmd);

                if (action == DataProviderAction.Create)
                    apply.ApplyID = Convert.ToInt32(cmd.Parameters["@ApplyID"].Value);
            }
        }

        public override void DeleteApply(int applyID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = CreateCommand("spb_ConvertibleGiftExchangeApply_Delete", cn);
                cmd.Parameters.Add("@ApplyID", SqlDbType.Int).Value = applyID;
                ExecuteNonQuery(cmd);
            }
        }

        public override ConvertibleGiftExchangeApply GetApply(int applyID)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = CreateCommand("spb_ConvertibleGiftExchangeApply_Get", cn);
                cmd.Parameters.Add("@ApplyID", SqlDbType.Int).Value = applyID;
                return ReadOne(cmd, PopulateConvertibleGiftExchangeApplyFromIDataReader);
            }
        }

        /// <summary>
        /// Newest first, of the status when one is given.
        /// </summary>
        public override BlockPagingID GetApplyIDsForAdmin(ConvertibleGiftExchangeApplyStatuses? applyStatus, int maxRecords, int pageSize, int pageIndex)
        {
            // Same procedure as GetApplyIDsOfUser, with @UserID as NULL. It reads the writable
            // database, so an application just changed is listed with its new status.
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = CreateCommand("spb_ConvertibleGiftExchangeApplies_GetIDs", cn);
                cmd.Parameters.Add("@ApplyStatus", SqlDbType.Int).Value = ToDBValue((int?)applyStatus);
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = DBNull.Value;
                AddPagingParameters(cmd, maxRecords, pageSize, pageIndex);
                return ReadIDs(cmd, "ApplyID");
            }
        }

        /// <summary>
        /// The user's applications, newest first.
        /// </summary>
        public override BlockPagingID GetApplyIDsOfUser(int userID, int maxRecords, int pageSize, int pageIndex)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = CreateCommand("spb_ConvertibleGiftExchangeApplies_GetIDs", cn);
                // @ApplyStatus is NULL, so applications of every status are listed.
                cmd.Parameters.Add("@ApplyStatus", SqlDbType.Int).Value = DBNull.Value;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;
                AddPagingParameters(cmd, maxRecords, pageSize, pageIndex);
                return ReadIDs(cmd, "ApplyID");
            }
        }

        /// <summary>
        /// Stores the record, counts its gifts as exchanged, and sets its new RecordID and its
        /// date.
        /// </summary>
        public override void CreateConvertibleGiftExchangeRecord(ConvertibleGiftExchangeRecord record)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = CreateCommand("spb_ConvertibleGiftExchangeRecord_Create", cn);
                // The new ID and the stored date both come back as outputs and are copied onto
                // record after the call, so the date is the one the procedure sets, not the local
                // clock.
                cmd.Parameters.Add("@RecordID", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@DateCreated", SqlDbType.DateTime).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@GiftID", SqlDbType.Int).Value = record.GiftID;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = record.UserID;
                cmd.Parameters.Add("@UserDisplayName", SqlDbType.NVarChar, 64).Value = record.UserDisplayName;
                cmd.Parameters.Add("@Price", SqlDbType.Int).Value = record.Price;
                cmd.Parameters.Add("@TotalCount", SqlDbType.Int).Value = record.TotalCount;
                ExecuteNonQuery(cmd);

                record.RecordID = Convert.ToInt32(cmd.Parameters["@RecordID"].Value);
                record.DateCreated = Convert.ToDateTime(cmd.Parameters["@DateCreated"].Value);
            }
        }

        /// <summary>
        /// Newest first, of the gift and of the user when they are given.
        /// </summary>
        public override BlockPagingData<ConvertibleGiftExchangeRecord> GetConvertibleGiftExchangeRecords(int? giftID, int? userID, int maxRecords, int pageSize, int pageIndex)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = CreateCommand("spb_ConvertibleGiftExchangeRecords_Get", cn);
                cmd.Parameters.Add("@GiftID", SqlDbType.Int).Value = ToDBValue(giftID);
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = ToDBValue(userID);
                AddPagingParameters(cmd, maxRecords, pageSize, pageIndex);
                // @TotalRecords is read after ReadList has closed the reader, the point at which
                // its value is filled.
                List<ConvertibleGiftExchangeRecord> records = ReadList(cmd, PopulateConvertibleGiftExchangeRecordFromIDataReader);
                return new BlockPagingData<ConvertibleGiftExchangeRecord>(records, Convert.ToInt32(cmd.Parameters["@TotalRecords"].Value));
            }
        }
        #endregion

        #region Announcements
        public override void CreateUpdateDeleteAnnouncement(Announcement announcement, DataProviderAction dataProviderAction)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = CreateCommand("spb_Announcement_CreateUpdateDelete", cn);
                cmd.Parameters.Add("@Action", SqlDbType.Int).Value = (int)dataProviderAction;
                cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Value = announcement.ThreadID;
                // ThreadID is input-output, and only a create copies the new ID back.
                cmd.Parameters["@ThreadID"].Direction = ParameterDirection.InputOutput;
                // A delete needs the ID only, so an announcement given by its ID alone can be deleted.
                if (dataProviderAction != DataProviderAction.Delete)
                {
                    cmd.Parameters.Add("@PresentAreaID", SqlDbType.Int).Value = announcement.PresentAreaID;
                    cmd.Parameters.Add("@Subject", SqlDbType.NVarChar, 256).Value = announcement.Subject;
                    cmd.Parameters.Add("@SubjectStyle", SqlDbType.NVarChar, 256).Value = announcement.SubjectStyle;
                    cmd.Parameters.Add("@IsHyperLink", SqlDbType.Bit).Value = announcement.IsHyperLink;
                    cmd.Parameters.Add("@HyperLinkUrl", SqlDbType.NVarChar, 512).Value = announcement.HyperLinkUrl;
                    cmd.Parameters.Add("@Body", SqlDbType.NText).Value = announcement.Body;
                    cmd.Parameters.Add("@AnnouncementStatus", SqlDbType.Int).Value = (int)announcement.AnnouncementStatus;
                    cmd.Parameters.Add("@ReleaseDate", SqlDbType.DateTime).Value = announcement.ReleaseDate;
                    cmd.Parameters.Add("@DateExpired", SqlDbType.DateTime).Value = announcement.DateExpired;
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = announcement.UserID;
                    cmd.Parameters.Add("@IPAddress", SqlDbType.NVarChar, 64).Value = announcement.IPAddress;
                    cmd.Parameters.Add("@IsSticky", SqlDbType.Bit).Value = announcement.IsSticky;
                    cmd.Parameters.Add("@DisplayOrder", SqlDbType.Int).Value = announcement.DisplayOrder;
                    AddSerializerData(cmd, announcement);
                }
                ExecuteNonQuery(cmd);

                if (dataProviderAction == DataProviderAction.Create)
                    announcement.ThreadID = Convert.ToInt32(cmd.Parameters["@ThreadID"].Value);
            }
        }

        /// <summary>
        /// The announcement with the next (newer) and the previous published announcement of its
        /// present area; their IDs are 0 when there is none.
        /// </summary>
        public override Announcement GetAnnouncement(int threadID)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = CreateCommand("spb_Announcement_Get", cn);
                cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Value = threadID;
                return ReadOne(cmd, PopulateAnnouncementFromIDataReader);
            }
        }

        /// <summary>
        /// Sticky ones first, then in display order and newest first.
        /// </summary>
        public override BlockPagingID GetAnnouncementIDs(int? presentAreaID, AnnouncementStatuses? status, int maxRecords, int pageSize, int pageIndex)
        {
            // Reads the read-only database; no subject filter is sent.
            return ReadAnnouncementIDs(GetReadOnlyConnection(), presentAreaID, status, null, maxRecords, pageSize, pageIndex);
        }

        /// <summary>
        /// As GetAnnouncementIDs, from the writable database, of the subjects that start with the
        /// keywords when they are given.
        /// </summary>
        public override BlockPagingID GetAnnouncementsForAdmin(int? presentAreaID, AnnouncementStatuses? status, string subjectKeywords, int maxRecords, int pageSize, int pageIndex)
        {
            return ReadAnnouncementIDs(GetWritableConnection(), presentAreaID, status, subjectKeywords, maxRecords, pageSize, pageIndex);
        }

        private BlockPagingID ReadAnnouncementIDs(SqlConnection connection, int? presentAreaID, AnnouncementStatuses? status, string subjectKeywords, int maxRecords, int pageSize, int pageIndex)
        {
            // Takes ownership of connection: the using block disposes it, so each caller passes a
            // new connection and must not use it afterwards.
            using (SqlConnection cn = connection)
            {
                SqlCommand cmd = CreateCommand("spb_Announcements_GetIDs", cn);
                cmd.Parameters.Add("@PresentAreaID", SqlDbType.Int).Value = ToDBValue(presentAreaID);
                cmd.Parameters.Add("@AnnouncementStatus", SqlDbType.Int).Value = ToDBValue((int?)status);
                cmd.Parameters.Add("@SubjectKeywords", SqlDbType.NVarChar, 256).Value = ToDBValue(subjectKeywords);
                AddPagingParameters(cmd, maxRecords, pageSize, pageIndex);
                return ReadIDs(cmd, "ThreadID");
            }
        }

        /// <summary>
        /// Adds each announcement's queued views to its HitTimes, one call per announcement over
        /// one connection.
        /// </summary>
        public override void SaveAnnouncementCounterQueue(Dictionary<int, int> webViewCounts)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                // Each key is an announcement's ThreadID and its value is the number of views to
                // add, so an entry of 12 and 5 adds 5 to announcement 12. An empty dictionary
                // sends nothing; with no transaction, an exception leaves the earlier counts
                // added.
                SqlCommand cmd = CreateCommand("spb_Announcement_IncreaseHitTimes", cn);
                cmd.Parameters.Add("@ThreadID", SqlDbType.Int);
                cmd.Parameters.Add("@Count", SqlDbType.Int);

                cn.Open();
                foreach (KeyValuePair<int, int> viewCount in webViewCounts)
                {
                    cmd.Parameters["@ThreadID"].Value = viewCount.Key;
                    cmd.Parameters["@Count"].Value = viewCount.Value;
                    cmd.ExecuteNonQuery();
                }
                cn.Close();
            }
        }

        /// <summary>
        /// Expires the published announcements whose expiry date has passed.
        /// </summary>
        public override void UpdateAnnouncementStatusTask()
        {
            ExecuteProcedure("spb_Announcements_UpdateStatus");
        }
        #endregion

        #region Management
        /// <summary>
        /// Reads the writable database. Each member of ServiceManageableCounts gets one output
        /// parameter, named @ followed by the member's name, so the procedure must declare an
        /// output for every member, and adding a member needs the procedure changed too.
        /// </summary>
        public override Dictionary<ServiceManageableCounts, int> GetManageableCounts()
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = CreateCommand("spb_ServiceManageableCounts_Get", cn);
                foreach (ServiceManageableCounts count in Enum.GetValues(typeof(ServiceManageableCounts)))
                {
                    cmd.Parameters.Add("@" + count, SqlDbType.Int).Direction = ParameterDirection.Output;
                }
                ExecuteNonQuery(cmd);

                Dictionary<ServiceManageableCounts, int> counts = new Dictionary<ServiceManageableCounts, int>();
                foreach (ServiceManageableCounts count in Enum.GetValues(typeof(ServiceManageableCounts)))
                {
                    // Every member gets an entry, taken from its output parameter after the call.
                    counts[count] = Convert.ToInt32(cmd.Parameters["@" + count].Value);
                }
                return counts;
            }
        }
        #endregion
    }
}
