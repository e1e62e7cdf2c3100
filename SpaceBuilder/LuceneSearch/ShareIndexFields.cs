/*
 * Names the fields that ShareSearchManager writes into each share's Lucene document. Queries must
 * use these same strings, so a changed value matches no documents already indexed under the old
 * name until the index is built again.
 */
namespace SpaceBuilder.LuceneSearch
{
    /// <summary>
    /// The field names of the share index's documents.
    /// </summary>
    public static class ShareIndexFields
    {
        public static readonly string ThreadID = "ThreadID";
        public static readonly string UserID = "UserID";
        public static readonly string Author = "Author";
        public static readonly string Subject = "Subject";
        public static readonly string Body = "Body";
        public static readonly string URL = "URL";
        public static readonly string SiteCategoryID = "SiteCategoryID";
        public static readonly string MediaType = "MediaType";
        public static readonly string ApplicationID = "ApplicationID";
        public static readonly string PrivacyStatus = "PrivacyStatus";
        public static readonly string DateCreated = "DateCreated";
    }
}
