/*
 * Runs instrument symbol searches against InstrumentDefinitionService, both for direct callers of
 * SearchFor and for named clients whose expression, limit, filter and result delegate are stored
 * in SearchClient objects. Both paths go through GetSearchResult, which escapes square brackets,
 * swaps £ for # and asks the definition service for instruments beginning with the expression.
 * Capability flags, instrument types and search weightings (the search history) are passed through
 * from the same definition service. A lazily created shared instance is offered, though the
 * constructor is public.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALRIRIX.Business.InstrumentProviderService.Providers;
using CALRIRIX.Business.Instruments;

namespace CALRIRIX.Business.InstrumentProviderService
{
    public class SearchService: ISearchService
    {
        #region Fields

        public delegate void SearchDoneDel(List<SymbolSearchResultElement> results);

        /// <summary>
        /// Lazy&lt;T&gt; creates the shared instance on the first read of Instance, with its
        /// default thread-safe initialisation.
        /// </summary>
        private static readonly Lazy<SearchService> lazy = new Lazy<SearchService>(
            () => new SearchService());

        public static SearchService Instance
        {
            get { return lazy.Value; }
        }
        
        /// <summary>
        /// Only SearchFor writes this, after a search has run; client searches and too-short
        /// expressions leave it unchanged.
        /// </summary>
        private string _lastExpressionSearchedFor;

        public string LastExpressionSearchedFor
        {
            get { return _lastExpressionSearchedFor; }
            set { _lastExpressionSearchedFor = value; }
        }

        private readonly InstrumentDefinitionService _instrumentDefinitionService;

        #endregion

        #region constructors

        /// <summary>
        /// The definition service comes from its singleton, so every SearchService instance
        /// searches the same data.
        /// </summary>
        public SearchService()
        {
            _searchClients = new Dictionary<string, SearchClient>();

            _instrumentDefinitionService = InstrumentDefinitionService.Instance;
        }

        #endregion


        #region methods

        /// <summary>
        /// Registering a name twice keeps the existing client and its stored search.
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

        public event EventHandler NewInstrumentTypeAdded;

        public virtual IList<SymbolSearchResultElement> SearchFor(string expression, Int32 maxResults, MainInstrumentBase.InstrumentFilterDel instrumentFilter, MainInstrumentBase.InstrumentSearchResultsDel returnMethod, ref int numHistoryItems)
        {
            // Expressions under two characters return a new empty list without searching. A null
            // expression throws here.
            if (expression.Length < 2) return Enumerable.Empty<SymbolSearchResultElement>().ToList();

            IList<SymbolSearchResultElement> results;

            // numHistoryItems is overwritten with the count that the definition service returns.
            GetSearchResult(expression, maxResults, instrumentFilter, returnMethod, out results, ref numHistoryItems);

            this._lastExpressionSearchedFor = expression;

            return results;
        }

        #region ClientObjectSearch

        //Clients that want to be able to do searches will call AddSearchClient
        //and supply a name of an object and a SearchDoneDel function

        //Clients will be expected to call RemoveSearchClient before they are destroyed


        private readonly Dictionary<string, SearchClient> _searchClients;

        /// <summary>
        /// Reruns a client's stored search only when the name is registered, a result delegate is
        /// set and the stored expression is not empty; otherwise nothing happens. Unlike SearchFor,
        /// there is no two-character minimum, and LastExpressionSearchedFor is not updated.
        /// </summary>
        public void SearchForClientObject(string name, bool fullWildCard, ref int numHistoryItems)
        {
            if (_searchClients.ContainsKey(name))
            {
                if (_searchClients[name].SearchDoneEvent != null)
                {
                    if (!String.IsNullOrEmpty(_searchClients[name].StoredExpression))
                    {
                        IList<SymbolSearchResultElement> results = null;

                        // Results reach the client only through this callback, which copies the
                        // list before handing it on. The results returned by GetSearchResult are
                        // discarded.
                        MainInstrumentBase.InstrumentSearchResultsDel returnMethod = delegate(string searchString,
                            IList<SymbolSearchResultElement> list, int items)
                        {
                            _searchClients[name].SearchDoneEvent(new List<SymbolSearchResultElement>(list));
                        };

                        GetSearchResult(_searchClients[name].StoredExpression, _searchClients[name].StoredMaxResults, _searchClients[name].StoredFilter, returnMethod, out results, ref numHistoryItems);
                    }
                }
            }
        }

        /// <summary>
        /// Unknown names are ignored, as in the other Update methods. value becomes the stored
        /// result limit.
        /// </summary>
        public void UpdateExpressionForClient(string name, string expression, Int32 value)
        {
            if (_searchClients.ContainsKey(name))
            {
                _searchClients[name].StoredExpression = expression;
                _searchClients[name].StoredMaxResults = value;
            }
        }

        public void UpdateFilterForClient(string name, MainInstrumentBase.InstrumentFilterDel filter)
        {
            if (_searchClients.ContainsKey(name))
            {
                _searchClients[name].StoredFilter = filter;
            }
        }

        public void UpdateSearchEventForClient(string name, SearchDoneDel del)
        {
            if (_searchClients.ContainsKey(name))
            {
                _searchClients[name].SearchDoneEvent = del;
            }
        }

        #endregion

        #region ServicesAvailable

        /// <summary>
        /// Each flag queries the definition service again on every read; nothing is cached here.
        /// </summary>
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

        #endregion

        #region Search History

        /// <summary>
        /// History is kept as a search weighting on the definition's symbol, so entries count per
        /// symbol rather than per definition.
        /// </summary>
        public void AddOrUpdateHistoryItem(InstrumentDefinitionClass def)
        {
            _instrumentDefinitionService.AddSearchWeightingForSymbol(def.Symbol);
        }


        public void ClearAllHistoryItems()
        {
            _instrumentDefinitionService.ClearAllWeightings();
        }

        #endregion

        /// <summary>
        /// Escaping runs before the £ swap and the search. The limit, filter and callback go to
        /// SearchForAllBegining unchanged.
        /// </summary>
        protected virtual void GetSearchResult(string expression, int maxResults,
            MainInstrumentBase.InstrumentFilterDel instrumentFilter,
            MainInstrumentBase.InstrumentSearchResultsDel returnMethod, out IList<SymbolSearchResultElement> results, ref int numHistoryItems)
        {
            EscapeCharacters(ref expression);
            expression = ReplaceBetInputFriendlyCharacters(expression);
           results = _instrumentDefinitionService.SearchForAllBegining(expression, instrumentFilter, returnMethod, maxResults, out numHistoryItems);
        }

        #region Helper functions

        /// <summary>
        /// Wraps each [ and ] in a bracket set of its own, the form that matches the character
        /// literally in LIKE-style patterns, and copies all other text as it is. For example, a[b]
        /// becomes a[[]b[]]: the text before each bracket is appended, then the escaped bracket,
        /// and scanning resumes after it until no bracket remains.
        /// </summary>
        private void EscapeCharacters(ref string query)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            int n = 0;
            int indx;
            while (n < query.Length)
            {
                indx = query.IndexOfAny(new char[] { '[', ']' }, n);
                if (indx > -1)
                {
                    sb.Append(query.Substring(n, indx - n));
                    if (query[indx] == '[')
                    {
                        sb.Append("[[]");
                    }
                    else
                    {
                        sb.Append("[]]");
                    }
                    n = indx + 1;
                }
                else
                {
                    sb.Append(query.Substring(n));
                    break;
                }
            }
            query = sb.ToString();
        }

        private string ReplaceBetInputFriendlyCharacters(string original)
        {
            return original.Replace('£', '#');
        }
        #endregion
        #endregion
    }
}
