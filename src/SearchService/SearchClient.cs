/*
 * Holds the search settings that SearchService keeps per client name: the expression, the result
 * limit, the filter and the delegate that receives results.
 */
using CALRIRIX.Business.Instruments;
using System;

namespace CALRIRIX.Business.SearchService
{
    public class SearchClient
    {
        /// <summary>
        /// SearchForClientObject does nothing while this is empty.
        /// </summary>
        private String _storedExpression = String.Empty;
        /// <summary>
        /// Stays -1 until UpdateExpressionForClient sets it, and is passed unchanged to the search
        /// as the result limit.
        /// </summary>
        private int _storedMaxResults = -1;
        private MainInstrumentDB.InstrumentFilterDel _storedFilter;
        private SearchService.SearchDoneDel _searchDoneEv;

        public String StoredExpression
        {
            get { return _storedExpression; }
            set { _storedExpression = value; }
        }

        public int StoredMaxResults
        {
            get { return _storedMaxResults; }
            set { _storedMaxResults = value; }
        }

        public MainInstrumentDB.InstrumentFilterDel StoredFilter
        {
            get { return _storedFilter; }
            set { _storedFilter = value; }
        }

        public SearchService.SearchDoneDel SearchDoneEvent
        {
            get { return _searchDoneEv; }
            set { _searchDoneEv = value; }
        }
    }
}
