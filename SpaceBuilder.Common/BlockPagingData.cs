using System;
using System.Collections.Generic;
using System.Linq;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A block of objects read at once (the first pages of a list, or one page), with the total
    /// count of the list in the store. Pages are cut from the block; page indexes start at 1.
    /// </summary>
    public class BlockPagingData<T>
    {
        private List<T> items;
        /// <summary>
        /// Records of the list that the block does not hold, so that inserting into or removing
        /// from the block changes TotalRecords with it.
        /// </summary>
        private int recordsNotHeld;

        public BlockPagingData(List<T> items)
            : this(items, items.Count)
        {
        }

        public BlockPagingData(List<T> items, int totalRecords)
        {
            this.items = items;
            this.recordsNotHeld = totalRecords - items.Count;
        }

        public int TotalRecords
        {
            get { return items.Count + recordsNotHeld; }
        }

        public void InsertIntoFirst(T item)
        {
            items.Insert(0, item);
        }

        public void RemoveAll(Predicate<T> match)
        {
            items.RemoveAll(match);
        }

        /// <summary>
        /// The objects of page pageIndex (1 is the first page); fewer or none past the block's end.
        /// </summary>
        public List<T> GetPagingDatas(int pageSize, int pageIndex)
        {
            return items.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
        }

        public List<T> GetTopDatas(int topNumber)
        {
            return items.Take(topNumber).ToList();
        }

        /// <summary>
        /// The block's own list, not a copy.
        /// </summary>
        public List<T> GetAll()
        {
            return items;
        }
    }
}
