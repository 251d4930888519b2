using System;

namespace CALRIRIX.Business.Rest.RestSearch.Utilities
{
    /// <summary>
    /// What a REST instrument search was asked for: the search text and the result limit. Two
    /// searches with the same text (any case) and limit are equal, so they share a cache entry.
    /// </summary>
    public sealed class SearchParameters : IEquatable<SearchParameters>
    {
        public SearchParameters(string key, int queryLimit)
        {
            Key = key ?? string.Empty;
            QueryLimit = queryLimit;
        }

        public string Key { get; }

        public int QueryLimit { get; }

        public bool Equals(SearchParameters other)
        {
            if (other is null) return false;
            return QueryLimit == other.QueryLimit && string.Equals(Key, other.Key, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SearchParameters);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Key) * 397 ^ QueryLimit;
        }
    }
}
