/*
 * Declares the abstract data layer for photos. The static constructor builds one shared provider
 * from the configured provider settings, and Instance hands it out. Static helpers map IDataReader
 * rows into sections, photos, comments and ratings for concrete providers to reuse. Image metadata
 * is kept as entries of key, type and value. ConvertMetadataToXML flattens a Metadata object into
 * an entries element. PopulateMetadataFromIDataReader, with ReadMetadataValue, turns one stored
 * entry back into a typed value on the matching directory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Xml;
using System.Text;

using SpaceBuilder.Common;
using SpaceBuilder.Caching;
using SpaceBuilder.Utils;

using MiroVel.ImageMetadata;

namespace SpaceBuilder.Photo
{
    /// <summary>
    /// Callers reach the storage operations only through Instance(). The static mapping and
    /// metadata helpers need no instance.
    /// </summary>
    public abstract class PhotoDataProvider
    {

        #region Singleton & Provider

        /// <summary>
        /// Name of the Provider that is in the config file
        /// </summary>
        public readonly static string PhotoDataProviderName = "PhotoDataProvider";

        /// <summary>
        /// Set once by the static constructor from the provider named PhotoDataProviderName. It
        /// stays null if the cast to PhotoDataProvider fails.
        /// </summary>
        private static volatile PhotoDataProvider _defaultInstance = null;

        /// <summary>
        /// Gets the current <see cref="PhotoDataProvider"/>
        /// </summary>
        /// <returns>Returns an instance</returns>
        public static PhotoDataProvider Instance()
        {
            // Returns the value that CreateDefaultCommonProvider stored. It is null when the
            // configured provider is not a PhotoDataProvider, and callers such as PhotoSections
            // dereference the result directly.
            return _defaultInstance;
        }

        #endregion

        /// <summary>
        /// Creates the default data provider
        /// </summary>
        static PhotoDataProvider()
        {
            // The runtime runs this once, before the first use of any static member. An exception
            // thrown while reading configuration reaches callers as a TypeInitializationException.
            CreateDefaultCommonProvider();     
        }

        /// <summary>
        /// Refer to the namings of web.config
        /// </summary>
        private static void CreateDefaultCommonProvider()
        {
            //get the application
            SpaceBuilder.Common.SPBConfig config = SpaceBuilder.Common.SPBConfig.Instance();

            //get the provider configuration based on the name. 
            Provider providerSettings = config.Providers[PhotoDataProviderName];

            //create the provider from its configuration
            _defaultInstance = DataProviders.CreateInstance(providerSettings) as PhotoDataProvider;
        }

        #region Section

        /// <summary>
        /// Reads from an IDataReader and translates it into a PhotoSection object.
        /// </summary>
        public static PhotoSection PopulatePhotoSectionFromIDataReader(IDataReader dr)
        {
            // Every column named here must be present in the reader. Convert throws
            // InvalidCastException when it turns DBNull into a number, boolean or date, so only
            // the four MostRecent columns may hold nulls.
            PhotoSection photoSection = new PhotoSection();

            photoSection.OwnerUserID = Convert.ToInt32(dr["OwnerUserID"]);
            photoSection.SectionName = Convert.ToString(dr["SectionName"]);
            photoSection.Description = Convert.ToString(dr["Description"]);
            photoSection.IsActive = Convert.ToBoolean(dr["IsActive"]);
            photoSection.EnableSearch = Convert.ToBoolean(dr["EnableSearch"]);
            photoSection.DateCreated = Convert.ToDateTime(dr["DateCreated"]);

            // A null in any MostRecent column leaves that property at the value a new PhotoSection
            // starts with, instead of throwing.
            if (dr["MostRecentPostDate"] != DBNull.Value)
                photoSection.MostRecentPostDate = Convert.ToDateTime(dr["MostRecentPostDate"]);
            if(dr["MostRecentThreadID"] != DBNull.Value)
                photoSection.MostRecentThreadID = Convert.ToInt32(dr["MostRecentThreadID"]);
            if (dr["MostRecentThreadSubject"] != DBNull.Value)
                photoSection.MostRecentThreadSubject = Convert.ToString(dr["MostRecentThreadSubject"]);
            if(dr["MostRecentThreadSummary"] != DBNull.Value)
                photoSection.MostRecentThreadSummary = Convert.ToString(dr["MostRecentThreadSummary"]);

            photoSection.PhotoCount = Convert.ToInt32(dr["PhotoCount"]);
            photoSection.CommentCount = Convert.ToInt32(dr["CommentCount"]);

            photoSection.Points = Convert.ToInt32(dr["Points"]);
            photoSection.HitTimes = Convert.ToInt32(dr["HitTimes"]);
            photoSection.StageHitTimes = Convert.ToInt32(dr["StageHitTimes"]);

            // Extra properties come from the same row through the shared CommonDataProvider helper
            // and are attached with SetSerializerData.
            photoSection.SetSerializerData(CommonDataProvider.PopulateSerializerDataFromIDataReader(dr));

            return photoSection;
        }

        public abstract PhotoSection CreateUpdateSection(PhotoSection photoSection, DataProviderAction action);
        public abstract void DeleteSection(int ownerUserID);
        public abstract PhotoSection GetSection(int ownerUserID);
        public abstract BlockPagingID GetSectionIDsSortBy(PhotoSectionsSortBy sortBy, int maxRecords, PhotoSectionActiveStatus? photoActiveStatus, bool onlyShowHasContent);
        public abstract BlockPagingID GetSectionIDsOfFriends(int userID);
        public abstract void ExecPhotoSectionResetStatistics(List<int> list);
        #endregion

        #region Photo

        /// <summary>
        /// Reads from an IDataReader and translates it into a Photo(Thread) object.
        /// </summary>
        public static PhotoThread PopulatePhotoFromIDataReader(IDataReader dr)
        {
            // Passes false, so readers that lack the PrevThreadID and NextThreadID columns can
            // still be mapped.
            return PopulatePhotoFromIDataReader(dr, false);
        }

        public static PhotoThread PopulatePhotoFromIDataReader(IDataReader dr, bool getPreAndNext)
        {
            // As with sections, each column is read by name and converted with no DBNull checks.
            // Every column, StickyDate and LastRepliedDate included, must therefore be present and
            // non-null.
            PhotoThread thread = new PhotoThread();

            thread.ThreadID = Convert.ToInt32(dr["ThreadID"]);
            thread.OwnerUserID = Convert.ToInt32(dr["OwnerUserID"]);
            thread.UserCategoryID = Convert.ToInt32(dr["UserCategoryID"]);
            thread.SiteCategoryID = Convert.ToInt32(dr["SiteCategoryID"]);

            thread.Author = Convert.ToString(dr["Author"]);
            thread.PostDate = Convert.ToDateTime(dr["PostDate"]);
            thread.LastRepliedDate= Convert.ToDateTime(dr["LastRepliedDate"]);
            // The status columns hold an enum's integer value. The cast does not validate, so a
            // stored number with no matching member still becomes an AuditingStatuses or
            // PrivacyStatuses value.
            thread.AuditingStatus = (AuditingStatuses)Convert.ToInt32(dr["AuditingStatus"]);
            thread.PrivacyStatus = (PrivacyStatuses)Convert.ToInt32(dr["PrivacyStatus"]);
            thread.IsLocked = Convert.ToBoolean(dr["IsLocked"]);
            thread.IsEssential = Convert.ToBoolean(dr["IsEssential"]);
            thread.SpecialOrder = Convert.ToInt32(dr["SpecialOrder"]);
            thread.StickyDate = Convert.ToDateTime(dr["StickyDate"]);
            thread.HitTimes = Convert.ToInt32(dr["HitTimes"]);
            thread.CommentCount = Convert.ToInt32(dr["CommentCount"]);
            thread.RssViewTimes = Convert.ToInt32(dr["RssViewTimes"]);
            thread.RatingSum = Convert.ToInt32(dr["RatingSum"]);
            thread.TotalRatings = Convert.ToInt32(dr["TotalRatings"]);

            thread.Subject = Convert.ToString(dr["Subject"]);
            thread.UserHostAddress = Convert.ToString(dr["UserHostAddress"]);

            //Attachment
            thread.Attachment = new Attachment(PhotoAttachmentManager.Instance().StorageProviderName,
                Convert.ToString(dr["FileName"]));

            // The attachment pairs the storage provider that PhotoAttachmentManager currently
            // names with the stored FileName. Its type, size and pixel dimensions come from the
            // same row.
            thread.Attachment.ContentType = Convert.ToString(dr["ContentType"]);
            thread.Attachment.ContentSize = Convert.ToInt32(dr["ContentSize"]);
            thread.Attachment.Height = Convert.ToInt32(dr["Height"]);
            thread.Attachment.Width = Convert.ToInt32(dr["Width"]);
            // No creation date is read for the attachment, so it reuses the photo's PostDate.
            thread.Attachment.DateCreated = thread.PostDate;
            if (getPreAndNext)
            {
                // Pass true only for readers that supply these two columns; for any other reader
                // the lookup fails and no photo is returned.
                thread.PrevThreadID = Convert.ToInt32(dr["PrevThreadID"]);
                thread.NextThreadID = Convert.ToInt32(dr["NextThreadID"]);
            }

            thread.SetSerializerData(CommonDataProvider.PopulateSerializerDataFromIDataReader(dr));

            return thread;
        }

        public abstract void CreatePhoto(PhotoThread photo);
        public abstract void UpdatePhoto(PhotoThread photo);
        public abstract void DeletePhoto(int threadID);
        /// <summary>
        /// These batch operations take a list of thread IDs, so one call gives many photos the same
        /// status, category, sticky order or essential flag.
        /// </summary>
        public abstract void UpdateThreadAuditingStatus(List<int> threadIDs, AuditingStatuses auditingStatus);
        public abstract void UpdateThreadPrivacyStatus(List<int> threadIDs, PrivacyStatuses privacyStatus);
        public abstract void UpdatePhotosSiteCategory(List<int> threadIDs, int siteCategoryID);
        public abstract void UpdatePhotosUserCategory(List<int> threadIDs, int userCategoryID);

        public abstract PhotoThread GetPhoto(int threadID);
        
        public abstract List<int> GetThreadIDs(int ownerUserID);
        public abstract BlockPagingID GetPhotoIDsSortBy(PhotoSortBy sortBy, int? categoryID, string tagName,
            int maxRecords, PrivacyStatusesForDisplay? privacyStatusForDisplay, AuditingStatusesForDisplay? auditingStatusForDisplay);
        public abstract BlockPagingID GetPhotoIDsForAdmin(int maxRecords, int pageSize, int pageIndex, AuditingStatusesForDisplay? auditingStatusForDisplay, int ownerUserID, string subjectKeywords);
        public abstract BlockPagingID GetPhotoIDs(int ownerUserID, int? taggedUserID, string tagName, int? userCategoryID,
            PrivacyStatusesForDisplay? privacyStatusForDisplay, AuditingStatusesForDisplay? auditingStatusForDisplay,
            bool readFromWriteDB, int maxRecords, int pageSize, int pageIndex);
        public abstract string GetThreadBody(int threadID);

        #region Sticky & Essential

        public abstract void SetSticky(List<int> threadIDs, int specialOrder);
        public abstract void SetEssential(List<int> threadIDs, bool isEssential);

        #endregion

        #endregion

        #region Photo Comment

        /// <summary>
        /// Reads from an IDataReader and translates it into a Comment object.
        /// </summary>
        public static PhotoComment PopulatePhotoCommentFromIDataReader(IDataReader reader)
        {
            // Maps one comment row. As in the other mappers, no column is checked for DBNull, and
            // AuditingStatus is cast from its stored integer without validation.
            PhotoComment comment = new PhotoComment();

            comment.PostID = Convert.ToInt32(reader["PostID"]);
            comment.ParentID = Convert.ToInt32(reader["ParentID"]);
            comment.ThreadID = Convert.ToInt32(reader["ThreadID"]);
            comment.OwnerUserID = Convert.ToInt32(reader["OwnerUserID"]);
            comment.UserID = Convert.ToInt32(reader["UserID"]);
            comment.Author = Convert.ToString(reader["Author"]);
            comment.Body = Convert.ToString(reader["Body"]);
            comment.IsApproved = Convert.ToBoolean(reader["IsApproved"]);
            comment.AuditingStatus = (AuditingStatuses)Convert.ToInt32(reader["AuditingStatus"]);
            comment.UserHostAddress = Convert.ToString(reader["UserHostAddress"]);
            comment.PostDate = Convert.ToDateTime(reader["PostDate"]);

            comment.SetSerializerData(CommonDataProvider.PopulateSerializerDataFromIDataReader(reader));
            return comment;
        }

        public abstract void CreateComment(PhotoComment comment);
        public abstract void DeleteComment(int postID);
        public abstract void ApproveComments(List<int> postIDs, bool isApproved);
        public abstract void UpdateCommentAuditingStatus(List<int> postIDs, AuditingStatuses auditingStatus);
        public abstract PhotoComment GetComment(int postID);
        public abstract BlockPagingID GetPhotoCommentIDsOfThread(AuditingStatusesForDisplay auditingStatusForDisplay, int maxRecords, int pageSize, int pageIndex, int threadID);

        public abstract BlockPagingID GetPhotoCommentIDs(int ownerUserID,
            ApprovalStatuses? approvalStatus, AuditingStatusesForDisplay? auditingStatusForDisplay,
            bool readFromWriteDB,
            int maxRecords, int pageSize, int pageIndex);

        public abstract BlockPagingID GetPhotoCommentIDsForAdmin(int maxRecords, int pageSize, int pageIndex, AuditingStatusesForDisplay? auditingStatusForDisplay, int? userID, string bodyKeywords);
        #endregion

        #region UpdateSiteCategories

        public abstract void UpdatePhotoSiteCategories(int fromSiteCategoryID, int toSiteCategoryID);

        #endregion

        #region Metadata

        public static void PopulateMetadataFromIDataReader(IDataRecord dr, Metadata metadata)
        {
            // Any failure is swallowed by the empty catch, so a bad row only leaves its tag unset
            // and later rows still load. Failures include an unknown directory type, a non-numeric
            // tag, a missing column, or a value that will not convert.
            try {
                string metaKey = (string)dr["MetaKey"];
                // MetaKey has the shape DirectoryTypeFullName:tag that ConvertMetadataToXML
                // writes. For example, Ns.SampleDirectory:5 splits into the type name
                // Ns.SampleDirectory and tag 5. Keys without a colon are ignored.
                if (metaKey.IndexOf(":") == -1) return;

                string metaDirType = metaKey.Substring(0, metaKey.IndexOf(":"));
                int metaTag = int.Parse(metaKey.Substring(metaKey.IndexOf(":") + 1));
                // Directory types are resolved from the MiroVel.ImageMetadata assembly. GetType
                // returns null for an unknown name, and the exception that follows is caught
                // below.
                Type dirType = Type.GetType(metaDirType + ", MiroVel.ImageMetadata");
                Directory dir = metadata.GetDirectory(dirType);

                // Both columns are cast straight to string, so a DBNull in either throws and the
                // row is skipped. A null result leaves the tag unset.
                object metaValue = ReadMetadataValue((string)dr["MetaType"], (string)dr["MetaValue"]);
                if (metaValue != null)
                    dir.SetObject(metaTag, metaValue);
            }
            catch {
            }
        }

        /// <summary>
        /// Rebuilds a typed value from a type name and the text that ConvertMetadataValue produced,
        /// recursing for arrays. Example: type System.Int32[] with value 1,2,3, loses its trailing
        /// comma and splits into three strings. It builds an Int32 array of length 3 through the
        /// array type's constructor, then fills each slot by parsing System.Int32 with ChangeType.
        /// </summary>
        private static object ReadMetadataValue(string type, string val) {
            // Type names that contain JpegComp, and empty values, both give null. Both callers
            // read null as "set nothing".
            if (type.IndexOf("JpegComp") != -1) return null;
            if (string.IsNullOrEmpty(val)) return null;

            object metaObj;
            if (type.EndsWith("[]")) {
                string itemType = type.Replace("[]", "");
                if (val.EndsWith(",")) val = val.Substring(0, val.Length - 1);
                string[] metaVals = val.Split(',');

                // Rational lives in the MiroVel.ImageMetadata assembly, so its array type name
                // needs that suffix before Type.GetType can find it; framework arrays such as
                // System.Int32[] resolve without it. itemType was taken before the suffix was
                // added, so each element falls into the Rational branch by name.
                if (type.EndsWith("Rational[]")) type += ", MiroVel.ImageMetadata";
                Type objectType = Type.GetType(type);
                System.Reflection.ConstructorInfo[] ctors = objectType.GetConstructors();
                metaObj = ctors[0].Invoke(new object[] { metaVals.Length });

                for (int i = 0; i < metaVals.Length; i++) {
                    object subObj = ReadMetadataValue(itemType, metaVals[i]);
                    // A null element leaves its array slot at the default value.
                    if (subObj != null)
                        ((Array)metaObj).SetValue(subObj, i);
                }
            } else if (type.EndsWith("Rational")) {
                metaObj = new MiroVel.ImageMetadata.Lang.Rational(val);
            } else if (type.EndsWith("JpegComponent")) {
                string[] metaVals = val.Split(',');
                metaObj = new MiroVel.ImageMetadata.Jpeg.JpegComponent(int.Parse(metaVals[0]), int.Parse(metaVals[1]), int.Parse(metaVals[2]));
            } else {
                // Any other type name is resolved with Type.GetType and parsed with
                // Convert.ChangeType under the current culture. A name that does not resolve makes
                // ChangeType throw, and the catch in PopulateMetadataFromIDataReader absorbs it.
                metaObj = Convert.ChangeType(val, Type.GetType(type));
            }

            return metaObj;
        }

        public static object ConvertMetadataToXML(Metadata metadata) {
            // Returns DBNull.Value instead of a string when there is nothing to store, which is
            // why the return type is object.
            if (metadata == null || metadata.GetDirectoryCount() == 0)
                return DBNull.Value;

            System.IO.StringWriter sw = new System.IO.StringWriter();
            XmlTextWriter xw = new XmlTextWriter(sw);
            xw.WriteStartElement("entries");
            foreach (Directory dir in metadata.DirectoryList) {
                IEnumerator tagIt = dir.GetTagIterator();
                while (tagIt.MoveNext()) {
                    Tag tag = (Tag)tagIt.Current;
                    // Tags whose names mark them as unknown, and raw byte[] values, are left out,
                    // so they never come back when the entries are read.
                    if (tag.GetTagName().IndexOf("Unknown") >= 0)
                        continue;

                    int tagType = tag.GetTagType();
                    object tagObj = dir.GetObject(tagType);
                    if (tagObj is byte[]) {
                        continue;
                    }
                    xw.WriteStartElement("entry");
                    // The key joins the directory object's runtime full type name and the numeric
                    // tag. PopulateMetadataFromIDataReader splits this form at the colon and
                    // resolves it in the MiroVel.ImageMetadata assembly.
                    xw.WriteAttributeString("key", dir.GetType().FullName + ":" + tagType);
                    // The type attribute is the value's full CLR type name, for example
                    // System.Int32[] for an int array. ReadMetadataValue uses it to choose how to
                    // parse the value.
                    xw.WriteAttributeString("type", tagObj.GetType().FullName);
                    xw.WriteAttributeString("value", ConvertMetadataValue(tagObj));
                    xw.WriteEndElement();
                }
            }
            // Closing the writer also closes the open entries element before the text is taken
            // from the StringWriter.
            xw.Close();

            string metaXml = sw.ToString();
            // Strips character references such as "&#1;" that XmlTextWriter emits for control
            // characters, because these are invalid in XML 1.0 when they are stored.
            metaXml = System.Text.RegularExpressions.Regex.Replace(metaXml, @"&#[\w]+;", string.Empty);

            return StringUtils.CleanInvalidCharsForXML(metaXml);
        }

        /// <summary>
        /// Produces the text that ReadMetadataValue parses back. DateTime uses a fixed yyyy-MM-dd
        /// HH:mm:ss pattern, and arrays become comma-joined elements, for example an int array of
        /// 1, 2 and 3 becomes 1,2,3. Anything else goes through Convert.ToString.
        /// </summary>
        private static string ConvertMetadataValue(object obj) {
            if (obj is DateTime)
                return ((DateTime)obj).ToString("yyyy-MM-dd HH:mm:ss");
            else if (obj is Array) {
                Array array = (Array)obj;
                StringBuilder val = new StringBuilder();

                // Adds a comma after every element except the last. An empty array gives an
                // empty value.
                for (int i = 0; i < array.Length-1; i ++)
                    val.AppendFormat("{0},", array.GetValue(i));

                if (array.Length > 0)
                    val.Append(array.GetValue(array.Length - 1));
                return val.ToString();
            } else
                return Convert.ToString(obj);
        }

        public abstract void UpdatePhotoMetadata(int threadID, Metadata metadata);
        public abstract Metadata GetPhotoMetadata(int threadID);



        #endregion

        #region Rating Operation

        /// <summary>
        /// Reads from an IDataReader and translates it into a Rating object.
        /// </summary>
        public static Rating PopulateRatingFromIDataReader(IDataReader dr)
        {
            // Unlike the other mappers, this one reads only four columns. ItemID is filled from
            // the ThreadID column, so each rating is tied to a photo thread.
            Rating rate = new Rating();

            rate.UserID = Convert.ToInt32(dr["UserID"]);
            rate.ItemID = Convert.ToInt32(dr["ThreadID"]);
            rate.Rate = Convert.ToInt32(dr["Rate"]);
            rate.Author = Convert.ToString(dr["Author"]);

            return rate;
        }

        public abstract void Rate(Rating rating);
        public abstract List<Rating> GetRatings(int itemID, int topNumber);

        #endregion


        public abstract void DeleteUserAndReassignContent(int userID, string reassignUserName);

        #region Statistics

        public abstract void ExecuteStatistics();
        public abstract Dictionary<PhotoManageableCounts, int> GetManageableCounts();

        /// <summary>
        /// RSS views and web views arrive as two separate maps, each keyed by an int ID with an int
        /// count.
        /// </summary>
        public abstract void SavePhotoCounterQueue(Dictionary<int, int> rssViewCounts,
            Dictionary<int, int> webViewCounts);

        public abstract void SavePhotoSectionCounterQueue(Dictionary<int, int> countObjects);

        #endregion

        #region TagUserInPhoto

        /// <summary>
        /// As with CreateUpdateSection, the DataProviderAction argument chooses between create and
        /// update in a single method.
        /// </summary>
        public abstract TagUserInPhoto CreateUpdateTagUserInPhoto(TagUserInPhoto tuip, DataProviderAction action);
        public abstract void DeleteTagUserInPhoto(int id);
        public abstract List<TagUserInPhoto> GetTagUserInPhotos(int threadID);

        #endregion

    }
}
