namespace SpaceBuilder.LuceneSearch
{
    /// <summary>
    /// A kind of search the site offers: its code, index, page and how its index is built.
    /// </summary>
    public abstract class SearchTypeSettingsBase
    {
        public abstract string SearchTypeCode { get; }

        /// <summary>
        /// The index's folder name under the site's index folder.
        /// </summary>
        public abstract string IndexFileDirectory { get; }

        /// <summary>
        /// The URL of the search page.
        /// </summary>
        public abstract string SearchAtionUrl { get; }

        public abstract bool IsSimulated { get; }

        public abstract int ApplicationID { get; }

        /// <summary>
        /// Builds the index anew in the folder.
        /// </summary>
        public abstract void InitializeIndex(string indexPath);
    }
}
