/*
 * Maps album, photo, comment, rating, metadata, tagged-user, view-count and statistics operations
 * onto SQL Server stored procedures, plus one ad hoc ratings query. Every public method creates
 * its own connection from one of two connection strings, binds values from its arguments or an
 * entity, executes, and maps rows or output parameters back onto entities, ID lists or counts.
 * Writes, the admin listings and callers that ask for fresh data use the writable string, and
 * other reads use the read-only one. Most listing methods build FROM, WHERE and ORDER text, hand
 * it to a shared paging procedure, and wrap the returned IDs in a BlockPagingID. The only state
 * shared between calls is the three strings set in the constructor; no connection or command
 * outlives a call.
 */
namespace SpaceBuilder.Photo
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;
    using SpaceBuilder.Common;
    using SpaceBuilder.Framework;
    /// <summary>
    /// 图片数据提供器
    /// </summary>
    public class SqlPhotoDataProvider : PhotoDataProvider
    {
        #region 变量
        /// <summary>
        /// 数据库属主
        /// </summary>
        private string databaseOwner = "dbo";

        /// <summary>
        /// 可写数据库连接字符串
        /// </summary>
        private string writableConnectionString = null;

        /// <summary>
        /// 只读数据库连接字符串
        /// </summary>
        private string readOnlyConnectionString = null;
        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public SqlPhotoDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
        {
            // The owner replaces the "dbo" default and becomes the schema prefix on every
            // procedure name and on every table in the dynamic SQL text. For example, an owner of
            // "dbo" turns the procedure into "dbo.spb_Photo_Get". A null owner is concatenated as
            // an empty string, which leaves a bare leading dot.
            this.databaseOwner = databaseOwner;
            // Every create, update, delete, batch change, counter save and statistics task runs on
            // this string. So do both admin listings and any read whose caller sets
            // readFromWriteDB.
            this.writableConnectionString = writableConnectionString;
            // The plain reads use this string: single entity fetches, the section and photo ID
            // listings, comments of a thread, ratings, metadata, tagged users and the manageable
            // counts.
            this.readOnlyConnectionString = readOnlyConnectionString;
        }
        #endregion

        #region 返回连接

        /// <summary>
        /// 获得可写的数据库连接对象
        /// </summary>
        /// <returns></returns>
        private SqlConnection GetWritableConnection()
        {
            // Constructing the connection validates the connection string format. Any failure
            // there is rethrown as a data-provider exception that leaves the string out.
            try
            {
                //获得数据库连接对象
                return new SqlConnection(this.writableConnectionString);
            }
            catch
            {
                // The bare catch maps an exception of any type to the same data-provider
                // exception. The original exception is not passed on, so callers see only this
                // fixed message.
                throw new SpaceBuilder.Common.SPBException(SpaceBuilder.Common.ExceptionTypes.Instance().DataProvider(), "SQL Connection String is invalid.");
            }
        }

        /// <summary>
        /// 获得只读的数据库连接对象
        /// </summary>
        /// <returns></returns>
        private SqlConnection GetReadOnlyConnection()
        {
            // Works the same way as the writable version but uses the read-only string. The
            // returned connection is not yet open. Each caller opens it and relies on its own
            // using block to dispose it.
            try
            {
                // Only the connection object is built here. A server that cannot be reached shows
                // up later, at the caller's Open, and not inside this try.
                return new SqlConnection(this.readOnlyConnectionString);
            }
            catch
            {
                throw new SpaceBuilder.Common.SPBException(SpaceBuilder.Common.ExceptionTypes.Instance().DataProvider(), "SQL Connection String is invalid.");
            }
        }

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            // Doubles single quotes so a value can sit inside a T-SQL string literal. Null is
            // returned unchanged.
            return value == null ? value : value.Replace("'", "''");
        }
        #endregion

        #region 相册模块(PhotoSection)

        ///<summary>
        /// 创建、编辑或删除相册模块(PhotoSection)
        ///</summary>
        /// <param name="photoSection">相册模块(PhotoSection)</param>
        /// <param name="action">执行方式</param>
        /// <returns>相册模块(PhotoSection)</returns>
        public override PhotoSection CreateUpdateSection(PhotoSection photoSection, SpaceBuilder.Common.DataProviderAction action)
        {
            // The using block disposes the connection even when ExecuteNonQuery throws. The
            // explicit Close below therefore only runs on the success path and is not needed for
            // cleanup.
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                // One procedure handles create, update and delete of an album. The Action code
                // decides which one runs, and the same full set of album fields is sent for every
                // action.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_PhotoSection_CreateUpdateDelete", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                // The action enum travels as its integer value. This method and DeleteSection
                // therefore have to agree with the procedure on the numeric codes for Create,
                // Update and Delete.
                myCommand.Parameters.Add("@Action", SqlDbType.Int).Value = (int)action;

                // The owner's user ID is the key of an album. GetSection, DeleteSection and the
                // statistics reset all find an album through this ID alone, so each user has a
                // single album.
                myCommand.Parameters.Add("@OwnerUserID", SqlDbType.Int).Value = photoSection.OwnerUserID;
                myCommand.Parameters.Add("@SectionName", SqlDbType.NVarChar, 512).Value = photoSection.SectionName;
                myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 2000).Value = photoSection.Description;
                myCommand.Parameters.Add("@IsActive", SqlDbType.Bit).Value = photoSection.IsActive;
                myCommand.Parameters.Add("@EnableSearch", SqlDbType.Bit).Value = photoSection.EnableSearch;
                // The entity's extended properties are serialized into a names string and a values
                // string. These are sent as the two NText parameters below and have to stay paired
                // for the properties to be rebuilt on read.
                SerializerData serializerData = photoSection.GetSerializerData();
                myCommand.Parameters.Add("@PropertyNames", SqlDbType.NText).Value = serializerData.Keys;
                myCommand.Parameters.Add("@PropertyValues", SqlDbType.NText).Value = serializerData.Values;

                // The connection opens only after every parameter has been bound, so it stays open
                // just for the single call.
                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();

                // The creation time is set locally after the call and is not read back from the
                // database, so it can differ slightly from the stored value.
                if (action == SpaceBuilder.Common.DataProviderAction.Create) photoSection.DateCreated = System.DateTime.Now;

                // The caller gets back the same instance it passed in, and nothing is reread from
                // the database. For Update and Delete the object comes back unchanged.
                return photoSection;
            }
        }

        ///<summary>
        /// 删除相册模块(PhotoSection)
        ///</summary>
        /// <param name="ownerUserID">拥有者</param>
        public override void DeleteSection(int ownerUserID)
        {
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                // Deleting an album reuses the create, update and delete procedure. Only Action
                // and OwnerUserID are bound, and none of the album fields from CreateUpdateSection
                // are added to this command.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_PhotoSection_CreateUpdateDelete", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;

                // The Delete code is fixed here, so callers only need the owner ID and not an
                // album entity.
                myCommand.Parameters.Add("@Action", SqlDbType.Int).Value = (int)SpaceBuilder.Common.DataProviderAction.Delete;
                myCommand.Parameters.Add("@OwnerUserID", SqlDbType.Int).Value = ownerUserID;

                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();
            }
        }

        /// <summary>
        /// 返回单个相册模块(PhotoSection)
        /// </summary>
        /// <param name="ownerUserID">拥有者</param>
        /// <returns>PhotoSection</returns>
        public override PhotoSection GetSection(int ownerUserID)
        {
            using (SqlConnection myConnection = this.GetReadOnlyConnection())
            {
                // The matching row is turned into an album entity by the shared base-class
                // populate helper.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_PhotoSection_Get", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                // The owner ID is sent as NVarChar and not as Int, so the procedure receives its
                // text form.
                myCommand.Parameters.Add("@OwnerUserID", SqlDbType.NVarChar, 256).Value = ownerUserID;

                // This stays null when the owner has no album row, so callers get null instead of
                // an exception.
                PhotoSection photoSection = null;
                myConnection.Open();
                // CloseConnection shuts the connection when the reader closes. The later explicit
                // Close on an already closed connection does nothing.
                using (SqlDataReader dr = myCommand.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    // Only the first row is read. Any further rows the procedure returns are
                    // ignored.
                    if (dr.Read())
                        photoSection = PhotoDataProvider.PopulatePhotoSectionFromIDataReader(dr);
                    dr.Close();
                }
                myConnection.Close();
                return photoSection;
            }
        }

        ///<summary>
        /// 按特定的排序方式返回相册模块拥有者ID
        ///</summary>
        /// <param name="sortBy">特定的排序方式</param>
        /// <param name="maxRecords">返回相册数量，大于0时有效</param>
        /// <param name="photoActiveStatus">相册激活状态</param>
        /// <param name="onlyShowHasContent">是否只显示有图片的相册</param>
        /// <returns>BlockPagingID</returns>
        public override BlockPagingID GetSectionIDsSortBy(PhotoSectionsSortBy sortBy, int maxRecords, PhotoSectionActiveStatus? photoActiveStatus, bool onlyShowHasContent)
        {
            // Returns at most maxRecords album owner IDs in the chosen order, with optional active
            // and non-empty filters. The SQL text is assembled here and sent to the shared paging
            // procedure.
            using (SqlConnection myConnection = this.GetReadOnlyConnection())
            {
                // This paging procedure takes a free-form ORDER BY text and a unique key column.
                // It does not use the sort-field and direction pair that the other paging
                // procedure takes.
                using (SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_common_GetPagingRecordsWithNotIn", myConnection))
                {
                    myCommand.CommandType = CommandType.StoredProcedure;

                    // The alias S is fixed here, and every WHERE fragment and ORDER BY choice
                    // below refers to it. The table name gets the same owner prefix as the
                    // procedures.
                    string fromClause = string.Format("{0}.spb_PhotoSections S with (nolock)", this.databaseOwner);

                    StringBuilder whereClause = new StringBuilder();

                    // A null status means no active filter, so both active and inactive albums are
                    // listed.
                    if (photoActiveStatus != null)
                    {
                        // The enum is written into the SQL as its integer. For example, a status
                        // whose value is 1 yields " and S.IsActive = 1 ", matched against the bit
                        // column.
                        whereClause.AppendFormat(" and S.IsActive = {0} ", (int)photoActiveStatus);
                    }

                    // An album counts as having content only when its stored PhotoCount is above
                    // zero. The filter trusts that counter and does not look at the photos table.
                    if (onlyShowHasContent)
                    {
                        whereClause.Append(" and S.PhotoCount > 0 ");
                    }

                    string orderByClause;
                    // Each sort picks one column in descending order, so the largest points,
                    // counts or hits come first.
                    switch (sortBy)
                    {
                        case PhotoSectionsSortBy.Points:
                            orderByClause = "S.Points desc";
                            break;

                        case PhotoSectionsSortBy.PictureCount:
                            orderByClause = "S.PhotoCount desc";
                            break;

                        case PhotoSectionsSortBy.CommentCount:
                            orderByClause = "S.CommentCount desc";
                            break;

                        case PhotoSectionsSortBy.StageHitTimes:
                            orderByClause = "S.StageHitTimes desc";
                            break;

                        case PhotoSectionsSortBy.HitTimes:
                            orderByClause = "S.HitTimes desc";
                            break;

                        case PhotoSectionsSortBy.CreateDate:
                        default:
                            // CreateDate and any unknown sort value order by owner ID descending,
                            // which acts as a proxy for creation order.
                            orderByClause = "S.OwnerUserID desc";
                            break;
                    }

                    // Every filter fragment is appended with a leading " and ", so removing the
                    // first five characters drops that leading conjunction. For example, " and
                    // S.PhotoCount > 0 " becomes "S.PhotoCount > 0 ". This relies on each fragment
                    // starting with exactly those five characters.
                    if (whereClause.Length > 0)
                        whereClause.Remove(0, 5);

                    // Always asks for the first block only. Page size and record cap are both
                    // maxRecords, so the result is simply the top maxRecords owners in the chosen
                    // order.
                    myCommand.Parameters.Add("@PageIndex", SqlDbType.Int).Value = 0;
                    // Page size and the record cap are the same value. With page index 0 this
                    // returns a single block of up to maxRecords owners.
                    myCommand.Parameters.Add("@PageSize", SqlDbType.Int).Value = maxRecords;
                    // The FROM text goes in a non-Unicode VarChar of 1024 characters, while the
                    // WHERE text goes in NVarChar 4000. The FROM part here is only a table name
                    // and alias.
                    myCommand.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromClause;
                    // Only the owner ID column is selected. The BlockPagingID holds IDs, and
                    // callers load the albums separately.
                    myCommand.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "S.OwnerUserID";
                    myCommand.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = whereClause.ToString();
                    myCommand.Parameters.Add("@OrderByClause", SqlDbType.VarChar, 256).Value = orderByClause;
                    // The unique field is the same owner ID column. Each album row is identified
                    // by its owner.
                    myCommand.Parameters.Add("@UniqueField", SqlDbType.VarChar, 512).Value = "S.OwnerUserID";
                    // No total count is asked for, because this listing returns only the top
                    // block.
                    myCommand.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = false;
                    myCommand.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                    // The output parameter is declared for the procedure but never read here,
                    // since no count was requested.
                    myCommand.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;

                    List<int> ownerUserIDList = new List<int>();
                    myConnection.Open();
                    using (SqlDataReader dr = myCommand.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (dr.Read())
                        {
                            // The column is read by its bare name, so the procedure's result set
                            // must name it OwnerUserID without the S alias.
                            ownerUserIDList.Add(System.Convert.ToInt32(dr["OwnerUserID"]));
                        }
                        dr.Close();
                    }
                    myConnection.Close();

                    // Built from the list alone with no total count, unlike the paged admin and
                    // owner listings that pass totalRecords.
                    return new SpaceBuilder.Common.BlockPagingID(ownerUserIDList);
                }
            }
        }

        /// <summary>
        /// 获得指定用户的好友相册列表
        /// </summary>
        /// <param name="userID">当前用户的ID</param>
        /// <returns></returns>
        public override BlockPagingID GetSectionIDsOfFriends(int userID)
        {
            using (SqlConnection myConnection = this.GetReadOnlyConnection())
            {
                // The friend relationship lives entirely in this procedure. This method just
                // passes the user ID and collects whatever owner IDs come back, in the order
                // returned.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_PhotoSections_GetSectionIDOfFriends", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;

                List<int> ownerUserIDList = new List<int>();
                myConnection.Open();
                // The reader is opened without CloseConnection. The connection is closed by the
                // explicit Close after the block and again by the outer using.
                using (SqlDataReader dr = myCommand.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        ownerUserIDList.Add(System.Convert.ToInt32(dr["OwnerUserID"]));
                    }
                }
                myConnection.Close();

                // No count is attached. The result holds only the friend album owner IDs that were
                // found.
                return new SpaceBuilder.Common.BlockPagingID(ownerUserIDList);
            }
        }

        ///<summary>
        /// 重新统计相册
        ///</summary>
        /// <param name="list">相册拥有者的用户ID列表</param>
        public override void ExecPhotoSectionResetStatistics(List<int> list)
        {
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                // The procedure works out one album's statistics again each time it is called, so
                // the method calls it once per owner ID.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_PhotoSection_ResetStatistics", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                // The parameter is added once with no value and then given a new value in each
                // pass of the loop, so the same command object runs for every owner.
                myCommand.Parameters.Add("@OwnerUserID", SqlDbType.Int);

                myConnection.Open();
                // One round trip per owner on a single open connection. An empty list opens and
                // closes the connection without executing anything.
                foreach (int ownerUserID in list)
                {
                    // Passing null for the list makes the foreach throw before any call, but only
                    // after the connection has been opened. The using block still disposes it.
                    myCommand.Parameters["@OwnerUserID"].Value = ownerUserID;
                    myCommand.ExecuteNonQuery();
                }
                myConnection.Close();
            }
        }
        #endregion

        #region 图片贴

        #region 创建、更新

        ///<summary>
        /// 创建图片贴
        ///</summary>
        /// <param name="photo">图片贴</param>
        public override void CreatePhoto(PhotoThread photo)
        {
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                // Creating and updating a photo share one procedure. The Action code tells the two
                // apart, and the ThreadID parameter changes direction between them.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_Photo_CreateUpdate", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;

                myCommand.Parameters.Add("@Action", SqlDbType.Int).Value = (int)SpaceBuilder.Common.DataProviderAction.Create;
                // Both CreatePhoto and UpdatePhoto set this flag to true. Neither method offers a
                // path that leaves it off.
                myCommand.Parameters.Add("@UpdateSectionStatistics", SqlDbType.Bit).Value = true;

                // primary key ID of this table...
                myCommand.Parameters.Add("@ThreadID", SqlDbType.Int).Direction = ParameterDirection.Output;

                // bind params
                myCommand.Parameters.Add("@OwnerUserID", SqlDbType.Int).Value = photo.OwnerUserID;
                // The photo carries two categories, one from the owner's own folders and one from
                // the site-wide tree. GetPhotoIDs filters on the first and GetPhotoIDsSortBy on
                // the second.
                myCommand.Parameters.Add("@UserCategoryID", SqlDbType.Int).Value = photo.UserCategoryID;
                myCommand.Parameters.Add("@SiteCategoryID", SqlDbType.Int).Value = photo.SiteCategoryID;
                myCommand.Parameters.Add("@Author", SqlDbType.NVarChar, 256).Value = photo.Author;
                // The privacy and auditing enums are stored as integers. The listing filters later
                // compare against those same integers with = or >.
                myCommand.Parameters.Add("@PrivacyStatus", SqlDbType.Int).Value = (int)photo.PrivacyStatus;
                myCommand.Parameters.Add("@AuditingStatus", SqlDbType.Int).Value = (int)photo.AuditingStatus;
                myCommand.Parameters.Add("@IsLocked", SqlDbType.Bit).Value = photo.IsLocked;
                myCommand.Parameters.Add("@IsEssential", SqlDbType.Bit).Value = photo.IsEssential;
                // SpecialOrder is the value that SetSticky changes in bulk. The
                // StickyAndMostRecent sort orders by it first.
                myCommand.Parameters.Add("@SpecialOrder", SqlDbType.Int).Value = photo.SpecialOrder;
                // StickyDate passes through a utility helper before binding instead of going in
                // directly.
                myCommand.Parameters.Add("@StickyDate", SqlDbType.DateTime).Value = SpaceBuilder.Utils.ValueHelper.GetSafeSqlDateTime(photo.StickyDate);
                myCommand.Parameters.Add("@Subject", SqlDbType.NVarChar, 512).Value = photo.Subject;
                // The body comes from BodyForDataTransmission, not from a plain body property.
                // That is the text GetThreadBody later reads back from the Body column.
                myCommand.Parameters.Add("@Body", SqlDbType.NText).Value = photo.BodyForDataTransmission;
                myCommand.Parameters.Add("@ContentType", SqlDbType.NVarChar, 64).Value = photo.ContentType;
                // The image size property is stored in the ContentSize column. Height and Width
                // are stored alongside it as plain integers.
                myCommand.Parameters.Add("@ContentSize", SqlDbType.Int).Value = photo.ImageSize;
                myCommand.Parameters.Add("@Height", SqlDbType.Int).Value = photo.Height;
                myCommand.Parameters.Add("@Width", SqlDbType.Int).Value = photo.Width;
                myCommand.Parameters.Add("@FileName", SqlDbType.NVarChar, 512).Value = photo.FileName;
                // The poster's host address is stored as text of at most 64 characters.
                myCommand.Parameters.Add("@UserHostAddress", SqlDbType.NVarChar, 64).Value = photo.UserHostAddress;

                // The extended properties are serialized into a names and values pair, as in the
                // album write, and sent as two NText parameters.
                SerializerData serializerData = photo.GetSerializerData();
                myCommand.Parameters.Add("@PropertyNames", SqlDbType.NText).Value = serializerData.Keys;
                myCommand.Parameters.Add("@PropertyValues", SqlDbType.NText).Value = serializerData.Values;

                // Nothing runs in a transaction here. Any follow-up work the procedure does
                // happens inside that single call.
                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();

                // The output parameter holds the new ThreadID only after ExecuteNonQuery has
                // completed. The post date is local time and is not read from the database.
                photo.ThreadID = Convert.ToInt32(myCommand.Parameters["@ThreadID"].Value);
                // Both values are written back onto the caller's object, so the caller can use the
                // new ThreadID straight away without fetching the photo again.
                photo.PostDate = DateTime.Now;
            }
        }

        ///<summary>
        /// 更新图片贴
        ///</summary>
        /// <param name="photo">图片贴</param>
        public override void UpdatePhoto(PhotoThread photo)
        {
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                // Same procedure as CreatePhoto with the Update code. The photo to change is found
                // by the ThreadID passed in as input.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_Photo_CreateUpdate", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;

                myCommand.Parameters.Add("@Action", SqlDbType.Int).Value = (int)SpaceBuilder.Common.DataProviderAction.Update;
                // Statistics are refreshed on update too, the same as on create.
                myCommand.Parameters.Add("@UpdateSectionStatistics", SqlDbType.Bit).Value = true;

                // primary key ID of this table...
                myCommand.Parameters.Add("@ThreadID", SqlDbType.Int).Value = photo.ThreadID;

                // bind params
                myCommand.Parameters.Add("@OwnerUserID", SqlDbType.Int).Value = photo.OwnerUserID;
                myCommand.Parameters.Add("@UserCategoryID", SqlDbType.Int).Value = photo.UserCategoryID;
                myCommand.Parameters.Add("@SiteCategoryID", SqlDbType.Int).Value = photo.SiteCategoryID;
                myCommand.Parameters.Add("@Author", SqlDbType.NVarChar, 256).Value = photo.Author;
                myCommand.Parameters.Add("@PrivacyStatus", SqlDbType.Int).Value = (int)photo.PrivacyStatus;
                myCommand.Parameters.Add("@AuditingStatus", SqlDbType.Int).Value = (int)photo.AuditingStatus;
                myCommand.Parameters.Add("@IsLocked", SqlDbType.Bit).Value = photo.IsLocked;
                myCommand.Parameters.Add("@IsEssential", SqlDbType.Bit).Value = photo.IsEssential;
                myCommand.Parameters.Add("@SpecialOrder", SqlDbType.Int).Value = photo.SpecialOrder;
                myCommand.Parameters.Add("@StickyDate", SqlDbType.DateTime).Value = SpaceBuilder.Utils.ValueHelper.GetSafeSqlDateTime(photo.StickyDate);
                myCommand.Parameters.Add("@Subject", SqlDbType.NVarChar, 512).Value = photo.Subject;
                // An empty body is sent as DBNull rather than an empty string, so the stored
                // procedure can tell there is no new body.
                if (string.IsNullOrEmpty(photo.BodyForDataTransmission))
                    myCommand.Parameters.Add("@Body", SqlDbType.NText).Value = DBNull.Value;
                else
                    myCommand.Parameters.Add("@Body", SqlDbType.NText).Value = photo.BodyForDataTransmission;
                // Content type, size, dimensions and file name are sent on every update, so the
                // caller must fill them even when only the subject or body changed.
                myCommand.Parameters.Add("@ContentType", SqlDbType.NVarChar, 64).Value = photo.ContentType;
                myCommand.Parameters.Add("@ContentSize", SqlDbType.Int).Value = photo.ImageSize;
                myCommand.Parameters.Add("@Height", SqlDbType.Int).Value = photo.Height;
                myCommand.Parameters.Add("@Width", SqlDbType.Int).Value = photo.Width;
                myCommand.Parameters.Add("@FileName", SqlDbType.NVarChar, 512).Value = photo.FileName;
                myCommand.Parameters.Add("@UserHostAddress", SqlDbType.NVarChar, 64).Value = photo.UserHostAddress;

                SerializerData serializerData = photo.GetSerializerData();
                myCommand.Parameters.Add("@PropertyNames", SqlDbType.NText).Value = serializerData.Keys;
                myCommand.Parameters.Add("@PropertyValues", SqlDbType.NText).Value = serializerData.Values;

                // Unlike CreatePhoto, no output is read afterwards. PostDate and ThreadID on the
                // object stay as they were.
                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();
            }
        }
        #endregion

        #region 删除

        /// <summary>
        /// 删除图片贴
        /// </summary>
        /// <param name="threadID">贴子ID</param>
        public override void DeletePhoto(int threadID)
        {
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                // The delete touches only the thread ID. Any related rows are left to the
                // procedure.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_Photo_Delete", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@ThreadID", SqlDbType.Int).Value = threadID;
                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();
            }
        }
        #endregion

        #region 其它更新

        /// <summary>
        /// 批量设置贴子审核状态
        /// </summary>
        /// <param name="threadIDs">贴子ID</param>
        /// <param name="auditingStatus">审核状态</param>
        public override void UpdateThreadAuditingStatus(List<int> threadIDs, SpaceBuilder.Common.AuditingStatuses auditingStatus)
        {
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                // Each thread gets the same new auditing status. The integer value of the enum is
                // bound once, outside the loop.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_Photo_UpdateAuditingStatus", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@ThreadID", SqlDbType.Int);
                myCommand.Parameters.Add("@AuditingStatus", SqlDbType.Int).Value = (int)auditingStatus;

                myConnection.Open();
                // Each ID is updated in its own call on a shared connection, with no transaction.
                // A failure partway leaves the earlier IDs already changed.
                foreach (int threadID in threadIDs)
                {
                    myCommand.Parameters["@ThreadID"].Value = threadID;
                    myCommand.ExecuteNonQuery();
                }
                myConnection.Close();
            }
        }

        /// <summary>
        /// 批量设置贴子隐私设置
        /// </summary>
        /// <param name="threadIDs">贴子ID</param>
        /// <param name="privacyStatus">隐私状态</param>
        public override void UpdateThreadPrivacyStatus(List<int> threadIDs, SpaceBuilder.Common.PrivacyStatuses privacyStatus)
        {
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                // Every ID in the list gets the same privacy status in its own procedure call on
                // one connection. An empty list makes no calls.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_Photo_UpdatePrivacyStatus", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@ThreadID", SqlDbType.Int);
                myCommand.Parameters.Add("@PrivacyStatus", SqlDbType.Int).Value = (int)privacyStatus;

                myConnection.Open();
                // As with the auditing update, there is no transaction. If a call throws partway
                // through, the threads before it keep their new privacy status.
                foreach (int threadID in threadIDs)
                {
                    myCommand.Parameters["@ThreadID"].Value = threadID;
                    myCommand.ExecuteNonQuery();
                }
                myConnection.Close();
            }
        }

        /// <summary>
        /// 批量设置贴子分类
        /// </summary>
        /// <param name="threadIDs">贴子ID</param>
        /// <param name="siteCategoryID">贴子分类</param>
        public override void UpdatePhotosSiteCategory(List<int> threadIDs, int siteCategoryID)
        {
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                // Moves every listed thread into one site category, one procedure call per ID.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_Photo_UpdateSiteCategory", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@ThreadID", SqlDbType.Int);
                // The target site category is bound once and reused for every thread in the list.
                myCommand.Parameters.Add("@SiteCategoryID", SqlDbType.Int).Value = siteCategoryID;

                myConnection.Open();
                foreach (int threadID in threadIDs)
                {
                    myCommand.Parameters["@ThreadID"].Value = threadID;
                    myCommand.ExecuteNonQuery();
                }
                myConnection.Close();
            }
        }

        /// <summary>
        /// 批量设置贴子用户目录ID
        /// </summary>
        /// <param name="threadIDs">贴子ID</param>
        /// <param name="userCategoryID">用户目录ID</param>
        public override void UpdatePhotosUserCategory(List<int> threadIDs, int userCategoryID)
        {
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                // Moves every listed thread into one of the owner's own categories, one procedure
                // call per ID.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_Photo_UpdateUserCategory", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@ThreadID", SqlDbType.Int);
                // The user category also decides privacy in the listings, because those join on
                // UserCategoryID to read C.PrivacyStatus. Moving a photo therefore can change who
                // sees it.
                myCommand.Parameters.Add("@UserCategoryID", SqlDbType.Int).Value = userCategoryID;

                myConnection.Open();
                foreach (int threadID in threadIDs)
                {
                    myCommand.Parameters["@ThreadID"].Value = threadID;
                    myCommand.ExecuteNonQuery();
                }
                myConnection.Close();
            }
        }

        ///<summary>
        /// 设置贴子是否置顶
        ///</summary>
        /// <param name="threadIDs">贴子ID</param>
        /// <param name="specialOrder">置顶值</param>
        public override void SetSticky(List<int> threadIDs, int specialOrder)
        {
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                // Sets one SpecialOrder value for all listed threads. The StickyAndMostRecent sort
                // ranks a higher value first, so raising it pins threads nearer the top.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_Photo_SetSticky", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@ThreadID", SqlDbType.Int);
                // A single value is bound for the whole batch. Giving different threads different
                // orders takes separate calls.
                myCommand.Parameters.Add("@SpecialOrder", SqlDbType.Int).Value = specialOrder;

                myConnection.Open();
                foreach (int threadID in threadIDs)
                {
                    myCommand.Parameters["@ThreadID"].Value = threadID;
                    myCommand.ExecuteNonQuery();
                }
                myConnection.Close();
            }
        }

        ///<summary>
        /// 设置贴子是否最精华
        ///</summary>
        /// <param name="threadIDs">贴子ID</param>
        /// <param name="isEssential">是否最精华</param>
        public override void SetEssential(List<int> threadIDs, bool isEssential)
        {
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_Photo_SetEssential", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@ThreadID", SqlDbType.Int);
                // Both branches bind the same value as isEssential itself, so the result is the
                // same as assigning isEssential directly.
                if (isEssential)
                    myCommand.Parameters.Add("@IsEssential", SqlDbType.Bit).Value = true;
                else
                    myCommand.Parameters.Add("@IsEssential", SqlDbType.Bit).Value = false;

                // One connection serves every ID in the batch. Each thread is changed by its own
                // call, with no transaction around them.
                myConnection.Open();
                foreach (int threadID in threadIDs)
                {
                    myCommand.Parameters["@ThreadID"].Value = threadID;
                    myCommand.ExecuteNonQuery();
                }
                myConnection.Close();
            }
        }
        #endregion

        #region 取得信息

        /// <summary>
        /// 取得图片贴
        /// </summary>
        /// <param name="threadID">图片贴的ID</param>
        /// <returns>图片贴实体</returns>
        public override PhotoThread GetPhoto(int threadID)
        {
            using (SqlConnection myConnection = this.GetReadOnlyConnection())
            {
                // The same procedure also backs GetThreadBody, which reads only the Body column
                // from the row it returns.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_Photo_Get", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;

                myCommand.Parameters.Add("@ThreadID", SqlDbType.Int).Value = threadID;

                // Stays null when no thread has that ID.
                PhotoThread photoThread = null;
                myConnection.Open();
                // The reader runs without CloseConnection. The explicit Close after the block
                // closes the connection, and the using block covers the case of an exception.
                using (SqlDataReader dr = myCommand.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        // The row goes through the base-class populate helper with its second
                        // argument set to true.
                        photoThread = PopulatePhotoFromIDataReader(dr, true);
                    }
                }
                myConnection.Close();

                return photoThread;
            }
        }

        /// <summary>
        /// 获得指定用户的所有贴子ID
        /// </summary>
        /// <param name="ownerUserID">拥有者用户ID</param>
        public override List<int> GetThreadIDs(int ownerUserID)
        {
            using (SqlConnection myConnection = this.GetReadOnlyConnection())
            {
                // All thread IDs of one owner, unpaged and in whatever order the procedure returns
                // them.
                using (SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_PhotoIDs_GetByOwnerID", myConnection))
                {
                    myCommand.CommandType = CommandType.StoredProcedure;

                    myCommand.Parameters.Add("@OwnerUserID", SqlDbType.Int).Value = ownerUserID;

                    List<int> threadIDList = new List<int>();
                    myConnection.Open();
                    using (SqlDataReader dr = myCommand.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (dr.Read())
                        {
                            // The column must be named ThreadID in the result set. Reading a
                            // missing column by name throws.
                            threadIDList.Add(System.Convert.ToInt32(dr["ThreadID"]));
                        }
                        dr.Close();
                    }
                    myConnection.Close();

                    // An owner with no photos gives an empty list, not null.
                    return threadIDList;
                }
            }
        }

        /// <summary>
        /// 返回包含多个图片贴的贴子ID的块式分页实现
        /// </summary>
        /// <param name="sortBy">特定的排序方式</param>
        /// <param name="categoryID">站点分类ID</param>
        /// <param name="tagName">标签名称</param>
        /// <param name="maxRecords">返回记录条数</param>
        /// <param name="privacyStatusForDisplay">显示的图片的隐私状态范围</param>
        /// <param name="auditingStatusForDisplay">显示的图片的审核状态范围</param>
        /// <returns>图片贴的贴子ID</returns>
        public override BlockPagingID GetPhotoIDsSortBy(PhotoSortBy sortBy, int? categoryID, string tagName, int maxRecords, PrivacyStatusesForDisplay? privacyStatusForDisplay, AuditingStatusesForDisplay? auditingStatusForDisplay)
        {
            // Returns up to maxRecords photo IDs across all owners, optionally narrowed by site
            // category and its descendants, one tag name, privacy and auditing range, then sorted
            // by one of the PhotoSortBy orders.
            using (SqlConnection myConnection = this.GetReadOnlyConnection())
            {
                using (SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_common_GetPagingRecordsWithNotIn", myConnection))
                {
                    myCommand.CommandType = CommandType.StoredProcedure;

                    StringBuilder fromClause = new StringBuilder();
                    // The alias T is fixed here, and the joins and filters added below refer to
                    // it.
                    fromClause.AppendFormat("{0}.spb_Photos T with (nolock) ", this.databaseOwner);

                    StringBuilder whereClause = new StringBuilder();

                    // A null privacy range means no category join and no privacy filter, so every
                    // privacy level is included.
                    if (privacyStatusForDisplay != null)
                    {
                        // The privacy filter tests the user category's PrivacyStatus and not the
                        // photo's own field. This join is needed so the C alias exists when that
                        // condition is added below.
                        fromClause.Append(" inner join spb_PhotoUserCategories C with (nolock) on T.UserCategoryID = C.CategoryID");

                        // There is no default case. A display value not listed still adds the join
                        // but contributes no condition.
                        switch (privacyStatusForDisplay)
                        {
                            case PrivacyStatusesForDisplay.Privacy:
                            case PrivacyStatusesForDisplay.NeedPassword:
                            case PrivacyStatusesForDisplay.OnlyFriend:
                            case PrivacyStatusesForDisplay.Public:
                                // An exact-match display value writes its own integer into the
                                // filter. For example, a value of 2 gives " and C.PrivacyStatus=2
                                // ".
                                whereClause.AppendFormat(" and C.PrivacyStatus={0} ", (int)privacyStatusForDisplay);
                                break;
                            case PrivacyStatusesForDisplay.NeedPassword_GreaterThanOrEqual:
                            case PrivacyStatusesForDisplay.OnlyFriend_GreaterThanOrEqual:
                                // The "greater than" display modes compare strictly against the
                                // enum's own integer value. They rely on the numeric order of the
                                // privacy statuses.
                                whereClause.AppendFormat(" and C.PrivacyStatus > {0} ", (int)privacyStatusForDisplay);
                                break;
                        }
                    }

                    // A null category, zero or a negative ID skips the category filter completely.
                    if (categoryID != null && categoryID.Value > 0)
                    {
                        // Expands the chosen category into itself plus all of its descendants, so
                        // a parent category also matches photos filed under its children. For
                        // example, category 5 with children 7 and 9 gives "5,7,9".
                        List<SiteCategory> allChildSiteCategories = SiteCategories.Instance(ApplicationIDs.Instance().Photo()).GetAllChilds(categoryID.Value, false);

                        StringBuilder siteCategories = new System.Text.StringBuilder();
                        // The requested category always comes first, so the IN list is never empty
                        // even when the category has no children.
                        siteCategories.Append(categoryID.Value);
                        if (allChildSiteCategories != null && allChildSiteCategories.Count > 0)
                        {
                            foreach (SiteCategory s in allChildSiteCategories)
                            {
                                // Each descendant ID is appended with a leading comma after the
                                // root. A category with no children gives just "5", and the IN
                                // list stays valid.
                                siteCategories.AppendFormat(",{0}", s.CategoryID);
                            }
                        }
                        // The whole ID list is inlined into an IN clause. Its length grows with
                        // the number of descendants and counts toward the 4000-character WHERE
                        // parameter.
                        whereClause.AppendFormat(" and T.SiteCategoryID in ({0}) ", siteCategories.ToString());
                    }

                    // A null or empty tag name leaves out both the tag join and the tag condition.
                    if (!string.IsNullOrEmpty(tagName))
                    {
                        // The tag name is stripped and then quote-doubled before it is placed
                        // inside the N'...' literal, because it is inserted into the SQL text
                        // rather than passed as a parameter.
                        tagName = SpaceBuilder.Utils.StringUtils.StripSQLInjection(tagName);
                        // The tag join is an inner join on the item ID, so only photos with at
                        // least one row in the photo-tag table can match.
                        fromClause.AppendFormat("  join {0}.spb_PhotosInUserTags IIUT with (nolock) on IIUT.ItemID = T.ThreadID ", this.databaseOwner);
                        whereClause.AppendFormat(" and IIUT.TagName = N'{0}' ", EscapeSqlLiteral(tagName));
                    }

                    // A null auditing range adds no condition, so every auditing state is listed.
                    if (auditingStatusForDisplay != null)
                    {
                        switch (auditingStatusForDisplay)
                        {
                            case AuditingStatusesForDisplay.Rejected:
                            case AuditingStatusesForDisplay.Waiting:
                            case AuditingStatusesForDisplay.Again:
                            case AuditingStatusesForDisplay.Approved:
                                // An exact match on the photo's own AuditingStatus column. For
                                // example, a display value of 40 gives " and T.AuditingStatus=40
                                // ".
                                whereClause.AppendFormat(" and T.AuditingStatus={0} ", (int)auditingStatusForDisplay);
                                break;
                            case AuditingStatusesForDisplay.WaitingOrApproved:
                            case AuditingStatusesForDisplay.AgainOrApproved:
                                // The combined display modes use a strict greater-than on the
                                // enum's integer value. They depend on the numeric ordering of the
                                // auditing statuses.
                                whereClause.AppendFormat(" and T.AuditingStatus > {0} ", (int)auditingStatusForDisplay);
                                break;
                        }
                    }

                    string orderByClause;
                    // Every sort is descending, and the default sends any unknown value to the
                    // newest-first order.
                    switch (sortBy)
                    {
                        case PhotoSortBy.StickyAndMostRecent:
                            // Pinned threads come first by SpecialOrder. Ties, and all unpinned
                            // threads, follow in descending ThreadID order.
                            orderByClause = "T.SpecialOrder desc, T.ThreadID desc";
                            break;

                        case PhotoSortBy.TotalReplies:
                            // The TotalReplies option sorts on the photo's CommentCount column.
                            orderByClause = "T.CommentCount desc";
                            break;

                        case PhotoSortBy.TotalViews:
                            orderByClause = "T.HitTimes desc";
                            break;

                        case PhotoSortBy.RatingSum:
                            // RatingSum sorts on the stored TotalRatings column, which is not
                            // computed from the ratings table in this query.
                            orderByClause = "T.TotalRatings desc";
                            break;

                        case PhotoSortBy.MostRecent:
                        default:
                            // A larger ThreadID counts as newer here, so newest-first is simply a
                            // descending ID order.
                            orderByClause = "T.ThreadID desc";
                            break;
                    }

                    // Strips the five-character " and " prefix from the first filter fragment. Any
                    // new fragment must start with " and " the same way, or the text removed here
                    // will cut into the condition itself.
                    if (whereClause.Length > 0)
                        whereClause.Remove(0, 5);

                    // Always requests the first block, with page size equal to the cap, so this
                    // returns at most maxRecords thread IDs and no total count.
                    myCommand.Parameters.Add("@PageIndex", SqlDbType.Int).Value = 0;
                    myCommand.Parameters.Add("@PageSize", SqlDbType.Int).Value = maxRecords;
                    // The FROM text, with its optional category and tag joins, must fit in the
                    // 1024-character VarChar parameter.
                    myCommand.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromClause.ToString();
                    // The select field and unique field are both the bare ThreadID column, which
                    // the result set must carry under that name.
                    myCommand.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "ThreadID";
                    myCommand.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = whereClause.ToString();
                    myCommand.Parameters.Add("@OrderByClause", SqlDbType.VarChar, 256).Value = orderByClause;
                    myCommand.Parameters.Add("@UniqueField", SqlDbType.VarChar, 512).Value = "ThreadID";
                    // No total count is requested, so this method builds a BlockPagingID without
                    // one.
                    myCommand.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = false;
                    myCommand.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                    myCommand.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                    List<int> threadIDList = new List<int>();
                    myConnection.Open();
                    using (SqlDataReader dr = myCommand.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (dr.Read())
                        {
                            // IDs are added in the order the procedure returns them. Unlike the
                            // other paging procedure, this one gives no reverse flag to undo.
                            threadIDList.Add(Convert.ToInt32(dr["ThreadID"]));
                        }
                        dr.Close();
                    }
                    myConnection.Close();

                    return new SpaceBuilder.Common.BlockPagingID(threadIDList);
                }
            }
        }

        /// <summary>
        /// 返回包含多个图片贴的贴子ID的块式分页实现
        /// </summary>
        /// <param name="maxRecords">池个数</param>
        /// <param name="pageSize">返回记录条数</param>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="auditingStatusForDisplay">显示的图片的审核状态范围</param>
        /// <param name="ownerUserID">图片拥有者，为0时返回所有用户的图片</param>
        /// <param name="subjectKeywords">标题关键词</param>
        /// <returns>图片贴的贴子ID</returns>
        public override BlockPagingID GetPhotoIDsForAdmin(int maxRecords, int pageSize, int pageIndex, AuditingStatusesForDisplay? auditingStatusForDisplay, int ownerUserID, string subjectKeywords)
        {
            // This admin query reads from the writable connection, so it sees changes that have
            // just been written.
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                // This paging procedure takes a sort field, a direction flag and a page index. It
                // returns the total count and a reverse flag through output parameters.
                using (SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_Common_GetPagingRecords", myConnection))
                {
                    myCommand.CommandType = CommandType.StoredProcedure;

                    StringBuilder fromClause = new StringBuilder();
                    // The admin listing reads only the photos table. It has no privacy or category
                    // join, so photos at every privacy level can be listed.
                    fromClause.AppendFormat("{0}.spb_Photos T with (nolock)", this.databaseOwner);

                    StringBuilder whereClause = new StringBuilder();
                    // An owner of zero or less means no owner filter, so photos from every user
                    // are listed.
                    if (ownerUserID > 0)
                        whereClause.AppendFormat(" and T.OwnerUserID = {0} ", ownerUserID);

                    if (auditingStatusForDisplay != null)
                    {
                        switch (auditingStatusForDisplay)
                        {
                            case AuditingStatusesForDisplay.Rejected:
                            case AuditingStatusesForDisplay.Waiting:
                            case AuditingStatusesForDisplay.Again:
                            case AuditingStatusesForDisplay.Approved:
                                // The column is written without the T alias. This works because
                                // the FROM clause here holds only the one table.
                                whereClause.AppendFormat(" and AuditingStatus={0} ", (int)auditingStatusForDisplay);
                                break;
                            case AuditingStatusesForDisplay.WaitingOrApproved:
                            case AuditingStatusesForDisplay.AgainOrApproved:
                                whereClause.AppendFormat(" and AuditingStatus > {0} ", (int)auditingStatusForDisplay);
                                break;
                        }
                    }

                    if (!string.IsNullOrEmpty(subjectKeywords))
                    {
                        // The keyword is cleaned by the shared utility first and only then
                        // quote-doubled as it is placed in the SQL text.
                        subjectKeywords = SpaceBuilder.Utils.StringUtils.StripSQLInjection(subjectKeywords);
                        // The keyword goes inside a LIKE pattern as literal text. Quote-doubling
                        // keeps it within the string, but % and _ typed by the user still act as
                        // wildcards.
                        whereClause.AppendFormat(" and T.Subject like '%{0}%' ", EscapeSqlLiteral(subjectKeywords));
                    }

                    // Drops the leading " and " of the first appended condition. This depends on
                    // every fragment above beginning with exactly five characters of " and ".
                    if (whereClause.Length > 0)
                        whereClause.Remove(0, 5);

                    // Callers pass a page number that starts at one, while the procedure takes an
                    // index that starts at zero. Page 1 is sent as 0, page 3 as 2.
                    myCommand.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex - 1;
                    myCommand.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                    myCommand.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromClause.ToString();
                    // The select and sort field both use the aliased T.ThreadID, while the reader
                    // below gets the column by its bare name, ThreadID.
                    myCommand.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "T.ThreadID";
                    myCommand.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = whereClause.ToString();
                    myCommand.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "T.ThreadID";
                    // Rows are sorted by ThreadID, largest first, so newer photos come first.
                    myCommand.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;
                    // A total count is requested here, and the admin pager uses it to work out the
                    // number of pages.
                    myCommand.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                    // maxRecords caps how many rows the procedure looks at in all, while pageSize
                    // sets how many come back for this page.
                    myCommand.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                    myCommand.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                    myCommand.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                    List<int> threadIDList = new List<int>();
                    myConnection.Open();
                    using (SqlDataReader dr = myCommand.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (dr.Read())
                        {
                            threadIDList.Add(Convert.ToInt32(dr["ThreadID"]));
                        }
                        dr.Close();
                    }

                    // Output parameters are only filled once the reader is closed. That is why
                    // these two values are read after the using block and not inside the read
                    // loop.
                    int totalRecords = Convert.ToInt32(myCommand.Parameters["@TotalRecords"].Value);
                    bool reverseOrder = Convert.ToBoolean(myCommand.Parameters["@ReverseOrder"].Value);
                    myConnection.Close();

                    // The paging procedure can report that it read the rows in the opposite
                    // direction. Reversing here restores the descending ThreadID order the caller
                    // expects. The output parameter can only be read after the reader is closed,
                    // so this check comes after the read loop.
                    if (reverseOrder)
                        threadIDList.Reverse();

                    // The total is stored with the IDs so callers can show paging across every
                    // matching photo and not only this page.
                    return new SpaceBuilder.Common.BlockPagingID(threadIDList, totalRecords);
                }
            }
        }

        /// <summary>
        /// 返回包含多个图片贴的贴子ID的块式分页实现
        /// </summary>
        /// <param name="ownerUserID">图片拥有者</param>
        /// <param name="taggedUserID">被标记的用户ID</param>
        /// <param name="tagName">标签名称</param>
        /// <param name="userCategoryID">用户分类ID</param>
        /// <param name="privacyStatusForDisplay">显示的图片的隐私状态范围</param>
        /// <param name="auditingStatusForDisplay">显示的图片的审核状态范围</param>
        /// <param name="readFromWriteDB">是否从可写数据中读取</param>
        /// <param name="maxRecords">返回记录条数</param>
        /// <param name="pageSize">池个数</param>
        /// <param name="pageIndex">当前页码</param>
        /// <returns>图片贴的贴子ID</returns>
        public override BlockPagingID GetPhotoIDs(int ownerUserID, int? taggedUserID, string tagName, int? userCategoryID, PrivacyStatusesForDisplay? privacyStatusForDisplay, AuditingStatusesForDisplay? auditingStatusForDisplay, bool readFromWriteDB, int maxRecords, int pageSize, int pageIndex)
        {
            // readFromWriteDB picks the writable database, so results that were just written are
            // visible. Otherwise the read-only connection is used.
            using (SqlConnection myConnection = readFromWriteDB == true ? this.GetWritableConnection() : this.GetReadOnlyConnection())
            {
                // The connection choice above and the paging pattern are shared with the admin
                // listing. This listing adds tagged-user, tag, privacy and user-category filters.
                using (SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_Common_GetPagingRecords", myConnection))
                {
                    myCommand.CommandType = CommandType.StoredProcedure;

                    StringBuilder fromClause = new StringBuilder();
                    fromClause.AppendFormat("{0}.spb_Photos T with (nolock)", this.databaseOwner);

                    StringBuilder whereClause = new StringBuilder();
                    // Zero or a negative owner lists photos from every owner. Tag lookup below
                    // also changes with this value.
                    if (ownerUserID > 0)
                        whereClause.AppendFormat(" and T.OwnerUserID = {0} ", ownerUserID);

                    // A null, zero or negative tagged user adds no condition.
                    if (taggedUserID != null && taggedUserID > 0)
                    {
                        // The subquery keeps only threads in which that user has been tagged. Both
                        // numbers are integers formatted into the text, together with the owner
                        // prefix.
                        whereClause.AppendFormat(" and T.ThreadID in (select TUIP.ThreadID from {0}.spb_TagUsersInPhotos TUIP where TUIP.UserID={1}) ", this.databaseOwner, taggedUserID);
                    }

                    if (privacyStatusForDisplay != null)
                    {
                        // Joins the owner's user category, because the privacy condition below
                        // reads C.PrivacyStatus and not a column of the photo itself.
                        fromClause.Append(" inner join spb_PhotoUserCategories C with (nolock) on T.UserCategoryID = C.CategoryID");

                        // As in GetPhotoIDsSortBy, there is no default. A display value not listed
                        // adds the join and no condition.
                        switch (privacyStatusForDisplay)
                        {
                            case PrivacyStatusesForDisplay.Privacy:
                            case PrivacyStatusesForDisplay.NeedPassword:
                            case PrivacyStatusesForDisplay.OnlyFriend:
                            case PrivacyStatusesForDisplay.Public:
                                whereClause.AppendFormat(" and C.PrivacyStatus={0} ", (int)privacyStatusForDisplay);
                                break;
                            case PrivacyStatusesForDisplay.NeedPassword_GreaterThanOrEqual:
                            case PrivacyStatusesForDisplay.OnlyFriend_GreaterThanOrEqual:
                                whereClause.AppendFormat(" and C.PrivacyStatus > {0} ", (int)privacyStatusForDisplay);
                                break;
                        }
                    }

                    if (auditingStatusForDisplay != null)
                    {
                        switch (auditingStatusForDisplay)
                        {
                            case AuditingStatusesForDisplay.Rejected:
                            case AuditingStatusesForDisplay.Waiting:
                            case AuditingStatusesForDisplay.Again:
                            case AuditingStatusesForDisplay.Approved:
                                // This filter compares the photo's own AuditingStatus, while
                                // privacy above is read from the joined category.
                                whereClause.AppendFormat(" and T.AuditingStatus={0} ", (int)auditingStatusForDisplay);
                                break;
                            case AuditingStatusesForDisplay.WaitingOrApproved:
                            case AuditingStatusesForDisplay.AgainOrApproved:
                                whereClause.AppendFormat(" and T.AuditingStatus > {0} ", (int)auditingStatusForDisplay);
                                break;
                        }
                    }

                    if (!string.IsNullOrEmpty(tagName))
                    {
                        tagName = SpaceBuilder.Utils.StringUtils.StripSQLInjection(tagName);
                        // With an owner given, the tag is first looked up among that owner's tags.
                        // A missing tag short-circuits to an empty result without querying, and
                        // the stored tag name is used in the filter.
                        if (ownerUserID > 0)
                        {
                            // The lookup goes through the tag manager for photo tags, using the
                            // owner's ID and the cleaned tag name.
                            UserTagManager userTagManager = UserTagManager.Instance(UserTagItemKeys.Instance().Photo());
                            UserTag userTag = userTagManager.GetUserTag(tagName, ownerUserID, false);
                            if (userTag == null)
                                return new BlockPagingID(new List<int>());

                            fromClause.AppendFormat("  join {0}.spb_PhotosInUserTags IIUT with (nolock) on IIUT.ItemID = T.ThreadID ", this.databaseOwner);
                            // The filter uses the tag name as stored on the UserTag, not the text
                            // typed by the caller. Quote-doubling is still applied to it.
                            whereClause.AppendFormat(" and IIUT.TagName = N'{0}' ", EscapeSqlLiteral(userTag.TagName));
                        }
                        else
                        {
                            // Without an owner there is no tag lookup. The cleaned and
                            // quote-doubled input is matched against tag names of all owners.
                            fromClause.AppendFormat("  join {0}.spb_PhotosInUserTags IIUT with (nolock) on IIUT.ItemID = T.ThreadID", this.databaseOwner);
                            whereClause.AppendFormat(" and IIUT.TagName = N'{0}' ", EscapeSqlLiteral(tagName));

                        }
                    }
                    // A null, zero or negative user category adds no condition.
                    if (userCategoryID != null && userCategoryID.Value > 0)
                    {
                        // Filters on the photo's own user-category column. The privacy join above
                        // uses that same column to reach C.
                        whereClause.AppendFormat(" and T.UserCategoryID={0} ", userCategoryID.Value);
                    }

                    // Removes the leading " and " from the first condition. All fragments in this
                    // method, including the tagged-user subquery, start with " and " so that this
                    // cut stays correct.
                    if (whereClause.Length > 0)
                        whereClause.Remove(0, 5);

                    // Turns the one-based page number into the zero-based index the procedure
                    // expects. For example, pageIndex 2 is sent as 1.
                    myCommand.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex - 1;
                    myCommand.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                    myCommand.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromClause.ToString();
                    myCommand.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "T.ThreadID";
                    myCommand.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = whereClause.ToString();
                    myCommand.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "T.ThreadID";
                    // Descending on ThreadID, so the first page holds the newest matching photos.
                    myCommand.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;
                    myCommand.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                    // maxRecords limits how many matching rows the procedure takes into account,
                    // and pageSize sets how many come back for each page.
                    myCommand.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                    myCommand.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                    myCommand.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                    List<int> threadIDList = new List<int>();
                    myConnection.Open();
                    using (SqlDataReader dr = myCommand.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (dr.Read())
                        {
                            threadIDList.Add(Convert.ToInt32(dr["ThreadID"]));
                        }
                        dr.Close();
                    }

                    // The total count and the reverse flag are read after the reader has closed,
                    // which is when output parameter values become available.
                    int totalRecords = Convert.ToInt32(myCommand.Parameters["@TotalRecords"].Value);
                    bool reverseOrder = Convert.ToBoolean(myCommand.Parameters["@ReverseOrder"].Value);
                    myConnection.Close();

                    // Restores the requested descending order when the procedure reports that it
                    // fetched the page in reverse. For example, IDs 11,12,13 become 13,12,11.
                    if (reverseOrder)
                        threadIDList.Reverse();

                    // The early return for a missing tag builds its result without a total. This
                    // normal path always includes the total count.
                    return new SpaceBuilder.Common.BlockPagingID(threadIDList, totalRecords);
                }
            }
        }
        #endregion

        #region 特定属性方法

        /// <summary>
        /// 返回图片贴的内容（Body）
        /// </summary>
        /// <param name="threadID">贴子ID</param>
        /// <returns>string Body</returns>
        public override string GetThreadBody(int threadID)
        {
            using (SqlConnection myConnection = this.GetReadOnlyConnection())
            {
                // Reuses the full photo fetch procedure but keeps only the Body column. The rest
                // of the row is read and thrown away.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_Photo_Get", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;

                myCommand.Parameters.Add("@ThreadID", SqlDbType.Int).Value = threadID;

                // Null means no thread matched. Convert.ToString turns a database NULL body into
                // an empty string, so the two cases can be told apart.
                string body = null;
                myConnection.Open();
                // The reader is opened without CloseConnection. The explicit Close below ends the
                // connection on success, and the using block covers exceptions.
                using (SqlDataReader dr = myCommand.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        body = System.Convert.ToString(dr["Body"]);
                    }
                }
                myConnection.Close();

                return body;
            }
        }
        #endregion

        #endregion

        #region 图片贴评论

        #region 创建

        /// <summary>
        /// 创建图片贴评论
        /// </summary>
        /// <param name="comment">评论实体</param>
        public override void CreateComment(PhotoComment comment)
        {
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                // Comments use a create and update procedure of their own. Only the Create path
                // has a method in this class.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_PhotoComment_CreateUpdate", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;

                myCommand.Parameters.Add("@Action", SqlDbType.Int).Value = (int)SpaceBuilder.Common.DataProviderAction.Create;
                // The statistics flag is set to true on comment creation, as on photo create and
                // update.
                myCommand.Parameters.Add("@UpdateSectionStatistics", SqlDbType.Bit).Value = true;

                // primary key ID of this table...
                myCommand.Parameters.Add("@PostID", SqlDbType.Int).Direction = ParameterDirection.Output;

                // bind params
                myCommand.Parameters.Add("@ThreadID", SqlDbType.Int).Value = comment.ThreadID;
                // ParentID links a reply to an earlier comment on the same thread and is passed
                // through as given.
                myCommand.Parameters.Add("@ParentID", SqlDbType.Int).Value = comment.ParentID;
                // OwnerUserID is stored on each comment, and GetPhotoCommentIDs filters on that
                // column. UserID holds the ID of the commenter.
                myCommand.Parameters.Add("@OwnerUserID", SqlDbType.Int).Value = comment.OwnerUserID;
                myCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = comment.UserID;
                // The author name here can hold 64 characters, while the photo's author parameter
                // holds 256.
                myCommand.Parameters.Add("@Author", SqlDbType.NVarChar, 64).Value = comment.Author;
                myCommand.Parameters.Add("@Body", SqlDbType.NText).Value = comment.Body;
                myCommand.Parameters.Add("@AuditingStatus", SqlDbType.Int).Value = (int)comment.AuditingStatus;
                myCommand.Parameters.Add("@UserHostAddress", SqlDbType.NVarChar, 64).Value = comment.UserHostAddress;
                // Both an approval flag and an auditing status are stored. The comment listings
                // can filter on either of them.
                myCommand.Parameters.Add("@IsApproved", SqlDbType.Bit).Value = comment.IsApproved;

                // Extended comment properties go as a serialized names and values pair, as for
                // albums and photos.
                SerializerData serializerData = comment.GetSerializerData();
                myCommand.Parameters.Add("@PropertyNames", SqlDbType.NText).Value = serializerData.Keys;
                myCommand.Parameters.Add("@PropertyValues", SqlDbType.NText).Value = serializerData.Values;

                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();

                // The post date and the new PostID are set after the command runs. Any conversion
                // failure is swallowed, which leaves PostID at its previous value.
                try
                {
                    comment.PostDate = DateTime.Now;
                    comment.PostID = Convert.ToInt32(myCommand.Parameters["@PostID"].Value);
                }
                catch { }
            }

        }
        #endregion

        #region 删除

        /// <summary>
        /// 删除图片贴评论
        /// </summary>
        /// <param name="postID">评论ID</param>
        public override void DeleteComment(int postID)
        {
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                // Removes one comment by its PostID. Any counter changes are left to the
                // procedure.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_PhotoComment_Delete", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@PostID", SqlDbType.Int).Value = postID;
                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();

            }
        }
        #endregion

        #region 其它

        /// <summary>
        /// 审核图片贴评论
        /// </summary>
        /// <param name="postIDs">评论ID</param>
        /// <param name="isApproved">true 通过 false 不通过</param>
        public override void ApproveComments(List<int> postIDs, bool isApproved)
        {
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                // The same approval value goes to every listed comment, in one procedure call per
                // comment.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_PhotoComment_Approve", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                // Both parameters are added without values, and the loop fills them in before each
                // call.
                myCommand.Parameters.Add("@PostID", SqlDbType.Int);
                myCommand.Parameters.Add("@IsApproved", SqlDbType.Bit);

                myConnection.Open();
                foreach (int postID in postIDs)
                {
                    myCommand.Parameters["@PostID"].Value = postID;
                    // The approval flag is set again in each pass even though it never changes.
                    // The result is the same as setting it once.
                    myCommand.Parameters["@IsApproved"].Value = isApproved;
                    myCommand.ExecuteNonQuery();
                }
                myConnection.Close();

            }
        }

        /// <summary>
        /// 批量设置评论审核状态
        /// </summary>
        /// <param name="postIDs">评论ID</param>
        /// <param name="auditingStatus">审核状态</param>
        public override void UpdateCommentAuditingStatus(List<int> postIDs, SpaceBuilder.Common.AuditingStatuses auditingStatus)
        {
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                // Every listed comment gets the same auditing status, one call per comment on a
                // single connection with no transaction.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_PhotoComment_UpdateAuditingStatus", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@PostID", SqlDbType.Int);
                myCommand.Parameters.Add("@AuditingStatus", SqlDbType.Int).Value = (int)auditingStatus;

                myConnection.Open();
                // An empty list opens and closes the connection without running anything.
                foreach (int postID in postIDs)
                {
                    myCommand.Parameters["@PostID"].Value = postID;
                    myCommand.ExecuteNonQuery();
                }
                myConnection.Close();
            }
        }

        #endregion

        #region 取得信息

        /// <summary>
        /// 取得图片贴评论
        /// </summary>
        /// <param name="postID">实体主键</param>
        /// <returns>PhotoComment</returns>
        public override PhotoComment GetComment(int postID)
        {
            using (SqlConnection myConnection = this.GetReadOnlyConnection())
            {
                // Fetches one comment and maps it with the base-class comment helper.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_PhotoComment_Get", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;

                myCommand.Parameters.Add("@PostID", SqlDbType.Int).Value = postID;

                PhotoComment photoComment = null;
                myConnection.Open();
                // SingleRow asks the provider to return at most one row, and CloseConnection shuts
                // the connection when the reader is disposed.
                using (SqlDataReader dr = myCommand.ExecuteReader(CommandBehavior.SingleRow | CommandBehavior.CloseConnection))
                {
                    // With no matching comment the method returns null.
                    if (dr.Read())
                        photoComment = PopulatePhotoCommentFromIDataReader(dr);
                    dr.Close();
                }

                myConnection.Close();

                return photoComment;
            }
        }

        /// <summary>
        /// 返回图片贴评论列表
        /// </summary>
        /// <param name="auditingStatusForDisplay">显示的评论的审核状态范围</param>
        /// <param name="maxRecords">返回记录条数</param>
        /// <param name="pageSize">池个数</param>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="threadID">贴子ID</param>
        /// <returns>BlockPagingID</returns>
        public override BlockPagingID GetPhotoCommentIDsOfThread(SpaceBuilder.Common.AuditingStatusesForDisplay auditingStatusForDisplay, int maxRecords, int pageSize, int pageIndex, int threadID)
        {
            // Lists the comment IDs of one thread, newest first, with an auditing filter and a
            // total count.
            using (SqlConnection myConnection = this.GetReadOnlyConnection())
            {
                using (SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_Common_GetPagingRecords", myConnection))
                {
                    myCommand.CommandType = CommandType.StoredProcedure;

                    StringBuilder fromClause = new StringBuilder();
                    // The alias C refers to the comments table. Unlike the photo listings, where C
                    // is the user-category join, this method has no join.
                    fromClause.AppendFormat("{0}.spb_PhotoComments C with (nolock)", this.databaseOwner);

                    // The thread condition is always present, so unlike the other methods there is
                    // no leading " and " to strip.
                    string whereClause = string.Format(" C.ThreadID = {0} ", threadID);

                    // The auditing range here cannot be null. Display values not listed in the
                    // switch leave only the thread condition.
                    switch (auditingStatusForDisplay)
                    {
                        case AuditingStatusesForDisplay.Rejected:
                        case AuditingStatusesForDisplay.Waiting:
                        case AuditingStatusesForDisplay.Again:
                        case AuditingStatusesForDisplay.Approved:
                            // Each branch appends a fragment with its own leading " and ". Because
                            // the thread condition always comes first, the text is never left
                            // starting with " and ".
                            whereClause += string.Format(" and C.AuditingStatus={0} ", (int)auditingStatusForDisplay);
                            break;
                        case AuditingStatusesForDisplay.WaitingOrApproved:
                        case AuditingStatusesForDisplay.AgainOrApproved:
                            // The range modes match any auditing status numerically above the
                            // enum's own value, so the status values must stay in ascending order.
                            whereClause += string.Format(" and C.AuditingStatus > {0} ", (int)auditingStatusForDisplay);
                            break;
                    }

                    // Sends the one-based page number as a zero-based index, so page 1 is sent as
                    // 0.
                    myCommand.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex - 1;
                    myCommand.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                    myCommand.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromClause.ToString();
                    // PostID is both the selected column and the sort field, so pages come in
                    // descending PostID order.
                    myCommand.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "C.PostID";
                    myCommand.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = whereClause;
                    myCommand.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "C.PostID";
                    myCommand.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;
                    myCommand.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                    // maxRecords caps how many rows the procedure looks at in all, and pageSize
                    // sets how many come back for each page.
                    myCommand.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                    myCommand.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                    myCommand.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                    List<int> postIDList = new List<int>();
                    myConnection.Open();
                    using (SqlDataReader dr = myCommand.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (dr.Read())
                        {
                            // The column is read by its bare name PostID, although the select
                            // field was given as C.PostID.
                            postIDList.Add(Convert.ToInt32(dr["PostID"]));
                        }
                        dr.Close();
                    }


                    // Output values are read here, after the reader is disposed. Reading them
                    // inside the loop would still give empty values.
                    int totalRecords = Convert.ToInt32(myCommand.Parameters["@TotalRecords"].Value);
                    bool reverseOrder = Convert.ToBoolean(myCommand.Parameters["@ReverseOrder"].Value);
                    myConnection.Close();

                    // Reverses the page when the procedure signals that it read the rows
                    // backwards, so that PostIDs come out in descending order.
                    if (reverseOrder)
                        postIDList.Reverse();

                    // The count is the total number of matching comments across all pages, not the
                    // number of IDs in this list.
                    return new SpaceBuilder.Common.BlockPagingID(postIDList, totalRecords);
                }
            }
        }

        /// <summary>
        /// 返回图片贴评论列表
        /// </summary>
        /// <param name="ownerUserID">评论ownerUserID</param>
        /// <param name="approvalStatus">评论批准状态</param>
        /// <param name="auditingStatusForDisplay">显示的评论的审核状态范围</param>
        /// <param name="readFromWriteDB">是否从可写数据中读取</param>
        /// <param name="maxRecords">返回记录条数</param>
        /// <param name="pageSize">池个数</param>
        /// <param name="pageIndex">当前页码</param>
        /// <returns>BlockPagingID</returns>
        public override BlockPagingID GetPhotoCommentIDs(int ownerUserID, ApprovalStatuses? approvalStatus, AuditingStatusesForDisplay? auditingStatusForDisplay, bool readFromWriteDB, int maxRecords, int pageSize, int pageIndex)
        {
            // Uses the writable database when the caller needs results that include writes just
            // made.
            using (SqlConnection myConnection = readFromWriteDB == true ? this.GetWritableConnection() : this.GetReadOnlyConnection())
            {
                // Same paging procedure as the thread listing, but the filters are an owner,
                // approval state and auditing range, with no thread condition.
                using (SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_Common_GetPagingRecords", myConnection))
                {
                    myCommand.CommandType = CommandType.StoredProcedure;

                    StringBuilder fromClause = new StringBuilder();
                    fromClause.AppendFormat("{0}.spb_PhotoComments C with (nolock)", this.databaseOwner);

                    StringBuilder whereClause = new StringBuilder();
                    // Zero or a negative owner means no owner filter, so comments on every owner's
                    // photos are listed.
                    if (ownerUserID > 0)
                        whereClause.AppendFormat(" and C.OwnerUserID = {0} ", ownerUserID);
                    // The approval status enum is written as its integer into the bit comparison.
                    if (approvalStatus != null)
                        whereClause.AppendFormat(" and C.IsApproved = {0} ", (int)approvalStatus);

                    if (auditingStatusForDisplay != null)
                    {
                        switch (auditingStatusForDisplay)
                        {
                            case AuditingStatusesForDisplay.Rejected:
                            case AuditingStatusesForDisplay.Waiting:
                            case AuditingStatusesForDisplay.Again:
                            case AuditingStatusesForDisplay.Approved:
                                // The auditing column is left without the C alias, which works
                                // because FROM names only the comments table.
                                whereClause.AppendFormat(" and AuditingStatus={0} ", (int)auditingStatusForDisplay);
                                break;
                            case AuditingStatusesForDisplay.WaitingOrApproved:
                            case AuditingStatusesForDisplay.AgainOrApproved:
                                whereClause.AppendFormat(" and AuditingStatus > {0} ", (int)auditingStatusForDisplay);
                                break;
                        }
                    }

                    // Strips the leading " and " left by the first appended condition. If no
                    // filter was added, the where text stays empty.
                    if (whereClause.Length > 0)
                        whereClause.Remove(0, 5);

                    // Converts the page number from one-based to the zero-based index the paging
                    // procedure uses.
                    myCommand.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex - 1;
                    // The zero-based index above and this page size together pick which slice of
                    // the descending PostID order comes back.
                    myCommand.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                    myCommand.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromClause.ToString();
                    myCommand.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "C.PostID";
                    myCommand.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = whereClause.ToString();
                    myCommand.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "C.PostID";
                    myCommand.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;
                    myCommand.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                    myCommand.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                    myCommand.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                    myCommand.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                    List<int> postIDList = new List<int>();
                    myConnection.Open();
                    using (SqlDataReader dr = myCommand.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (dr.Read())
                        {
                            // PostIDs come out in the order the reader returns them and are
                            // reversed below only if the procedure sets its reverse flag.
                            postIDList.Add(Convert.ToInt32(dr["PostID"]));
                        }
                        dr.Close();
                    }


                    // Read only after the reader is closed, because output parameters are
                    // populated when the result set has been consumed.
                    int totalRecords = Convert.ToInt32(myCommand.Parameters["@TotalRecords"].Value);
                    bool reverseOrder = Convert.ToBoolean(myCommand.Parameters["@ReverseOrder"].Value);
                    myConnection.Close();

                    // Puts the page back into descending PostID order when the procedure reports
                    // that it returned the rows reversed.
                    if (reverseOrder)
                        postIDList.Reverse();

                    // The total here counts every comment that passes the owner, approval and
                    // auditing filters.
                    return new SpaceBuilder.Common.BlockPagingID(postIDList, totalRecords);
                }
            }
        }

        /// <summary>
        /// 返回图片贴评论列表
        /// </summary>
        /// <param name="maxRecords">池个数</param>
        /// <param name="pageSize">返回记录条数</param>
        /// <param name="pageIndex">当前页码</param>
        /// <param name="auditingStatusForDisplay">显示的评论的审核状态范围</param>
        /// <param name="userID">用户ID</param>
        /// <param name="bodyKeywords">内容关键词</param>
        /// <returns>BlockPagingID</returns>
        public override BlockPagingID GetPhotoCommentIDsForAdmin(int maxRecords, int pageSize, int pageIndex, AuditingStatusesForDisplay? auditingStatusForDisplay, int? userID, string bodyKeywords)
        {
            // The admin comment listing reads from the writable database, the same as the admin
            // photo listing.
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                using (SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_Common_GetPagingRecords", myConnection))
                {
                    myCommand.CommandType = CommandType.StoredProcedure;

                    StringBuilder fromClause = new StringBuilder();
                    // Only the comments table is used, so the admin view covers comments
                    // regardless of any photo or category settings.
                    fromClause.AppendFormat("{0}.spb_PhotoComments C with (nolock)", this.databaseOwner);

                    StringBuilder whereClause = new StringBuilder();

                    // A null, zero or negative user ID adds no commenter filter.
                    if (userID != null && userID.Value > 0)
                        whereClause.AppendFormat(" and C.UserID = {0} ", userID.Value);

                    if (auditingStatusForDisplay != null)
                    {
                        switch (auditingStatusForDisplay)
                        {
                            case AuditingStatusesForDisplay.Rejected:
                            case AuditingStatusesForDisplay.Waiting:
                            case AuditingStatusesForDisplay.Again:
                            case AuditingStatusesForDisplay.Approved:
                                // Matches the comment's auditing status exactly. The two range
                                // values use the strict greater-than branch below.
                                whereClause.AppendFormat(" and AuditingStatus={0} ", (int)auditingStatusForDisplay);
                                break;
                            case AuditingStatusesForDisplay.WaitingOrApproved:
                            case AuditingStatusesForDisplay.AgainOrApproved:
                                whereClause.AppendFormat(" and AuditingStatus > {0} ", (int)auditingStatusForDisplay);
                                break;
                        }
                    }

                    if (!string.IsNullOrEmpty(bodyKeywords))
                    {
                        // The body keyword goes through the shared cleaning utility before it is
                        // quote-doubled and placed in the SQL text.
                        bodyKeywords = SpaceBuilder.Utils.StringUtils.StripSQLInjection(bodyKeywords);
                        // The keyword is embedded in a LIKE literal. Quotes are doubled, but % and
                        // _ in the input still behave as pattern characters.
                        whereClause.AppendFormat(" and C.Body like '%{0}%' ", EscapeSqlLiteral(bodyKeywords));
                    }

                    // Drops the five characters of " and " that start the first fragment. With no
                    // filters at all, the WHERE text stays empty.
                    if (whereClause.Length > 0)
                        whereClause.Remove(0, 5);

                    // Converts the one-based page number into the procedure's zero-based index.
                    myCommand.Parameters.Add("@PageIndex", SqlDbType.Int).Value = pageIndex - 1;
                    myCommand.Parameters.Add("@PageSize", SqlDbType.Int).Value = pageSize;
                    myCommand.Parameters.Add("@FromClause", SqlDbType.VarChar, 1024).Value = fromClause.ToString();
                    // PostID is both selected and sorted on, so each page comes back in descending
                    // PostID order.
                    myCommand.Parameters.Add("@SelectFields", SqlDbType.VarChar, 512).Value = "C.PostID";
                    myCommand.Parameters.Add("@WhereClause", SqlDbType.NVarChar, 4000).Value = whereClause.ToString();
                    myCommand.Parameters.Add("@SortField", SqlDbType.VarChar, 256).Value = "C.PostID";
                    myCommand.Parameters.Add("@SortFieldIsDesc", SqlDbType.Bit).Value = true;
                    myCommand.Parameters.Add("@ReturnRecordCount", SqlDbType.Bit).Value = true;
                    // maxRecords caps the rows the procedure takes into account, while pageSize
                    // limits what this page returns.
                    myCommand.Parameters.Add("@MaxRecords", SqlDbType.Int).Value = maxRecords;
                    myCommand.Parameters.Add("@TotalRecords", SqlDbType.Int).Direction = ParameterDirection.Output;
                    myCommand.Parameters.Add("@ReverseOrder", SqlDbType.Bit).Direction = ParameterDirection.Output;

                    List<int> postIDList = new List<int>();
                    myConnection.Open();
                    using (SqlDataReader dr = myCommand.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (dr.Read())
                        {
                            postIDList.Add(Convert.ToInt32(dr["PostID"]));
                        }
                        dr.Close();
                    }


                    // These output parameters become valid once the reader is closed, so they are
                    // read outside the read loop.
                    int totalRecords = Convert.ToInt32(myCommand.Parameters["@TotalRecords"].Value);
                    bool reverseOrder = Convert.ToBoolean(myCommand.Parameters["@ReverseOrder"].Value);
                    myConnection.Close();

                    // Reverses the list when the procedure flags a reversed read, keeping the
                    // result in descending PostID order.
                    if (reverseOrder)
                        postIDList.Reverse();

                    // Returns the page of comment IDs together with the total number of matching
                    // comments.
                    return new SpaceBuilder.Common.BlockPagingID(postIDList, totalRecords);
                }
            }
        }
        #endregion

        #endregion

        #region 维护方法

        ///<summary>
        /// 批量更新图片分类
        ///</summary>
        /// <param name="fromSiteCategoryID">将从该图片分类 转换到toSiteCategoryID</param>
        /// <param name="toSiteCategoryID">转换到toSiteCategoryID</param>
        public override void UpdatePhotoSiteCategories(int fromSiteCategoryID, int toSiteCategoryID)
        {
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                // Moves every photo in one site category into another with a single procedure
                // call. Unlike the per-ID batch methods, the selection is made by the procedure.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_Photo_UpdateSiteCategoryByCategoryID", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                // The procedure's parameter names start with a lowercase letter, unlike the others
                // in this class.
                myCommand.Parameters.Add("@fromSiteCategoryID", SqlDbType.Int).Value = fromSiteCategoryID;
                myCommand.Parameters.Add("@toSiteCategoryID", SqlDbType.Int).Value = toSiteCategoryID;

                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();
            }
        }
        #endregion

        #region 图片属性

        /// <summary>
        /// 更新图片属性数据
        /// </summary>
        /// <param name="threadID">贴子ID</param>
        /// <param name="metadata">属性数据</param>
        public override void UpdatePhotoMetadata(int threadID, MiroVel.ImageMetadata.Metadata metadata)
        {
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_PhotoMetaData_Update", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@ThreadID", SqlDbType.Int).Value = threadID;
                // The whole metadata object is turned into one text value by a base-class helper
                // and stored in a single call.
                myCommand.Parameters.Add("@MetadataList", SqlDbType.NText).Value = ConvertMetadataToXML(metadata);

                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();
            }

        }

        /// <summary>
        /// 取得图片属性数据
        /// </summary>
        /// <param name="threadID">贴子ID</param>
        /// <returns>属性数据</returns>
        public override MiroVel.ImageMetadata.Metadata GetPhotoMetadata(int threadID)
        {
            using (SqlConnection myConnection = this.GetReadOnlyConnection())
            {
                // Each returned row describes one metadata entry of the thread, and all of them go
                // into a single object.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_PhotoMetaData_Get", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@ThreadID", SqlDbType.Int).Value = threadID;

                // The object is created before the query runs, so the method returns it even when
                // the thread has no metadata rows.
                MiroVel.ImageMetadata.Metadata metadata = new MiroVel.ImageMetadata.Metadata();

                myConnection.Open();

                // The reader is opened without CloseConnection, so the connection is closed
                // explicitly inside the using block.
                using (SqlDataReader dr = myCommand.ExecuteReader())
                {
                    // Each row adds one metadata entry to the same object. No rows gives an empty
                    // Metadata object, never null.
                    while (dr.Read())
                    {
                        // The helper fills the shared object in place instead of returning a new
                        // one for each row.
                        PopulateMetadataFromIDataReader(dr, metadata);
                    }
                    dr.Close();
                    myConnection.Close();
                }
                return metadata;
            }
        }
        #endregion

        #region 图片评分

        ///<summary>
        /// 通过计算得出单个贴子的平均分数
        ///</summary>
        /// <param name="rating">rating</param>
        public override void Rate(SpaceBuilder.Common.Rating rating)
        {
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                // Records one rating. Any average or total that follows from it is worked out by
                // the procedure.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_PhotoRating_Rate", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;

                myCommand.Parameters.Add("@Author", SqlDbType.NVarChar, 64).Value = rating.Author;
                // The rating's ItemID is stored as the thread ID, so ratings are only tied to
                // photo threads here.
                myCommand.Parameters.Add("@ThreadID", SqlDbType.Int).Value = rating.ItemID;
                myCommand.Parameters.Add("@Rate", SqlDbType.Int).Value = rating.Rate;
                myCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = rating.UserID;

                myConnection.Open();
                myCommand.ExecuteNonQuery();
                // The command is disposed by hand because, unlike some of the listing methods, it
                // is not in a using block.
                myCommand.Dispose();
                myConnection.Close();

            }
        }

        ///<summary>
        /// 返回图片贴的最近的评分记录
        ///</summary>
        /// <param name="itemID">贴子ID</param>
        /// <param name="topNumber">返回多少条记录</param>
        /// <returns>List Rating</returns>
        public override List<SpaceBuilder.Common.Rating> GetRatings(int itemID, int topNumber)
        {
            using (SqlConnection myConnection = this.GetReadOnlyConnection())
            {
                // The only text query in this class. With no command type set, it runs as plain
                // SQL and not as a procedure call.
                SqlCommand myCommand = new SqlCommand();
                myCommand.Connection = myConnection;
                // Both numbers are integers formatted into the text, and topNumber sets how many
                // rows are returned. No ORDER BY is given, so which rows come back is up to the
                // server.
                myCommand.CommandText = string.Format("select top {0} * from {1}.spb_PhotoRatings with (nolock) where ThreadID = {2} ", topNumber, this.databaseOwner, itemID);

                List<SpaceBuilder.Common.Rating> ratingList = new List<SpaceBuilder.Common.Rating>();
                myConnection.Open();
                using (SqlDataReader dr = myCommand.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        // Each row becomes a Rating through the base-class helper. No rows gives
                        // an empty list.
                        ratingList.Add(PopulateRatingFromIDataReader(dr));
                    }
                    dr.Close();
                }
                // The command is disposed explicitly, and the reader's CloseConnection has already
                // shut the connection.
                myCommand.Dispose();
                myConnection.Close();

                return ratingList;
            }
        }
        #endregion

        #region 其它

        ///<summary>
        /// 删除用户时删除同时重新分配用户资源
        ///</summary>
        /// <param name="userID">将被删除的用户的ID</param>
        /// <param name="reassignUserName">重新分配资源的目标用户名，为空则删除资源</param>
        public override void DeleteUserAndReassignContent(int userID, string reassignUserName)
        {
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                // Deleting the user and handing content over both happen in one procedure call.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_Photo_DeleteUserAndReassignContent", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;
                // The target user name is passed through as given, with no lookup or validation
                // here.
                myCommand.Parameters.Add("@ReassignUserName", SqlDbType.NVarChar, 64).Value = reassignUserName;

                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();
            }
        }
        #endregion

        #region 浏览计数

        /// <summary>
        /// 执行图片的统计过程
        /// </summary>
        public override void ExecuteStatistics()
        {
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                // Runs the photo statistics task with no parameters and returns nothing.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_Task_Photo_Statistics", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();
            }
        }

        /// <summary>
        /// 将计数保存到数据库队列
        /// </summary>
        /// <param name="rssViewCounts">
        /// 通过RSS订阅访问的次数，int ItemID，int viewCount
        /// </param>
        /// <param name="webViewCounts">
        /// 网页直接访问的访问计数，int ItemID，int viewCount
        /// </param>
        public override void SavePhotoCounterQueue(Dictionary<int, int> rssViewCounts, Dictionary<int, int> webViewCounts)
        {
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                // Writes queued view counts, one procedure call for each item in each dictionary.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_PhotoView_Add", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                // The three parameters are added once without values and filled in inside the
                // loops, so one command serves every row.
                myCommand.Parameters.Add("@ItemID", SqlDbType.Int);
                myCommand.Parameters.Add("@RssViewCount", SqlDbType.Int);
                myCommand.Parameters.Add("@WebViewCount", SqlDbType.Int);

                myConnection.Open();
                // RSS counts are sent first, with WebViewCount left unset on this reused command.
                foreach (KeyValuePair<int, int> kvp in rssViewCounts)
                {
                    // The dictionary key is the item ID and the value is its RSS view count.
                    myCommand.Parameters["@ItemID"].Value = kvp.Key;
                    myCommand.Parameters["@RssViewCount"].Value = kvp.Value;
                    myCommand.ExecuteNonQuery();
                }

                // Resets the RSS count to zero so the web-count rows do not carry over the last
                // RSS value.
                myCommand.Parameters["@RssViewCount"].Value = 0;
                // Web counts go in a second pass. An item in both dictionaries is therefore sent
                // twice, once for each kind of count.
                foreach (KeyValuePair<int, int> kvp in webViewCounts)
                {
                    myCommand.Parameters["@ItemID"].Value = kvp.Key;
                    myCommand.Parameters["@WebViewCount"].Value = kvp.Value;
                    myCommand.ExecuteNonQuery();
                }
                // There is no transaction around the two loops. Rows sent before a failing call
                // stay written.
                myConnection.Close();
            }
        }

        /// <summary>
        /// 将相册计数保存到数据库队列
        /// </summary>
        /// <param name="countObjects">相册计数列表 int userID，int webViewCount</param>
        public override void SavePhotoSectionCounterQueue(Dictionary<int, int> countObjects)
        {
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                // Writes queued album view counts, one call per entry on a single connection.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_PhotoSectionView_Add", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@ItemID", SqlDbType.Int);
                myCommand.Parameters.Add("@WebViewCount", SqlDbType.Int);

                myConnection.Open();
                foreach (KeyValuePair<int, int> kvp in countObjects)
                {
                    // The dictionary key, an album owner's user ID, is bound to the ItemID
                    // parameter, and the value is that album's web view count.
                    myCommand.Parameters["@ItemID"].Value = kvp.Key;
                    myCommand.Parameters["@WebViewCount"].Value = kvp.Value;
                    myCommand.ExecuteNonQuery();
                }
                myConnection.Close();
            }
        }
        #endregion

        #region 标记用户

        ///<summary>
        /// 创建、更新或删除用户标记
        ///</summary>
        /// <param name="tuip">标记实体对象</param>
        /// <param name="action">操作类型</param>
        /// <returns>标记实体对象</returns>
        public override TagUserInPhoto CreateUpdateTagUserInPhoto(TagUserInPhoto tuip, SpaceBuilder.Common.DataProviderAction action)
        {
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                // One procedure creates, updates or deletes a user tag on a photo, chosen by the
                // Action code.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_TagUserInPhoto_CreateUpdateDelete", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                // The enum itself is assigned to the Int parameter, not an explicit int cast.
                myCommand.Parameters.Add("@Action", SqlDbType.Int).Value = action;
                // Create gets the new ID back through an output parameter, Update sends the
                // existing ID, and Delete passes only the action here.
                if (action == SpaceBuilder.Common.DataProviderAction.Create || action == SpaceBuilder.Common.DataProviderAction.Update)
                {
                    if (action == SpaceBuilder.Common.DataProviderAction.Create)
                        myCommand.Parameters.Add("@ID", SqlDbType.Int).Direction = ParameterDirection.Output;
                    else
                        myCommand.Parameters.Add("@ID", SqlDbType.Int).Value = tuip.ID;

                    // Display name, tagged user, thread, operator and the tagged area are sent
                    // only for Create and Update.
                    myCommand.Parameters.Add("@DisplayName", SqlDbType.NVarChar, 256).Value = tuip.DisplayName;
                    myCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = tuip.UserID;
                    myCommand.Parameters.Add("@ThreadID", SqlDbType.Int).Value = tuip.ThreadID;
                    myCommand.Parameters.Add("@OperatorUserID", SqlDbType.Int).Value = tuip.OperatorUserID;
                    // The tagged area is a rectangle given by its X and Y position and its width
                    // and height, all as integers.
                    myCommand.Parameters.Add("AreaX", SqlDbType.Int).Value = tuip.AreaX;
                    myCommand.Parameters.Add("AreaY", SqlDbType.Int).Value = tuip.AreaY;
                    myCommand.Parameters.Add("AreaWidth", SqlDbType.Int).Value = tuip.AreaWidth;
                    myCommand.Parameters.Add("AreaHeight", SqlDbType.Int).Value = tuip.AreaHeight;
                }

                myConnection.Open();
                // The connection stays open until after the output ID has been read, and only then
                // is it closed.
                myCommand.ExecuteNonQuery();

                // The new tag ID can be read from the output parameter only for Create, and only
                // after execution.
                if (action == SpaceBuilder.Common.DataProviderAction.Create)
                {
                    tuip.ID = Convert.ToInt32(myCommand.Parameters["@ID"].Value);
                }

                myConnection.Close();

                // Returns the caller's own object, which now holds the new ID when the action was
                // Create.
                return tuip;
            }
        }

        ///<summary>
        /// 删除用户标记
        ///</summary>
        /// <param name="id">ID</param>
        public override void DeleteTagUserInPhoto(int id)
        {
            using (SqlConnection myConnection = this.GetWritableConnection())
            {
                // Deletion goes through the create, update and delete procedure with just the
                // action and the tag ID.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_TagUserInPhoto_CreateUpdateDelete", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                // The enum value is assigned directly to the Int parameter and is not cast to int.
                myCommand.Parameters.Add("@Action", SqlDbType.Int).Value = SpaceBuilder.Common.DataProviderAction.Delete;
                myCommand.Parameters.Add("@ID", SqlDbType.Int).Value = id;

                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();
            }
        }

        ///<summary>
        /// 通过threadID得到相关联的用户标记列表
        ///</summary>
        /// <param name="threadID">threadID</param>
        /// <returns>List TagUserInPhoto</returns>
        public override List<TagUserInPhoto> GetTagUserInPhotos(int threadID)
        {
            using (SqlConnection myConnection = this.GetReadOnlyConnection())
            {
                // Lists every user tag on one thread, mapped field by field instead of through a
                // populate helper.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_TagUserInPhoto_GetByThreadID", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add("@ThreadID", SqlDbType.Int).Value = threadID;

                List<TagUserInPhoto> list = new List<TagUserInPhoto>();

                myConnection.Open();

                using (SqlDataReader dr = myCommand.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        TagUserInPhoto tuip = new TagUserInPhoto();
                        // Each integer column goes through Convert.ToInt32, which throws on a
                        // database NULL, so every listed column must hold a value.
                        tuip.ID = System.Convert.ToInt32(dr["ID"]);
                        tuip.UserID = System.Convert.ToInt32(dr["UserID"]);
                        // Convert.ToString turns a NULL display name into an empty string instead
                        // of throwing.
                        tuip.DisplayName = System.Convert.ToString(dr["DisplayName"]);
                        tuip.ThreadID = System.Convert.ToInt32(dr["ThreadID"]);
                        tuip.OperatorUserID = System.Convert.ToInt32(dr["OperatorUserID"]);

                        tuip.AreaX = System.Convert.ToInt32(dr["AreaX"]);
                        tuip.AreaY = System.Convert.ToInt32(dr["AreaY"]);
                        tuip.AreaHeight = System.Convert.ToInt32(dr["AreaHeight"]);
                        tuip.AreaWidth = System.Convert.ToInt32(dr["AreaWidth"]);

                        // Tags are added in the order the procedure returns them. A thread with
                        // none gives an empty list.
                        list.Add(tuip);
                    }
                    dr.Close();
                }

                myConnection.Close();

                return list;
            }
        }
        #endregion

        #region 计数器
        ///<summary>
        /// 统计图片的各个待管理项目总数
        ///</summary>
        /// <returns>Dictionary<PhotoManageableCounts, int></returns>
        public override Dictionary<PhotoManageableCounts, int> GetManageableCounts()
        {
            using (SqlConnection myConnection = this.GetReadOnlyConnection())
            {
                // Counts of items waiting for moderation come back only through output parameters.
                // No result set is read.
                SqlCommand myCommand = new SqlCommand(databaseOwner + ".spb_PhotoManageableCounts_Get", myConnection);
                myCommand.CommandType = CommandType.StoredProcedure;

                // Pending threads, threads waiting for another review and pending comments each
                // have their own output parameter.
                myCommand.Parameters.Add("@PendingThreadCount", SqlDbType.Int).Direction = ParameterDirection.Output;
                myCommand.Parameters.Add("@AgainThreadCount", SqlDbType.Int).Direction = ParameterDirection.Output;
                myCommand.Parameters.Add("@PendingCommentCount", SqlDbType.Int).Direction = ParameterDirection.Output;

                // The dictionary always ends up with exactly these three keys.
                Dictionary<PhotoManageableCounts, int> counts = new Dictionary<PhotoManageableCounts, int>();

                myConnection.Open();
                myCommand.ExecuteNonQuery();
                myConnection.Close();
                // The output values are read after the connection has closed. They remain on the
                // parameter objects once execution has finished.
                counts[PhotoManageableCounts.PendingThreadCount] = Convert.ToInt32(myCommand.Parameters["@PendingThreadCount"].Value);
                counts[PhotoManageableCounts.AgainThreadCount] = Convert.ToInt32(myCommand.Parameters["@AgainThreadCount"].Value);
                counts[PhotoManageableCounts.PendingCommentCount] = Convert.ToInt32(myCommand.Parameters["@PendingCommentCount"].Value);


                // A new dictionary is built on every call, so callers can change it without
                // affecting later calls.
                return counts;
            }
        }
        #endregion
    }
}
