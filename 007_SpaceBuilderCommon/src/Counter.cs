using System.Collections.Generic;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Saves counts that are increased in memory, in batches: IncreaseCount queues an increase,
    /// and the scheduler calls ExecQueue of each configured counter at its interval, which
    /// dequeues the increases of its count types and saves them.
    /// </summary>
    public abstract class Counter
    {
        /// <summary>
        /// For each count type, the queued increase of each item ID.
        /// </summary>
        private static readonly Dictionary<IncreasableCountTypes, Dictionary<int, int>> queues = new Dictionary<IncreasableCountTypes, Dictionary<int, int>>();
        private static readonly object lockObject = new object();

        /// <summary>
        /// Saves the queued increases; returns how many items were saved.
        /// </summary>
        public abstract int ExecQueue();

        /// <summary>
        /// Queues an increase by one of the item's count.
        /// </summary>
        public static void IncreaseCount(IncreasableCountTypes countType, int itemID)
        {
            lock (lockObject)
            {
                Dictionary<int, int> queue;
                if (!queues.TryGetValue(countType, out queue))
                {
                    queue = new Dictionary<int, int>();
                    queues[countType] = queue;
                }
                int count;
                queue.TryGetValue(itemID, out count);
                queue[itemID] = count + 1;
            }
        }

        /// <summary>
        /// Takes the queued increases of the count type (item ID to increase), leaving its queue
        /// empty; an empty dictionary when nothing is queued.
        /// </summary>
        protected Dictionary<int, int> DequeueIncreaseCounts(IncreasableCountTypes countType)
        {
            lock (lockObject)
            {
                Dictionary<int, int> queue;
                if (!queues.TryGetValue(countType, out queue))
                    return new Dictionary<int, int>();
                queues.Remove(countType);
                return queue;
            }
        }
    }
}
