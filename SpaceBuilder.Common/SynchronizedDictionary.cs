/*
 * Wraps a Dictionary so that every read, write and key test holds the same private lock, one call
 * at a time.
 */
using System.Collections;
using System.Collections.Generic;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A dictionary that several threads may use at once. Enumeration walks a copy taken under
    /// the lock.
    /// </summary>
    public class SynchronizedDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        /// <summary>
        /// Touched only while syncRoot is held.
        /// </summary>
        private readonly Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();
        private readonly object syncRoot = new object();

        public TValue this[TKey key]
        {
            get
            {
                // A missing key throws KeyNotFoundException, as Dictionary does.
                lock (syncRoot)
                    return dictionary[key];
            }
            set
            {
                lock (syncRoot)
                    dictionary[key] = value;
            }
        }

        public bool ContainsKey(TKey key)
        {
            lock (syncRoot)
                return dictionary.ContainsKey(key);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            List<KeyValuePair<TKey, TValue>> copy;
            lock (syncRoot)
                copy = new List<KeyValuePair<TKey, TValue>>(dictionary);
            // The snapshot is walked after the lock is released, so writes made during a foreach
            // neither block nor break it and are not seen.
            return copy.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
