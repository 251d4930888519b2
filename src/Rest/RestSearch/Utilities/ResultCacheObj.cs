using System.Collections.Generic;
using CALRIRIX.Business.Instruments;

namespace CALRIRIX.Business.Rest.RestSearch.Utilities
{
    /// <summary>
    /// The results of one REST instrument search, kept under its search parameters.
    /// </summary>
    public class ResultCacheObj
    {
        public ResultCacheObj(SearchParameters searchParameters, IList<SymbolSearchResultElement> results)
        {
            SearchParameters = searchParameters;
            Results = results;
        }

        public SearchParameters SearchParameters { get; }

        public IList<SymbolSearchResultElement> Results { get; }
    }
}
