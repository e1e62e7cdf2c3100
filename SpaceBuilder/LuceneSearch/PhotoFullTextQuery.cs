using SpaceBuilder.Photo;

namespace SpaceBuilder.LuceneSearch
{
    /// <summary>
    /// What a photo search asks for; 0 or less, null or empty leave a condition out.
    /// </summary>
    public class PhotoFullTextQuery
    {
        int pageIndex = 1;

        /// <summary>
        /// From 1; values below 1 read as 1.
        /// </summary>
        public int PageIndex
        {
            set { pageIndex = value; }
            get { return pageIndex < 1 ? 1 : pageIndex; }
        }

        public int PageSize = 20;

        /// <summary>
        /// Only the photos of this member.
        /// </summary>
        public int SearchScopeUserID = -1;

        public int SiteCategoryID = -1;

        /// <summary>
        /// Whether photos of the site category's descendants count too.
        /// </summary>
        public bool IncludeSiteCategoryDescendant = false;

        /// <summary>
        /// Only public photos.
        /// </summary>
        public bool IsPublicFilter = false;

        /// <summary>
        /// Words looked for in the subject, body, tags and author.
        /// </summary>
        public string Keyword { get; set; }

        public string TagName = string.Empty;

        public string Author = string.Empty;

        public FullTextQueryPhotosSortBy SortBy = FullTextQueryPhotosSortBy.Relevance;
    }
}
