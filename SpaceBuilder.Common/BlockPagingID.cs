using System.Collections.Generic;
using System.Linq;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A block of IDs read at once (the first pages of a list, or one page), with the total count
    /// of the list in the store. Pages are cut from the block; page indexes start at 1.
    /// </summary>
    public class BlockPagingID : BlockPagingData<int>
    {
        public BlockPagingID(List<int> ids)
            : base(ids)
        {
        }

        public BlockPagingID(List<int> ids, int totalRecords)
            : base(ids, totalRecords)
        {
        }

        /// <summary>
        /// How many IDs the block holds.
        /// </summary>
        public int Count
        {
            get { return GetAll().Count; }
        }

        /// <summary>
        /// Adds the IDs the block does not hold yet, in front, largest first (lists run newest
        /// first).
        /// </summary>
        public void UnionIDs(List<int> idsToAdd)
        {
            foreach (int id in idsToAdd.Except(GetAll()).OrderBy(id => id).ToList())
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

        public void Remove(int id)
        {
            GetAll().Remove(id);
        }

        public List<int> GetPagingIDs(int pageSize, int pageIndex)
        {
            return GetPagingDatas(pageSize, pageIndex);
        }

        public List<int> GetTopIDs(int topNumber)
        {
            return GetTopDatas(topNumber);
        }
    }
}
