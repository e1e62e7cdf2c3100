using System.Collections.Generic;
using SpaceBuilder.Common;

namespace SpaceBuilder.LuceneSearch
{
    /// <summary>
    /// A page of search results with the number of all hits.
    /// </summary>
    public class SearchResultDataSet<T> : PagingDataSet<T>
    {
        /// <summary>
        /// No results.
        /// </summary>
        public SearchResultDataSet()
            : base(new List<T>())
        {
        }

        public SearchResultDataSet(IList<T> records)
            : base(records)
        {
        }
    }
}
