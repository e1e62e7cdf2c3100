using System.Collections.Generic;
using System.Linq;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A block of IDs read at once (the first pages of a list, or one page), with the total count
    /// of the list in the store. Pages are cut from the block; page indexes start at 1.
    /// </summary>
    public class BlockPagingID
    {
        private List<int> ids;
        /// <summary>
        /// Records of the list that the block does not hold, so that inserting into or removing
        /// from the block changes TotalRecords with it.
        /// </summary>
        private int recordsNotHeld;

        public BlockPagingID(List<int> ids)
            : this(ids, ids.Count)
        {
        }

        public BlockPagingID(List<int> ids, int totalRecords)
        {
            this.ids = ids;
            this.recordsNotHeld = totalRecords - ids.Count;
        }

        public int TotalRecords
        {
            get { return ids.Count + recordsNotHeld; }
        }

        /// <summary>
        /// How many IDs the block holds.
        /// </summary>
        public int Count
        {
            get { return ids.Count; }
        }

        /// <summary>
        /// Adds the IDs the block does not hold yet, in front, largest first (lists run newest
        /// first).
        /// </summary>
        public void UnionIDs(List<int> idsToAdd)
        {
            foreach (int id in idsToAdd.Except(ids).OrderBy(id => id).ToList())
                InsertIntoFirst(id);
        }

        /// <summary>
        /// Removes the IDs from the block.
        /// </summary>
        public void ExceptIDs(List<int> idsToRemove)
        {
            foreach (int id in idsToRemove)
                Remove(id);
        }

        public void InsertIntoFirst(int id)
        {
            ids.Insert(0, id);
        }

        public void Remove(int id)
        {
            ids.Remove(id);
        }

        /// <summary>
        /// The IDs of page pageIndex (1 is the first page); fewer or none past the block's end.
        /// </summary>
        public List<int> GetPagingIDs(int pageSize, int pageIndex)
        {
            return ids.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
        }

        public List<int> GetTopIDs(int topNumber)
        {
            return ids.Take(topNumber).ToList();
        }

        /// <summary>
        /// The block's own list, not a copy.
        /// </summary>
        public List<int> GetAll()
        {
            return ids;
        }
    }
}
