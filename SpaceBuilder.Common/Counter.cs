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
        /// For each counter class and count type, the queued increase of each item ID.
        /// </summary>
        private static readonly Dictionary<System.Tuple<System.Type, IncreasableCountTypes>, Dictionary<int, int>> queues = new Dictionary<System.Tuple<System.Type, IncreasableCountTypes>, Dictionary<int, int>>();
        /// <summary>
        /// For each counter class, the IDs whose counts it is to work out again from the store.
        /// </summary>
        private static readonly Dictionary<System.Type, List<int>> reCounts = new Dictionary<System.Type, List<int>>();
        private static readonly object lockObject = new object();

        /// <summary>
        /// Saves the queued increases; returns how many items were saved.
        /// </summary>
        public abstract int ExecQueue();

        /// <summary>
        /// Queues an increase by one of the item's count, for the counter of class TCounter.
        /// </summary>
        public static void IncreaseCount<TCounter>(IncreasableCountTypes countType, int itemID) where TCounter : Counter
        {
            lock (lockObject)
            {
                System.Tuple<System.Type, IncreasableCountTypes> key = System.Tuple.Create(typeof(TCounter), countType);
                Dictionary<int, int> queue;
                if (!queues.TryGetValue(key, out queue))
                {
                    queue = new Dictionary<int, int>();
                    queues[key] = queue;
                }
                int count;
                queue.TryGetValue(itemID, out count);
                queue[itemID] = count + 1;
            }
        }

        /// <summary>
        /// Queues the item for the counter of class TCounter to count again from the store.
        /// </summary>
        public static void ReCount<TCounter>(int itemID) where TCounter : Counter
        {
            lock (lockObject)
            {
                List<int> queue;
                if (!reCounts.TryGetValue(typeof(TCounter), out queue))
                {
                    queue = new List<int>();
                    reCounts[typeof(TCounter)] = queue;
                }
                if (!queue.Contains(itemID))
                    queue.Add(itemID);
            }
        }

        /// <summary>
        /// Takes the IDs queued for this counter to count again, leaving its queue empty; an empty
        /// list when none is queued.
        /// </summary>
        protected List<int> DequeueReCounts()
        {
            lock (lockObject)
            {
                List<int> queue;
                if (!reCounts.TryGetValue(GetType(), out queue))
                    return new List<int>();
                reCounts.Remove(GetType());
                return queue;
            }
        }

        /// <summary>
        /// Takes the increases of the count type queued for this counter (item ID to increase),
        /// leaving its queue empty; an empty dictionary when nothing is queued.
        /// </summary>
        protected Dictionary<int, int> DequeueIncreaseCounts(IncreasableCountTypes countType)
        {
            lock (lockObject)
            {
                System.Tuple<System.Type, IncreasableCountTypes> key = System.Tuple.Create(GetType(), countType);
                Dictionary<int, int> queue;
                if (!queues.TryGetValue(key, out queue))
                    return new Dictionary<int, int>();
                queues.Remove(key);
                return queue;
            }
        }
    }
}
