/*
 * A lazily created singleton that forwards instrument searches to InstrumentDefinitionService.
 * Each query has every '[' and ']' wrapped in brackets and every '£' turned into '#' before it is
 * sent. Named SearchClient entries store a query and a results delegate, so SearchForClientObject
 * can rerun a search and push the copied results to that client. The category flags, the
 * instrument type list and the history weighting calls forward directly to the definition service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CALRIRIX.Business.Instruments;

namespace CALRIRIX.Business.SearchService
{
    public sealed class SearchService : ISearchService
    {
        public delegate void SearchDoneDel(List<SymbolSearchResultElement> results);

        private static readonly object _singletonLock = new object();

        /// <summary>
        /// Keyed by client name with the default case-sensitive string comparison.
        /// </summary>
        private readonly Dictionary<String, SearchClient> _searchClients;
        private String _lastExpressionSearchedFor;
        private static SearchService _instance;
        private readonly InstrumentDefinitionService _instrumentDefinitionService;

        /// <summary>
        /// Adding a name that is already present is ignored, and that client's stored settings are
        /// kept.
        /// </summary>
        public void AddSearchClient(string name)
        {
            if (!_searchClients.ContainsKey(name))
            {
                _searchClients.Add(name, new SearchClient());
            }
        }

     
        public void RemoveSearchClient(string name)
        {
            if (_searchClients.ContainsKey(name))
            {
                _searchClients.Remove(name);
            }
        }

        public static SearchService Instance
        {
            get
            {
                // Creation happens inside the lock, so only one instance is ever built.
                lock (_singletonLock)
                {
                    if (_instance == null)
                    {
                        if (_instance == null)
                        {
                            _instance = new SearchService();
                        }
                    }
                    return _instance;
                }
            }
        }

        public event EventHandler NewInstrumentTypeAdded;

        public String LastExpressionSearchedFor
        {
            get { return _lastExpressionSearchedFor; }
            set { _lastExpressionSearchedFor = value; }
        }

        /// <summary>
        /// Stores the expression as the caller gave it, before escaping, as the last one searched
        /// for.
        /// </summary>
        public List<SymbolSearchResultElement> SearchFor(string expression, int maxResults, MainInstrumentDB.InstrumentFilterDel instrumentFilter,
                                                                                           MainInstrumentDB.InstrumentSearchResultsDel returnMethod, ref int numHistoryItems)
        {
            List<SymbolSearchResultElement> results;

            GetSearchResult(expression, maxResults, instrumentFilter, returnMethod, out results, ref numHistoryItems);

            _lastExpressionSearchedFor = expression;

            return results;
        }

        /// <summary>
        /// Runs only for a known client that has both a results delegate and a non-empty stored
        /// expression; the returned list is discarded.
        /// </summary>
        public void SearchForClientObject(string name, bool fullWildCard, ref int numHistoryItems)
        {
            if (_searchClients.ContainsKey(name) && _searchClients[name].SearchDoneEvent != null && !String.IsNullOrEmpty(_searchClients[name].StoredExpression))
            {
                List<SymbolSearchResultElement> results = null;

                // Adapts the client's SearchDoneDel to the delegate the definition service
                // expects, handing the client a new List copied from the results.
                MainInstrumentDB.InstrumentSearchResultsDel searchResultsDel = (String searchString, IList<SymbolSearchResultElement> list, int items) =>
                {
                    _searchClients[name].SearchDoneEvent(new List<SymbolSearchResultElement>(list));
                };

                GetSearchResult(_searchClients[name].StoredExpression, _searchClients[name].StoredMaxResults, _searchClients[name].StoredFilter,
                                                                                                    searchResultsDel, out results, ref numHistoryItems);
            }
        }

        /// <summary>
        /// The value is stored as the client's maximum result count; unknown names are ignored.
        /// </summary>
        public void UpdateExpressionForClient(String name, String expression, int value)
        {
            if (_searchClients.ContainsKey(name))
            {
                _searchClients[name].StoredExpression = expression;
                _searchClients[name].StoredMaxResults = value;
            }
        }

        public void UpdateFilterForClient(String name, MainInstrumentDB.InstrumentFilterDel filter)
        {
            if (_searchClients.ContainsKey(name))
            {
                _searchClients[name].StoredFilter = filter;   
            }
        }

        public void UpdateSearchEventForClient(String name, SearchService.SearchDoneDel del)
        {
            if (_searchClients.ContainsKey(name))
            {
                _searchClients[name].SearchDoneEvent = del;
            }
        }

        public bool ContainsFutures
        {
            get
            {
                return _instrumentDefinitionService.ContainsFutures();
            }
        }

        public bool ContainsEquities
        {
            get
            {
                return _instrumentDefinitionService.ContainsEquities();
            }
        }

        public bool ContainsFX
        {
            get
            {
                return _instrumentDefinitionService.ContainsFX();
            }
        }

        public bool ContainsOTC
        {
            get
            {
                return _instrumentDefinitionService.ContainsOTC();
            }
        }

        public bool ContainsRENVOLIO
        {
            get
            {
                return _instrumentDefinitionService.ContainsRENVOLIO();
            }
        }

        public List<string> InstrumentTypes
        {
            get
            {
                return _instrumentDefinitionService.GetInstrumentTypes();
            }
        }

        public void AddOrUpdateHistoryItem(InstrumentDefinitionClass def)
        {
            // Only the definition's Symbol is used to weight later searches.
            _instrumentDefinitionService.AddSearchWeightingForSymbol(def.Symbol);
        }

        public void ClearAllHistoryItems()
        {
            _instrumentDefinitionService.ClearAllWeightings();
        }

        /// <summary>
        /// The query is escaped first, then '£' is replaced, and only then searched.
        /// numHistoryItems is handed on as an out argument, so the caller's value is overwritten.
        /// </summary>
        private void GetSearchResult(string expression, int maxResults, MainInstrumentDB.InstrumentFilterDel instrumentFilter,
                                                                                          MainInstrumentDB.InstrumentSearchResultsDel returnMethod,
                                                                                          out List<SymbolSearchResultElement> results, ref int numHistoryItems)
        {
            EscapeCharacters(ref expression);

            expression = ReplaceBetInputFriendlyCharacters(expression);

            results = _instrumentDefinitionService.SearchForAllBegining(expression, instrumentFilter, returnMethod, maxResults, out numHistoryItems);
        }

        /// <summary>
        /// Wraps each bracket in brackets so it stands for itself. Example: "A[1]" finds '[' at
        /// index 1 and appends "A" and "[[]", then finds ']' at 3 and appends "1" and "[]]", giving
        /// "A[[]1[]]". An empty query skips the loop and stays empty.
        /// </summary>
        private void EscapeCharacters(ref string query)
        {
            //escape '[' and ']' in the query
            StringBuilder stringBuilder = new StringBuilder();
            int currentIndex = 0;
            while (currentIndex < query.Length)
            {
                int tmpIndex = query.IndexOfAny(new char[] { '[', ']' }, currentIndex);
                if (tmpIndex > -1)
                {
                    stringBuilder.Append(query.Substring(currentIndex, tmpIndex - currentIndex));
                    if (query[tmpIndex] == '[')
                    {
                        stringBuilder.Append("[[]");
                    }
                    else
                    {
                        stringBuilder.Append("[]]");
                    }
                    // Moves past the bracket just handled so the next search starts after it.
                    currentIndex = tmpIndex + 1;
                }
                else
                {
                    // No brackets remain, so the rest is copied unchanged.
                    stringBuilder.Append(query.Substring(currentIndex));
                    break;
                }
            }
            query = stringBuilder.ToString();
        }

        private string ReplaceBetInputFriendlyCharacters(string original)
        {
            // Runs after escaping; neither character is a bracket, so the two steps do not affect
            // each other.
            return original.Replace('£', '#');
        }

        private SearchService()
        {
            _searchClients = new Dictionary<string, SearchClient>();

            // The definition service is captured once and used for the life of the singleton.
            _instrumentDefinitionService = InstrumentDefinitionService.Instance;
        }
    }
}
