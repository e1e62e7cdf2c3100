/*
 * Declares the abstract data-access contract for recommendations, areas, schools, job sorts, code
 * sets, the gift store, announcements and admin counts, plus static helpers that turn the current
 * reader row into an entity. The type initializer reads the "ServiceDataProvider" entry from
 * SPBConfig and stores the single instance that DataProviders.CreateInstance builds; Instance()
 * then hands that object to every caller. A concrete subclass implements the abstract members and
 * can use the Populate helpers while it walks result sets. Touching any static member, including a
 * Populate helper, first runs the type initializer and so loads the configured provider.
 */
using System;
using System.Data;
using System.Collections.Generic;

using SpaceBuilder.Utility;
using SpaceBuilder.Framework;
using SpaceBuilder.Common;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Abstract contract for recommendations, areas, schools, code lists, the gift store,
    /// announcements and admin counts. One provider is created from the "ServiceDataProvider"
    /// config entry and shared through Instance().
    /// </summary>
    public abstract class ServiceDataProvider
    {
        #region ----Private static--------------------------------------
        /// <summary>
        /// This string is the key looked up in config.Providers, so renaming it changes which
        /// configuration entry builds the shared provider.
        /// </summary>
        public static readonly string ServiceDataProviderName = "ServiceDataProvider";
        /// <summary>
        /// It is written only inside the type initializer. The runtime finishes a type initializer
        /// before any thread can read this type's statics, so reads through Instance() need no
        /// lock.
        /// </summary>
        private static ServiceDataProvider _defaultInstance = null;
        /// <summary>
        /// Runs once, before first use. A configured type that is not a ServiceDataProvider makes
        /// the "as" cast yield null, and Instance() then returns null.
        /// </summary>
        static ServiceDataProvider()
        {
            // Because this call runs inside the type initializer, any exception it throws reaches
            // the first user of any static member as a TypeInitializationException. The type then
            // stays unusable for the rest of the application domain, with no second attempt.
            CreateDefaultCommonProvider();
        }
        /// <summary>
        /// Every call returns the same object, so any state a concrete provider keeps is shared by
        /// all callers.
        /// </summary>
        public static ServiceDataProvider Instance()
        {
            return _defaultInstance;
        }
        #endregion

        #region ----Private static--------------------------------------
        /// <summary>
        /// Runs once, from the static constructor only. It takes the named Provider entry from the
        /// configuration and lets DataProviders.CreateInstance build the object that the entry
        /// describes.
        /// </summary>
        private static void CreateDefaultCommonProvider()
        {
            SPBConfig config = SPBConfig.Instance();
            Provider commonProvider = config.Providers[ServiceDataProviderName];
            _defaultInstance = DataProviders.CreateInstance(commonProvider) as ServiceDataProvider;
        }
        #endregion

        #region ----Provider Overrides----------------------------------
        #region ----Service-------------
        /// <summary>
        /// The DataProviderAction argument tells the implementation which operation to carry out on
        /// the passed object, so a single method covers more than one write.
        /// </summary>
        public abstract void CreateUpdateRecommendedItem(RecommendedItem commendedItem, DataProviderAction action);
        /// <summary>
        /// The new() constraint lets the caller ask for a subclass of RecommendedItem, which the
        /// implementation can construct.
        /// </summary>
        public abstract T GetRecommendedItem<T>(int commendID) where T : RecommendedItem, new();
        public abstract BlockPagingID GetRecommendedItemIDs(int? applicationID, int? commendTypeID, int? itemID);
        public abstract void DeleteDelayedRecommendedItems();
        public abstract void CreateUpdateDeleteRecommendationType(RecommendationType type, DataProviderAction action);
        public abstract bool IsRecommendationTypeIDExist(int typeID);
        public abstract Dictionary<int, RecommendationType> GetAllRecommendationType();
        /// <summary>
        /// The readFromWriteDB flag is passed through so the implementation can choose which
        /// database to query. Callers that have just written resource names can ask for the write
        /// side.
        /// </summary>
        public abstract Dictionary<string, string> GetRecommendationTypeRes(int typeID, bool readFromWriteDB);
        public abstract void UpdateRecommendationTypeRes(int typeID, Dictionary<string, string> recommendationTypeRes);
        #endregion

        #region ----Common-------------
        public abstract SortedList<string, string> GetJobSorts();
        public abstract Dictionary<string, string> GetJobSortNameRes(string jobSortKey);
        public abstract Area CreateUpdateArea(Area area, DataProviderAction action);
        public abstract void UpdateAreaDepth(string areaCode, int differenceDepth);
        public abstract void DeleteArea(string areaCode);
        /// <summary>
        /// A single call returns the flat list of areas and, through the out parameter, the depth
        /// value the implementation reports for the tree.
        /// </summary>
        public abstract List<Area> GetAllAreas(bool readFromWriteDB, out int maxDepth);
        public abstract Dictionary<string, string> GetAreaNameRes(string areaCode, bool readFromWriteDB);
        public abstract void UpdateAreaNameRes(string areaCode, Dictionary<string, string> areaNameRes);
        public abstract School CreateUpdateSchool(School school, DataProviderAction action);
        public abstract void DeleteSchool(int schoolID);
        public abstract School GetSchool(int schoolID);
        public abstract BlockPagingID GetSchoolIDs(string areaCode, SchoolTypes? schoolType, bool readFromWriteDB);
        /// <summary>
        /// The address is passed as a long, so callers must convert an IP address to its numeric
        /// form before calling.
        /// </summary>
        public abstract string GetAreaCodeByIP(long ip);
        public abstract void ExecutePerDay();
        public abstract void ExecutePerStage();
        public abstract void UpdateUserModeratedStatusTask();
        public abstract void CreateUpdateCodeItem(CodeItem item, DataProviderAction dataProviderAction);
        public abstract void DeleteCodeItem(string codeSetCode, int itemID);
        public abstract CodeItem GetCodeItem(string codeSetCode, int itemID);
        public abstract Dictionary<int, CodeItem> GetCodeItems(string codeSetCode);
        public abstract Dictionary<string, string> GetCodeItemNameRes(string codeSetCode, int itemID);
        public abstract void UpdateCodeItemNameRes(string codeSetCode, int itemID, Dictionary<string, string> codeItemNameRes);
        public abstract CodeSet GetCodeSet(string codeSetCode);
        public abstract Dictionary<string, CodeSet> GetCodeSets();
        public abstract Dictionary<string, string> GetCodeSetNameRes(string codeSetCode);
        #endregion

        #region ----Store----------
        public abstract void CreateUpdateDeleteGift(ConvertibleGift gift, DataProviderAction action);
        public abstract ConvertibleGift GetGift(int giftID);
        public abstract BlockPagingID GetGiftIDsForAdmin(int maxRecords, int pageSize, int pageIndex, string subjectKeywords);
        public abstract BlockPagingID GetGiftIDsSortBy(ConvertibleGiftSortBy sortBy, int? minPrice, int? maxPrice, int maxRecords);
        public abstract void CreateUpdateApply(ConvertibleGiftExchangeApply apply, DataProviderAction action);
        public abstract void DeleteApply(int applyID);
        public abstract ConvertibleGiftExchangeApply GetApply(int applyID);
        public abstract BlockPagingID GetApplyIDsForAdmin(ConvertibleGiftExchangeApplyStatuses? applyStatus, int maxRecords, int pageSize, int pageIndex);
        public abstract BlockPagingID GetApplyIDsOfUser(int userID, int maxRecords, int pageSize, int pageIndex);
        public abstract void CreateConvertibleGiftExchangeRecord(ConvertibleGiftExchangeRecord record);
        public abstract BlockPagingData<ConvertibleGiftExchangeRecord> GetConvertibleGiftExchangeRecords(int? giftID, int? userID, int maxRecords, int pageSize, int pageIndex);
        #endregion

        #region ----Thread-------------------------------
        public abstract void CreateUpdateDeleteAnnouncement(Announcement announcement, DataProviderAction dataProviderAction);
        public abstract Announcement GetAnnouncement(int threadID);
        public abstract BlockPagingID GetAnnouncementIDs(int? presentAreaID, AnnouncementStatuses? status, int maxRecords, int pageSize, int pageIndex);
        public abstract BlockPagingID GetAnnouncementsForAdmin(int? presentAreaID, AnnouncementStatuses? status, string subjectKeywords, int maxRecords, int pageSize, int pageIndex);
        public abstract void SaveAnnouncementCounterQueue(Dictionary<int, int> webViewCounts);
        public abstract void UpdateAnnouncementStatusTask();
        #endregion
        #region ----Management----
        /// <summary>
        /// Returns a count for each ServiceManageableCounts key that the implementation fills in.
        /// </summary>
        public abstract Dictionary<ServiceManageableCounts, int> GetManageableCounts();
        #endregion
        #endregion

        #region ----Protected Methods------------------------------------
        /// <summary>
        /// Adds one row from columns "mykey" and "myvalue". SortedList.Add throws ArgumentException
        /// on a duplicate key. A DBNull key becomes "" through Convert.ToString, so two null keys
        /// also collide.
        /// </summary>
        public static void PopulateSortedListFromIDataReaderForString(IDataReader reader, SortedList<string, string> sortedList)
        {
            // Because the list is a SortedList, entries are ordered by key whatever the reader's
            // row order. For example, rows ("b","2") then ("a","1") end with "a" first. The method
            // is public, so code outside subclasses can call it too.
            sortedList.Add(Convert.ToString(reader["mykey"])
                , Convert.ToString(reader["myvalue"]));
        }
        protected static RecommendationType PopulateRecommendationTypeFromIDataReader(IDataReader dr)
        {
            // TypeID and ApplicationID must be non-null, because Convert.ToInt32 throws on DBNull.
            // A DBNull Name or Description becomes "" through Convert.ToString.
            return new RecommendationType {
                TypeID = Convert.ToInt32(dr["TypeID"])
                , ApplicationID = Convert.ToInt32(dr["ApplicationID"])
                , Name = Convert.ToString(dr["Name"])
                , Description = Convert.ToString(dr["Description"])
            };
        }
        /// <summary>
        /// Every int and date column here, Deadline included, must be non-null, because
        /// Convert.ToInt32 and Convert.ToDateTime throw on DBNull. String columns turn DBNull into
        /// "". The row must also carry the serializer columns read by CommonDataProvider.
        /// </summary>
        protected static RecommendedItem PopulateRecommendedItemFromIDataReader(IDataReader dr)
        {
            RecommendedItem commend = new RecommendedItem();
            commend.CommendID = Convert.ToInt32(dr["CommendID"]);
            commend.CommendTypeID = Convert.ToInt32(dr["CommendTypeID"]);
            commend.ItemID = Convert.ToInt32(dr["ItemID"]);
            commend.ItemName = Convert.ToString(dr["ItemName"]);
            commend.Commender = Convert.ToString(dr["Commender"]);
            commend.CommenderUserID = Convert.ToInt32(dr["CommenderUserID"]);
            commend.Author = Convert.ToString(dr["Author"]);
            commend.AuthorUserID = Convert.ToInt32(dr["AuthorUserID"]);
            commend.DateCreated = Convert.ToDateTime(dr["DateCreated"]);
            commend.Deadline = Convert.ToDateTime(dr["Deadline"]);
            commend.DisplayOrder = Convert.ToInt32(dr["DisplayOrder"]);
            commend.ApplicationID = Convert.ToInt32(dr["ApplicationID"]);
            // Extended attributes are rebuilt from serializer columns in the same row. This is why
            // the row has to carry those columns alongside the plain fields.
            commend.SetSerializerData(CommonDataProvider.PopulateSerializerDataFromIDataReader(dr));
            return commend;
        }
        /// <summary>
        /// AreaCode and ParentCode are trimmed, which drops any padding a fixed-width column adds.
        /// A child's ParentCode then compares equal to its parent's AreaCode as plain strings.
        /// </summary>
        public static Area PopulateAreaFromIDataReader(IDataReader dr)
        {
            // Convert.ToString turns a DBNull code into "" before Trim runs, so Trim never sees
            // null. An area with a null ParentCode therefore ends up with an empty ParentCode.
            return new Area()
            {
                AreaCode = Convert.ToString(dr["AreaCode"]).Trim()
                , Name = Convert.ToString(dr["Name"])
                , ParentCode = Convert.ToString(dr["ParentCode"]).Trim()
                , PostCode = Convert.ToString(dr["PostCode"])
                , DisplayOrder = Convert.ToInt32(dr["DisplayOrder"])
                , Depth = Convert.ToInt32(dr["Depth"])
                , ChildCount = Convert.ToInt32(dr["ChildCount"])
            };
        }
        public static School PopulateSchoolFromIDataReader(IDataReader dr)
        {
            // SchoolType is cast from the integer with no range check, so a number with no named
            // member still produces an enum value. SchoolID and DisplayOrder must be non-null
            // ints.
            return new School()
            {
                SchoolID = Convert.ToInt32(dr["SchoolID"])
                , SchoolName = Convert.ToString(dr["SchoolName"])
                , SchoolType = (SchoolTypes)Convert.ToInt32(dr["SchoolType"])
                , AreaCode = Convert.ToString(dr["AreaCode"])
                , AreaName = Convert.ToString(dr["AreaName"])
                , DisplayOrder = Convert.ToInt32(dr["DisplayOrder"])
            };
        }
        /// <summary>
        /// dr[...].ToString() turns DBNull into "", the same as Convert.ToString. The numeric, flag
        /// and date columns must still be non-null.
        /// </summary>
        public static ConvertibleGift PopulateConvertibleGiftFromIDataReader(IDataReader dr)
        {
            return new ConvertibleGift()
            {
                GiftID = Convert.ToInt32(dr["GiftID"])
                , Subject = dr["Subject"].ToString()
                , Body = dr["Body"].ToString()
                , Price = Convert.ToInt32(dr["Price"])
                , ImageFileName = dr["ImageFileName"].ToString()
                , IsEnabled = Convert.ToBoolean(dr["IsEnabled"])
                , DateCreated = Convert.ToDateTime(dr["DateCreated"])
                , LastModified = Convert.ToDateTime(dr["LastModified"])
                , TotalCount = Convert.ToInt32(dr["TotalCount"])
                , ExchangedCount = Convert.ToInt32(dr["ExchangedCount"])
            };
        }
        public static ConvertibleGiftExchangeApply PopulateConvertibleGiftExchangeApplyFromIDataReader(IDataReader dr)
        {
            // Apart from ApplyStatus, which is handled by the unboxing cast below, every int and
            // date column here must be non-null for Convert to succeed.
            ConvertibleGiftExchangeApply apply = new ConvertibleGiftExchangeApply();
            apply.ApplyID = Convert.ToInt32(dr["ApplyID"]);
            apply.GiftID = Convert.ToInt32(dr["GiftID"]);
            apply.UserID = Convert.ToInt32(dr["UserID"]);
            apply.TotalCount = Convert.ToInt32(dr["TotalCount"]);
            apply.Price = Convert.ToInt32(dr["Price"]);
            apply.UserDisplayName = Convert.ToString(dr["UserDisplayName"]);
            apply.LastModified = Convert.ToDateTime(dr["LastModified"]);
            apply.DateCreated = Convert.ToDateTime(dr["DateCreated"]);
            // This is an unboxing cast, not a conversion. The column's runtime type must match the
            // enum's underlying type exactly, or it throws InvalidCastException. A differently
            // sized integer column would fail even when its value is in range.
            apply.ApplyStatus = (ConvertibleGiftExchangeApplyStatuses)dr["ApplyStatus"];
            // As with the other entities that carry extended attributes, the row must include the
            // serializer columns read by CommonDataProvider.
            apply.SetSerializerData(CommonDataProvider.PopulateSerializerDataFromIDataReader(dr));
            return apply;
        }
        public static ConvertibleGiftExchangeRecord PopulateConvertibleGiftExchangeRecordFromIDataReader(IDataReader dr)
        {
            // Unlike the apply, the exchange record takes no serializer data, so a plain
            // projection with only these seven columns is enough. Its int and date columns must
            // still be non-null.
            return new ConvertibleGiftExchangeRecord {
                RecordID = Convert.ToInt32(dr["RecordID"])
                , GiftID = Convert.ToInt32(dr["GiftID"])
                , UserID = Convert.ToInt32(dr["UserID"])
                , TotalCount = Convert.ToInt32(dr["TotalCount"])
                , Price = Convert.ToInt32(dr["Price"])
                , UserDisplayName = Convert.ToString(dr["UserDisplayName"])
                , DateCreated = Convert.ToDateTime(dr["DateCreated"])
            };
        }
        /// <summary>
        /// Besides the announcement itself, the row must supply the next and previous thread IDs
        /// and subjects. Those IDs must be non-null, because Convert.ToInt32 throws on DBNull.
        /// </summary>
        public static Announcement PopulateAnnouncementFromIDataReader(IDataReader dr)
        {
            Announcement announcement = new Announcement();
            announcement.ThreadID = Convert.ToInt32(dr["ThreadID"]);
            announcement.PresentAreaID = Convert.ToInt32(dr["PresentAreaID"]);
            announcement.Subject = Convert.ToString(dr["Subject"]);
            announcement.SubjectStyle = Convert.ToString(dr["SubjectStyle"]);
            // Convert.ToBoolean throws on DBNull, so IsHyperLink and IsSticky must be non-null
            // bits. HyperLinkUrl may be null and then reads as "".
            announcement.IsHyperLink = Convert.ToBoolean(dr["IsHyperLink"]);
            announcement.HyperLinkUrl = Convert.ToString(dr["HyperLinkUrl"]);
            announcement.Body = Convert.ToString(dr["Body"]);
            // The status integer is cast with no range check. An unknown value becomes an unnamed
            // AnnouncementStatuses value instead of throwing.
            announcement.AnnouncementStatus = (AnnouncementStatuses)Convert.ToInt32(dr["AnnouncementStatus"]);
            announcement.LastModified = Convert.ToDateTime(dr["LastModified"]);
            announcement.ReleaseDate = Convert.ToDateTime(dr["ReleaseDate"]);
            // ReleaseDate, DateExpired, DateCreated and LastModified are all read with
            // Convert.ToDateTime, so each must be non-null, even for an announcement that never
            // expires.
            announcement.DateExpired = Convert.ToDateTime(dr["DateExpired"]);
            announcement.DateCreated = Convert.ToDateTime(dr["DateCreated"]);
            announcement.UserID = Convert.ToInt32(dr["UserID"]);
            announcement.IPAddress = Convert.ToString(dr["IPAddress"]);
            announcement.HitTimes = Convert.ToInt32(dr["HitTimes"]);
            announcement.IsSticky = Convert.ToBoolean(dr["IsSticky"]);
            announcement.DisplayOrder = Convert.ToInt32(dr["DisplayOrder"]);
            announcement.NextThreadID = Convert.ToInt32(dr["NextThreadID"]);
            announcement.NextThreadSubject = Convert.ToString(dr["NextThreadSubject"]);
            announcement.PrevThreadID = Convert.ToInt32(dr["PrevThreadID"]);
            announcement.PrevThreadSubject = Convert.ToString(dr["PrevThreadSubject"]);

            // Extended attributes are attached after all the plain fields are set. The serializer
            // columns must appear in the same row as the navigation columns.
            announcement.SetSerializerData(CommonDataProvider.PopulateSerializerDataFromIDataReader(dr));

            return announcement;
        }
        /// <summary>
        /// ParentItemID and Depth must be non-null ints for every item, including items with no
        /// parent.
        /// </summary>
        public static CodeItem PopulateCodeItemFromIDataReader(IDataReader dr)
        {
            // CodeSetCode is read as it stands, with no Trim, so it matches other codes only if
            // the stored text has no padding.
            return new CodeItem()
            {
                CodeSetCode = Convert.ToString(dr["CodeSetCode"])
                ,ItemID = Convert.ToInt32(dr["ItemID"])
                ,ParentItemID = Convert.ToInt32(dr["ParentItemID"])
                ,Name = Convert.ToString(dr["Name"])
                ,DisplayOrder = Convert.ToInt32(dr["DisplayOrder"])
                ,Depth = Convert.ToInt32(dr["Depth"])
            };
        }
        /// <summary>
        /// The multilevel flag is read from a column named "IsMultileve". The result set must use
        /// exactly that name, or the indexer throws.
        /// </summary>
        public static CodeSet PopulateCodeSetFromIDataReader(IDataReader dr)
        {
            // Every flag column is read with Convert.ToBoolean, so AllowAddDelete, AllowEdit and
            // the multilevel column must all be non-null.
            return new CodeSet() { 
                Code = Convert.ToString(dr["Code"])
                , Name = Convert.ToString(dr["Name"])
                , IsMultilevel = Convert.ToBoolean(dr["IsMultileve"])
                , AllowAddDelete = Convert.ToBoolean(dr["AllowAddDelete"])
                , AllowEdit = Convert.ToBoolean(dr["AllowEdit"])
            };
        }

        #endregion

    }
}
