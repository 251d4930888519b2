/*
 * Holds one named client's saved search: the expression, the result limit, the filter and the
 * delegate that receives results. SearchService keeps these by name and replays them in
 * SearchForClientObject.
 */
using CALRIRIX.Business.Instruments;

namespace CALRIRIX.Business.InstrumentProviderService
{
    public class SearchClient
    {
        private string _storedExpression = string.Empty;
        public string StoredExpression
        {
            get { return _storedExpression; }
            set { _storedExpression = value; }
        }

        /// <summary>
        /// Stays -1 until UpdateExpressionForClient sets a limit. An empty expression makes
        /// SearchForClientObject skip the client.
        /// </summary>
        private int _storedMaxResults = -1;
        public int StoredMaxResults
        {
            get { return _storedMaxResults; }
            set { _storedMaxResults = value; }
        }

        private MainInstrumentBase.InstrumentFilterDel _storedFilter;
        public MainInstrumentBase.InstrumentFilterDel StoredFilter
        {
            get { return _storedFilter; }
            set { _storedFilter = value; }
        }

        private SearchService.SearchDoneDel _searchDoneEv;
        public SearchService.SearchDoneDel SearchDoneEvent
        {
            get { return _searchDoneEv; }
            set { _searchDoneEv = value; }
        }
    }
}
