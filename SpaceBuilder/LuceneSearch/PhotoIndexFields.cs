/*
 * Holds the field names of the documents in the photo index, one per field. Each value is the same
 * as its member's name.
 */
namespace SpaceBuilder.LuceneSearch
{
    public class PhotoIndexFields
    {
        /// <summary>
        /// These are static readonly rather than const, so their values are read at run time and
        /// other assemblies pick up a changed value without being rebuilt.
        /// </summary>
        public static readonly string UserID = "UserID";
        public static readonly string ThreadID = "ThreadID";
        public static readonly string Author = "Author";
        public static readonly string Subject = "Subject";
        public static readonly string Body = "Body";
        public static readonly string Tags = "Tags";
        public static readonly string UserCategoryID = "UserCategoryID";
        public static readonly string SiteCategoryID = "SiteCategoryID";
        public static readonly string PrivacyStatus = "PrivacyStatus";
        public static readonly string AuditingStatus = "AuditingStatus";
        public static readonly string PostDate = "PostDate";
        public static readonly string LastUpdatedDate = "LastUpdatedDate";
    }
}
