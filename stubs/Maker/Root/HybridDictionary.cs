// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System.Collections.Generic;

namespace CALRIRIX.GeneralFunctionLibrary
{
    /// <summary>
    /// A keyed dictionary; the usual IDictionary members come from Dictionary.
    /// </summary>
    public class HybridDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
