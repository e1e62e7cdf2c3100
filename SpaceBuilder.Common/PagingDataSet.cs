using System.Collections.Generic;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// One page of a list: its records, its index (1 is the first page), the page size and the
    /// total count of the list.
    /// </summary>
    public class PagingDataSet<T>
    {
        public PagingDataSet(IList<T> records)
        {
            Records = records;
        }

        public IList<T> Records { get; private set; }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }

        public int TotalRecords { get; set; }
    }
}
