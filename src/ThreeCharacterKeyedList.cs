using System;
using System.Collections.Generic;
using System.Data;

namespace CALRIRIX.Business
{
    ///
    /// This is a mapping 3 levels deep of sorted lists that store
    /// rows in string sort order
    /// It is a map that can find the best 3 character match for a subset
    /// of the nyse
    ///
    public sealed class ThreeCharacterKeyedList
    {
        /// <summary>
        /// Three nested levels keyed by the first, second and third character of the key, ending in
        /// a list sorted by the inner key. Example: key "IBM" stores its row under ['I']['B']['M'].
        /// </summary>
        private readonly Dictionary<char, Dictionary<char, Dictionary<char, SortedList<string, DataRowSafe>>>> m_mainList 
            = new Dictionary<char, Dictionary<char, Dictionary<char, SortedList<string, DataRowSafe>>>>();

        public void AddEntry(string key, string innerKey, DataRow innerValueIn)
        {
            // Null or empty keys are ignored silently rather than throwing.
            if (string.IsNullOrEmpty(key)) return;

            // Keys of one or two characters are padded with spaces so key[1] and key[2] always
            // exist. Example: "F" becomes "F   " and files under ['F'][' '][' '].
            if (key.Length < 3)
                key += "   ";

            // All three levels are built and changed under one lock on the outer dictionary, so a
            // path is never seen half-built by another adder or remover.
            lock (m_mainList)
            {
                // The row is wrapped so later reads can skip rows that were deleted or detached
                // after being added.
                var innerValue = new DataRowSafe(innerValueIn);
                if (!m_mainList.ContainsKey(key[0]))
                {
                    // we have an empty top level. No entries at all.
                    // so create all the layers
                    var listEntry = new SortedList<string, DataRowSafe>();
                    // SortedList.Add throws on a duplicate inner key. That is safe here only
                    // because this branch creates the list new.
                    listEntry.Add(innerKey, innerValue);
                    var twoCharListEntry = new Dictionary<char, SortedList<string, DataRowSafe>>();
                    twoCharListEntry.Add(key[2], listEntry);
                    var threeCharListEntry = new Dictionary<char, Dictionary<char, SortedList<string, DataRowSafe>>>();
                    threeCharListEntry.Add(key[1], twoCharListEntry);
                    m_mainList.Add(key[0], threeCharListEntry);
                }
                else
                {
                    if (!m_mainList[key[0]].ContainsKey(key[1]))
                    {
                        // we found the first level, but no second level entry.. create it and the remaining
                        var listEntry = new SortedList<string, DataRowSafe>();
                        listEntry.Add(innerKey, innerValue);
                        var twoCharListEntry = new Dictionary<char, SortedList<string, DataRowSafe>>();
                        twoCharListEntry.Add(key[2], listEntry);
                        m_mainList[key[0]].Add(key[1], twoCharListEntry);
                    }
                    else
                    {
                        // Only the leaf list is missing here, so it is created and attached to the
                        // existing second level.
                        if (!m_mainList[key[0]][key[1]].ContainsKey(key[2]))
                        {
                            // we found the first 2 levels, but no 3rd level entry.. create it and the remaining
                            var listEntry = new SortedList<string, DataRowSafe>();
                            listEntry.Add(innerKey, innerValue);
                            m_mainList[key[0]][key[1]].Add(key[2], listEntry);
                        }
                        else
                        {
                            // NOTE: we may have added this row before (it was a dupe) if so ignore
                            if (!m_mainList[key[0]][key[1]][key[2]].ContainsKey(innerKey))
                            {
                                // we have the whole entry path!!, just add it to the 3rd level list.
                                m_mainList[key[0]][key[1]][key[2]].Add(innerKey, innerValue);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes only the leaf entry. Emptied inner lists and dictionaries stay in place, and a
        /// missing path does nothing.
        /// </summary>
        public void RemoveEntry(string key, string innerKey)
        {
            if (string.IsNullOrEmpty(key)) return;

            // Same padding as AddEntry, so a short key reaches the same path it was stored under.
            if (key.Length < 3)
                key += "   ";

            lock (m_mainList)
            {
                if (m_mainList.ContainsKey(key[0]))
                {
                    if (m_mainList[key[0]].ContainsKey(key[1]))
                    {
                        if (m_mainList[key[0]][key[1]].ContainsKey(key[2]))
                        {
                            DataRowSafe value;
                            if (m_mainList[key[0]][key[1]][key[2]].TryGetValue(innerKey, out value))
                            {
                                m_mainList[key[0]][key[1]][key[2]].Remove(innerKey);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The key length picks the depth. One or two characters return every live row under that
        /// prefix. Three or more characters walk to the leaf, then keep only rows whose column
        /// value starts with the whole key, ignoring case. Example: "IBMX" looks under
        /// ['I']['B']['M'] and keeps only values starting with "IBMX". This read is also taken under
        /// the lock.
        /// </summary>
        public List<DataRow> GetMatchingRows(string key, string columnNameToUse)
        {
            var rowsToReturn = new List<DataRow>();

            // A null or empty key gives an empty list, never null.
            if (key == null || key.Length < 1) return rowsToReturn;

            // Short keys are not padded here. "F" therefore also returns rows stored under padded
            // keys like "F  ".
            lock (m_mainList)
            {
            if (key.Length == 1)
            {
                if (m_mainList.ContainsKey(key[0]))
                {
                    foreach (var keyValuePair in m_mainList[key[0]])
                    {
                        foreach (var safePair in keyValuePair.Value.Values)
                        {
                            foreach (var valuePair in safePair)
                            {
                                var value = valuePair.Value;
                                if (!value.IsDeleted)
                                    rowsToReturn.Add(value.Row);
                            }
                        }
                    }
                }
                else return rowsToReturn;
            }
            else
            {
                if (key.Length == 2)
                {
                    if (m_mainList.ContainsKey(key[0]))
                    {
                        if (m_mainList[key[0]].ContainsKey(key[1]))
                        {
                            foreach (var safePair in m_mainList[key[0]][key[1]])
                            {
                                foreach (var valuePair in safePair.Value)
                                {
                                    var value = valuePair.Value;
                                    if (!value.IsDeleted)
                                        rowsToReturn.Add(value.Row);
                                }
                            }
                        }
                        else return rowsToReturn;
                    }
                    else return rowsToReturn;
                }
                else
                {
                    if (m_mainList.ContainsKey(key[0]))
                    {
                        if (m_mainList[key[0]].ContainsKey(key[1]))
                        {
                            if (m_mainList[key[0]][key[1]].ContainsKey(key[2]))
                            {
                                foreach (var valuePair in m_mainList[key[0]][key[1]][key[2]])
                                {
                                    var value = valuePair.Value;
                                    if (!value.IsDeleted)
                                    {
                                        // The 'as string' cast gives null for DBNull or non-string
                                        // values, and those rows are skipped.
                                        var rowkey = value.Row[columnNameToUse] as string;

                                        if (rowkey != null && rowkey.StartsWith(key, StringComparison.OrdinalIgnoreCase))
                                        {
                                            rowsToReturn.Add(value.Row);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            }
            return rowsToReturn;
        }

        /// <summary>
        /// This class wraps a datarow so that it can check its deleted state at any
        /// point in time outside of a transaction
        /// </summary>
        private class DataRowSafe
        {
            private readonly DataRow m_row;

            public DataRowSafe(DataRow row)
            {
                m_row = row;
            }

            /// <summary>
            /// A row counts as gone once it is Detached or Deleted, whatever happened to it after
            /// it was indexed.
            /// </summary>
            public bool IsDeleted
            {
                get { return (m_row.RowState & DataRowState.Detached) == DataRowState.Detached || (m_row.RowState & DataRowState.Deleted) == DataRowState.Deleted; }
            }
            public DataRow Row
            {
                get { return m_row; }
            }
        }
    }
}
