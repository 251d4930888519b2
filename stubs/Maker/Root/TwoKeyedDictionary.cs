// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;
using System.Collections.Generic;

namespace CALRIRIX.GeneralFunctionLibrary
{
    /// <summary>
    /// A dictionary whose entries are found by a pair of keys. Thread-safe.
    /// </summary>
    public class TwoKeyedDictionary<TKey1, TKey2, TValue>
    {
        private readonly Dictionary<Tuple<TKey1, TKey2>, TValue> _items = new Dictionary<Tuple<TKey1, TKey2>, TValue>();
        private readonly object _sync = new object();

        /// <summary>
        /// Adds the value under the two keys. Returns false, keeping the value already there, when
        /// the pair is present.
        /// </summary>
        public bool TryAdd(TKey1 key1, TKey2 key2, TValue value)
        {
            var key = Tuple.Create(key1, key2);
            lock (_sync)
            {
                if (_items.ContainsKey(key))
                    return false;
                _items.Add(key, value);
                return true;
            }
        }

        /// <summary>
        /// Sets the value under the two keys, replacing any value already there.
        /// </summary>
        public TValue this[TKey1 key1, TKey2 key2]
        {
            set
            {
                lock (_sync)
                {
                    _items[Tuple.Create(key1, key2)] = value;
                }
            }
        }

        public bool TryGetValue(TKey1 key1, TKey2 key2, out TValue value)
        {
            lock (_sync)
            {
                return _items.TryGetValue(Tuple.Create(key1, key2), out value);
            }
        }
    }
}
