namespace SpaceBuilder.LuceneSearch
{
    /// <summary>
    /// A kind of full-text search of the site (one per application that has one): its code, its
    /// index and the page that searches it.
    /// </summary>
    public abstract class SearchTypeSettingsBase
    {
        /// <summary>
        /// The code that names this kind of search.
        /// </summary>
        public abstract string SearchTypeCode { get; }

        /// <summary>
        /// The application whose content the index holds.
        /// </summary>
        public abstract int ApplicationID { get; }

        /// <summary>
        /// The folder of the index, under the site's index folder.
        /// </summary>
        public abstract string IndexFileDirectory { get; }

        /// <summary>
        /// Whether the search is done by another kind of search rather than an index of its own.
        /// </summary>
        public abstract bool IsSimulated { get; }

        /// <summary>
        /// The URL of the page that searches this index.
        /// </summary>
        public abstract string SearchAtionUrl { get; }

        /// <summary>
        /// Builds the index anew in the folder indexPath from the application's content.
        /// </summary>
        public abstract void InitializeIndex(string indexPath);
    }
}
