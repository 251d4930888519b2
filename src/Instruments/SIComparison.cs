using System;
using System.Collections.Generic;

namespace CALRIRIX.Business.Instruments
{
    /// <summary>
    /// Orders stored instruments by key (the upper-cased symbol), ordinal; nulls first.
    /// </summary>
    public class SIComparison : IComparer<StoredInstrument>
    {
        public int Compare(StoredInstrument x, StoredInstrument y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            return string.CompareOrdinal(x.Key, y.Key);
        }
    }
}
