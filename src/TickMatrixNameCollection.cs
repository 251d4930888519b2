/*
 * Caches tick matrices by name, filled through UpdateBound and UpdateBounds. Lookups check the
 * cache first and otherwise ask TickMatrixDatabase. UpdateBounds merges each incoming bound into
 * the cache and then saves the collection to the database. GetTickMatrixWithVersion falls back to
 * a default matrix built from the constructor's tick size, while GetTickMatrix returns null when
 * nothing is found.
 */
using System.Collections.Generic;

namespace CALRIRIX.Business
{
    internal class TickMatrixNameCollection
    {
        /// <summary>
        /// Created lazily by the first UpdateBound, so lookups must allow for null.
        /// </summary>
        private Dictionary<string, TickMatrixBoundsCollection> _TickMatricesName;
        private readonly object _padlock = new object();
        private readonly ITickMatrix _DefaultMatrix;
        internal TickMatrixNameCollection(decimal DefaultTickSize)
        {
            _DefaultMatrix = new DefaultTickMatrix(DefaultTickSize);
        }

        public ITickMatrix GetTickMatrix(string tickMatrixName)
        {
            TickMatrixBoundsCollection tickMatrix = null;
            if (!string.IsNullOrEmpty(tickMatrixName))
            {
                lock (_padlock)
                {
                    if (_TickMatricesName != null)
                    {
                        // Cache hits return without a database call; the cache is keyed by name
                        // only.
                        if (_TickMatricesName.TryGetValue(tickMatrixName, out tickMatrix))
                        {
                            return tickMatrix;
                        }
                    }
                    // Database results are not stored in the cache, so every miss queries again.
                    tickMatrix = TickMatrixDatabase.Instance.GetTickMatrix(tickMatrixName);
                }
            }
            return tickMatrix;
        }

        public ITickMatrix GetTickMatrixWithVersion(string tickMatrixName, string version)
        {
            TickMatrixBoundsCollection tickMatrix = null;
            if (!string.IsNullOrEmpty(tickMatrixName) && !string.IsNullOrEmpty(version))
            {
                lock (_padlock)
                {
                    if (_TickMatricesName != null)
                    {
                        // Because the cache ignores version, a cached matrix is returned whatever
                        // version is asked for.
                        if (_TickMatricesName.TryGetValue(tickMatrixName, out tickMatrix))
                        {
                            return tickMatrix;
                        }
                    }
                    tickMatrix = TickMatrixDatabase.Instance.GetTickMatrixWithVersion(tickMatrixName, version);
                }
            }
            // An empty name or version, or a database miss, yields the default matrix rather than
            // null.
            return tickMatrix ?? _DefaultMatrix;
        }

        /// <summary>
        /// Takes no lock of its own; UpdateBounds calls it while holding _padlock. An unknown name
        /// gets a new empty collection before the bound is merged.
        /// </summary>
        public void UpdateBound(string tickMatrixName, TickMatrixBound bound)
        {
            if (bound == null) return;
            if (tickMatrixName == null) return;
            if (_TickMatricesName == null)
            {
                _TickMatricesName = new Dictionary<string, TickMatrixBoundsCollection>();
            }
            TickMatrixBoundsCollection collection = null;
            if (!_TickMatricesName.TryGetValue(tickMatrixName, out collection))
            {
                collection = new TickMatrixBoundsCollection(tickMatrixName);
                _TickMatricesName.Add(tickMatrixName, collection);
            }
            if (collection != null)
            {
                collection.UpdateBoundsWith(bound);
            }
        }

        /// <summary>
        /// Persists each collection as it was passed in, after its bounds have been merged into the
        /// cached collection of the same name.
        /// </summary>
        public void UpdateBounds(IDictionary<string, TickMatrixBoundsCollection> collection)
        {
            lock (_padlock)
            {
                foreach (System.Collections.Generic.KeyValuePair <string, TickMatrixBoundsCollection> data in collection)
                {
                    foreach (var tickBound in data.Value.Bounds)
                    {
                        UpdateBound(data.Key, tickBound);
                    }
                    TickMatrixDatabase.Instance.DBSaveTickMatrix(data.Value);
                }
            }
        }
    }
}
