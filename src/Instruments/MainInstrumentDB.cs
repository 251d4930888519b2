/*
 * Answers instrument lookups and symbol searches from a disk-based instrument store, turning
 * stored FIX messages into instrument definitions and search-result elements. The constructor
 * restores the saved search history from the config database and builds the factory used to create
 * definitions. Setting User loads SOR mappings and tick matrices. Add and Remove keep the store,
 * the inherited definition cache, SOR registrations and per-exchange observers in step.
 * SearchForAllBegining runs on the thread pool, where each new search cancels older ones through a
 * shared job list, and FilterDBSearch buckets the hits with history entries first.
 * Alternate-symbol lookups fill an alt cache from the store on a miss, recording misses as empty
 * keys.
 */
using Autofac;
using CALRIRIX.Business.InstrumentDefinition;
using CALRIRIX.Business.InstrumentDefinition.Core;
using CALRIRIX.Business.InstrumentDefinition.Core.Misc;
using CALRIRIX.Business.InstrumentDefinition.Interfaces;
using CALRIRIX.Business.InstrumentDefinition.Utilities;
using CALRIRIX.Business.SORLookupService;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary.ConfigDatabase;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows.Forms;

namespace CALRIRIX.Business.Instruments
{
    public class MainInstrumentDB : MainInstrumentBase, IMainInstrumentLegacy
    {
        #region prvt vrbles

        /// <summary>
        /// Passed to InstrumentCreator.CreateInstrument every time a stored FIX message is turned
        /// into an InstrumentDefinitionClass; it is built once, at the end of the constructor.
        /// </summary>
        private IInstrumentFactory<FixMessage> _mFactory;

        /// <summary>
        /// Backing store for every instrument query, the SOR and tick-matrix tables and search
        /// cancellation; the Environment and User properties read and write straight through to it.
        /// </summary>
        private readonly DiskBasedInstruments _diskBasedInstruments = new DiskBasedInstruments();
        private readonly IUserManager _userManager;
        private readonly IConfigDatabase _configDatabase;

        /// <summary>
        /// IDs of searches still allowed to deliver results. SearchForAllBegining replaces the
        /// contents with the newest ID, and worker threads check it both per item and before
        /// reporting; every access is made under _searchJobsLock.
        /// </summary>
        private List<string> _searchJobs = new List<string>();
        private object _searchJobsLock = new object();

        #endregion  prvt vrbles

        /// <summary>
        /// Wires the constructor below to the process-wide singleton services.
        /// </summary>
        public MainInstrumentDB() : this(UserManager.Instance, ConfigDatabase.Instance, ExchangeDefinitionService.Instance(), SORLookup.Instance, SegmentLookup.Instance)
        {
        }

        /// <summary>
        /// Restores the "SearchSymbols"/"HistoryOrder" option, a comma-separated list saved
        /// most-recent-first, into _searchHistory (order kept, used for ranking) and
        /// _searchHistoryContainsCache (sorted and duplicate-free, used for membership tests). For
        /// example, "B,A,B" gives history B,A,B and cache A,B.
        /// </summary>
        public MainInstrumentDB(IUserManager userManager,
            IConfigDatabase configDatabase,
            IExchangeDefinitionService exchangeDefinitionService,
            ISorLookup sorLookup, ISegmentLookup segmentLookup)
        {
            _userManager = userManager;
            _configDatabase = configDatabase;
            //Set up all the searching weights
            var searches = _configDatabase.ConfigDBGetOption("SearchSymbols", "HistoryOrder");
            if (!string.IsNullOrEmpty(searches))
            {
                var searchEntries = searches.Split(new[] { ',' }) as string[];
                foreach (var se in searchEntries)
                {
                    _searchHistory.Add(se);
                    // A negative BinarySearch result is the bitwise complement of the insertion
                    // point, so ~index keeps the list sorted; a non-negative result means the
                    // symbol is already present, and it is not inserted again.
                    var index = _searchHistoryContainsCache.BinarySearch(se);
                    if (index < 0) _searchHistoryContainsCache.Insert(~index, se);
                }
            }

            // The exchange, SOR and segment lookups passed in here are used only by this factory.
            _mFactory = InstrumentDefinition_MsgFactory.GetFactory(exchangeDefinitionService, sorLookup, segmentLookup);
        }

        public string Environment
        {
            get
            {
                return _diskBasedInstruments.Environment;
            }
            set
            {
                _diskBasedInstruments.Environment = value;
            }
        }

        /// <summary>
        /// The setter also reloads the SOR mappings and tick matrices for the new user, so it must
        /// be set before those lookups are relied on, and each assignment repeats both loads.
        /// </summary>
        public string User
        {
            get
            {
                return _diskBasedInstruments.User;
            }
            set
            {
                _diskBasedInstruments.User = value;
                PopulateSORFromDB();
                PopulateTickMatrixFromDB();
            }
        }

        /// <summary>
        /// Reads the first table of the SOR mapping data set and adds each valid pair to the
        /// SORLookup singleton directly, rather than through the sorLookup given to the
        /// constructor.
        /// </summary>
        public void PopulateSORFromDB()
        {
            DataSet ds = _diskBasedInstruments.GetSORMappings();
            DataTable dt = ds.Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                // Column 0 holds the symbol and column 1 its SOR (parent) symbol; rows with either
                // value null or empty are skipped.
                string SORFieldValue = dr[0] as string;
                string SecurityDescription = dr[1] as string;
                if (!string.IsNullOrEmpty(SORFieldValue) && !string.IsNullOrEmpty(SecurityDescription))
                {
                    SORLookup.Instance.Add(SORFieldValue, SecurityDescription);
                }
            }
        }

        /// <summary>
        /// Registers a callback with the store under the given key; when it is called is decided by
        /// DiskBasedInstruments.
        /// </summary>
        public void AddInterestInInstrument(string key, Action<StoredInstrument> callBack)
        {
            _diskBasedInstruments.AddInterestInInstrument(key, callBack);
        }

        /// <summary>
        /// Both symbol and exchange are normalised with StoredInstrument.GenerateKey before the
        /// store lookup, here and in the overload below; null comes back when nothing matches.
        /// </summary>
        private StoredInstrument Get(string symbol)
        {
            var si = _diskBasedInstruments.SelectID(StoredInstrument.GenerateKey(symbol));
            return si;
        }

        private StoredInstrument Get(string symbol, string exchange)
        {
            var si = _diskBasedInstruments.SelectID(StoredInstrument.GenerateKey(symbol),
                                                    StoredInstrument.GenerateKey(exchange));
            return si;
        }

        public List<SymbolSearchResultElement> GetInstruments(IList<string> listOfSymbols)
        {
            // Reuses the caller's list when it already is a List<string>, copies any other IList,
            // and passes null through unchanged to the store.
            List<string> symbolList = listOfSymbols as List<string> ?? (listOfSymbols != null ? new List<string>(listOfSymbols) : null);
            List<StoredInstrument> list = _diskBasedInstruments.SelectAllIDs(symbolList);
            var results = new List<SymbolSearchResultElement>();
            // Output order follows what SelectAllIDs returns; each hit is converted without any
            // filtering.
            foreach (StoredInstrument msg in list)
            {
                SymbolSearchResultElement ssre = TurnMessageInToSearchResultElement(msg);
                results.Add(ssre);
            }

            return results;
        }

        private List<StoredInstrument> GetInstrumentsAsSI(List<string> listOfSymbols)
        {
            return _diskBasedInstruments.SelectAllIDs(listOfSymbols);
        }

        /// <summary>
        /// Does nothing unless the symbol/exchange pair is stored. Otherwise it deletes from the
        /// store, evicts the cached definition, unregisters the SOR link, tells the exchange
        /// observer about the removal and then drops alternate mappings keyed by the symbol; the
        /// observer's element is built from the StoredInstrument already in hand.
        /// </summary>
        public void Remove(string symbol, string exchange)
        {
            StoredInstrument si = Get(symbol, exchange);
            if (si != null)
            {
                _diskBasedInstruments.DeleteID(si);
                _instCacheDb.Remove(si.Key);
                UnregisterSOR(si.Symbol, si.SOR);
                TriggerExchangeUpdate(si, SearchOp.Removed);
                HandleAltInstrumentMappings(si.Symbol);
            }
        }

        /// <summary>
        /// Under _altSearchLock, runs and discards any one-shot change callback for key, then
        /// clears mappings in both directions. With lookup {X-&gt;K} and reverse {K-&gt;[X]},
        /// calling with K removes X-&gt;K and K's reverse entry; calling with X removes X from K's
        /// list and removes X-&gt;K.
        /// </summary>
        protected override void HandleAltInstrumentMappings(string key)
        {
            lock (_altSearchLock)
            {
                MethodInvoker MI;
                if (_altInstChangeCallbacks.TryGetValue(key, out MI))
                {
                    MI.Invoke();
                    // Removed right after it runs, so each registered callback fires at most once.
                    _altInstChangeCallbacks.Remove(key);
                }
                List<string> listOfMappings;
                string anASSymbol;
                if (_altInstReverseLookup.TryGetValue(key, out listOfMappings))
                {
                    foreach (string mapping in listOfMappings)
                    {
                        _altInstLookup.Remove(mapping);
                    }
                    _altInstReverseLookup.Remove(key);
                }

                // Covers the case where key is itself an alias; its target's reverse list loses
                // every copy of key.
                if (_altInstLookup.TryGetValue(key, out anASSymbol))
                {
                    List<string> listOfSymbols;
                    if (_altInstReverseLookup.TryGetValue(anASSymbol, out listOfSymbols))
                    {
                        listOfSymbols.RemoveAll(a => { return a == key; });
                    }
                    _altInstLookup.Remove(key);
                }
            }
        }

        /// <summary>
        /// Wraps the message in a StoredInstrument before any other step. For a Brightpool user,
        /// instruments whose SymbolSFX is neither a BrightPool nor a currency exchange are dropped
        /// before any state changes. Accepted instruments are stored, their stale cached definition
        /// is evicted so the next GetInstrument rebuilds from the new message, their SOR link is
        /// registered, a tick-matrix download is requested and observers are told about the
        /// addition.
        /// </summary>
        public void Add(FixMessage instrumentUpdateMessage)
        {
            StoredInstrument storedInstrument = new StoredInstrument(instrumentUpdateMessage);
            //If we are a user that cares about bp we will accept exchange messages
            if (_userManager.IsBrightpoolUser && !InstrumetHelperCls.IsBrightPoolExchange(storedInstrument.SymbolSFX) && !InstrumetHelperCls.IsCurrencyExchange(storedInstrument.SymbolSFX))
                return;
            _diskBasedInstruments.Add(storedInstrument);
            InstrumentDefinitionClass id;
            // Despite its name, removed is true when a cached definition exists; only then is it
            // evicted.
            bool removed = _instCacheDb.TryGetFromCache(storedInstrument.Key, out id);
            if (removed)
            {
                _instCacheDb.Remove(storedInstrument.Key);
            }
            RegisterSOR(storedInstrument.SOR, storedInstrument.Symbol);
            TriggerTickMatrixDownload(storedInstrument.SymbolSFX, storedInstrument.TickMatrixName);
            TriggerExchangeUpdate(storedInstrument, SearchOp.Added);
        }

        /// <summary>
        /// Column 0 holds the segment suffix and column 1 the tick-matrix name; rows with either
        /// value null or empty are skipped, and each remaining row triggers a download.
        /// </summary>
        private void PopulateTickMatrixFromDB()
        {
            DataSet ds = _diskBasedInstruments.GetTickMatriciesForSegment();
            DataTable dt = ds.Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                string symbolSFX = dr[0] as string;
                string tickMatrixName = dr[1] as string;
                if (!string.IsNullOrEmpty(symbolSFX) && !string.IsNullOrEmpty(tickMatrixName))
                {
                    TriggerTickMatrixDownload(symbolSFX, tickMatrixName);
                }
            }
        }

        /// <summary>
        /// Looks up the observer registered by SearchForSymbolsInExchange under the message's
        /// SymbolSfx tag and sends it a one-element list; when the tag or the observer is missing,
        /// nothing happens.
        /// </summary>
        private void TriggerExchangeUpdate(StoredInstrument newInst, SearchOp theOp)
        {
            string exchange;
            if (newInst.Message.TryGet(Tags.SymbolSfx, out exchange))
            {
                SearchUpdate observer;
                if (_exchangeObservers.TryGetValue(exchange, out observer))
                {
                    SymbolSearchResultElement inst = TurnMessageInToSearchResultElement(newInst);
                    var lst = new List<SymbolSearchResultElement>();
                    lst.Add(inst);
                    observer.Invoke(lst, theOp);
                }
            }
        }

        /// <summary>
        /// Synchronous prefix search through SelectSymbolLike; unlike SearchForAllBegining it
        /// applies no visibility filter, history ordering or cap.
        /// </summary>
        public List<SymbolSearchResultElement> SearchForSymbolBegining(string symBeg)
        {
            var results = new List<SymbolSearchResultElement>();
            var listOfSearchResults = _diskBasedInstruments.SelectSymbolLike(symBeg);
            foreach (var res in listOfSearchResults)
            {
                results.Add(TurnMessageInToSearchResultElement(res));
            }
            return results;
        }

        private StoredInstrument SearchForISIN(string sym)
        {
            StoredInstrument ret = null;
            ret = _diskBasedInstruments.SelectISIN(sym);
            return ret;
        }

        /// <summary>
        /// Returns the key of the stored instrument that sym is an alternate of. A cache hit
        /// returns the cached key at once. On a miss the store is queried, the outcome is cached
        /// (an empty key when nothing is found, so the next call hits the cache), and a found
        /// instrument's definition is also built and cached.
        /// </summary>
        public string SearchForAltInstrument(string sym)
        {
            // Try to find this symbol as ALT of something else
            string key;
            if (!TryGetAltSymbolFromCache(sym, out key))
            {
                var si = PopulateCacheWithAltInstrumentFor(sym);
                if (si != null)
                {
                    key = si.Key;
                    TurnSIInToInstrumentAndAddToCache(si);
                }
            }
            return key;
        }

        /// <summary>
        /// Records sym against the found key, or against an empty string when SelectISIN finds
        /// nothing, so failed lookups are remembered as well.
        /// </summary>
        private StoredInstrument PopulateCacheWithAltInstrumentFor(string sym)
        {
            var si = SearchForISIN(sym);

            string inst = si != null ? si.Key : string.Empty;
            AddToALTCache(sym, inst);
            return si;
        }

        public List<string> GetExpiredInstruments()
        {
            var expiredInstruments = _diskBasedInstruments.SelectAllExpiredSymbols();
            return expiredInstruments;
        }

        /// <summary>
        /// On a cache hit, a non-null key is loaded through GetInstrument; a cached empty key makes
        /// GetInstrument return false, and null is returned. On a miss it queries the store like
        /// SearchForAltInstrument and returns the built definition, or null when nothing was found.
        /// </summary>
        public InstrumentDefinitionClass SearchForAltInstrumentInstD(string symbol)
        {
            InstrumentDefinitionClass instToReturn;
            string key;
            // Try to find this symbol as ALT of something else
            if (TryGetAltSymbolFromCache(symbol, out key))
            {
                if (key != null)
                {
                    if (GetInstrument(key, out instToReturn))
                        return instToReturn;
                }
                return null;
            }
            var si = PopulateCacheWithAltInstrumentFor(symbol);

            instToReturn = TurnSIInToInstrumentAndAddToCache(si);
            return instToReturn;
        }

        /// <summary>
        /// Null input gives null. Only definitions that InstrumentCreator actually builds are added
        /// to the cache.
        /// </summary>
        private InstrumentDefinitionClass TurnSIInToInstrumentAndAddToCache(StoredInstrument theSI)
        {
            InstrumentDefinitionClass id = null;
            if (theSI != null)
            {
                id = TurnMessageInToInstrument(theSI.Message);
                if (id != null)
                {
                    _instCacheDb.AddOrReplace(id, null);
                }
            }
            return id;
        }

        /// <summary>
        /// Asynchronous: it always returns null with numHistoryEntries set to 0, and results arrive
        /// through returnMethod on a thread-pool thread. Starting a search cancels every search
        /// still registered in the store and leaves this ID as the only live one.
        /// </summary>
        public List<SymbolSearchResultElement> SearchForAllBegining(string searchString, InstrumentFilterDel filter, InstrumentSearchResultsDel returnMethod, int maxResults, out int numHistoryEntries)
        {
            var searchID = Guid.NewGuid().ToString();
            lock (_searchJobsLock)
            {
                foreach (string searchJob in _searchJobs)
                {
                    _diskBasedInstruments.CancelSearch(searchJob);
                }
                _searchJobs.Clear();
                _searchJobs.Add(searchID);
            }
           
            // The worker searches the store under searchID, filters the hits, then checks under
            // the lock whether its ID is still live. A search superseded in the meantime has had
            // its ID cleared and reports nothing. The live one removes its ID, so it reports once,
            // passing the history-entry count as the third argument. A null returnMethod discards
            // the results.
            ThreadPool.QueueUserWorkItem(searchI =>
            {
                var searchResults = _diskBasedInstruments.SearchForAllBegining(searchString, searchID);
                int notUsed;
                List<SymbolSearchResultElement> vals = FilterDBSearch(searchResults, filter, 0, out notUsed, searchID);

                bool returnSearch = false;
                lock (_searchJobsLock)
                {
                    if (_searchJobs.Contains(searchID))
                    {
                        returnSearch = true;
                        _searchJobs.Remove(searchID);
                    }

                    Console.WriteLine(_searchJobs.Count);
                }
                
                
                if (returnSearch)
                {
                    if(returnMethod!=null)
                        returnMethod(searchString, vals, notUsed);
                }
            });
            numHistoryEntries = 0;
            return null;
        }

        /// <summary>
        /// Sorts each hit into a bucket and checks for cancellation on every item, returning an
        /// empty list once searchID is no longer live. Buckets are history (key in the history
        /// cache), exchange (type "Binary", or OTC with a type that starts with "Options" or is
        /// empty), equity (equities, futures and FX) and everything else. The output order is
        /// history, equity, others, exchange.
        /// </summary>
        private List<SymbolSearchResultElement> FilterDBSearch(IEnumerable<StoredInstrument> searchResults, InstrumentFilterDel filter, int maxResults, out int numHistoryEntries, string searchID)
        {

            var exchangeResults = new List<StoredInstrument>();
            var allResults = new List<StoredInstrument>();
            var equityResults = new List<StoredInstrument>();
            var historyResults = new List<StoredInstrument>();

            var returnList = new List<SymbolSearchResultElement>();

            var comparison = new SIComparison();
            var listOfEquitySymbols = new List<string>();

            bool IsBetInputUser = _userManager.IsBetInputUser;

            foreach (StoredInstrument storedInstrument in searchResults)
            {
                lock (_searchJobsLock)
                {
                    if (!_searchJobs.Contains(searchID))
                    {
                        numHistoryEntries = 0;
                        return new List<SymbolSearchResultElement>();
                    }
                }

                // Instruments from exchanges whose definition does not allow viewing are skipped,
                // unless the user is a bet-input user.
                if (!CanViewInstrumentsFromExchange(storedInstrument) && !IsBetInputUser)
                    continue;

                // When the user cannot view the exchange, equities are always dropped and options
                // are dropped except for bet-input users.
                bool vis = IsExchangeVisible(storedInstrument);;
                if (!vis)
                {
                    if (storedInstrument.IsEquity)
                        continue;
                    if (!IsBetInputUser && storedInstrument.IsOption)
                        continue;
                }

                // History hits skip the type buckets entirely; their equity keys are still
                // recorded so that alternates of them can be suppressed later.
                if (_searchHistoryContainsCache.BinarySearch(storedInstrument.Key) >= 0)
                {
                    historyResults.Add(storedInstrument);

                    if (storedInstrument.IsEquity)
                    {
                        // listOfEquitySymbols stays sorted so that
                        // PopulateSearchResultsWithInstrumentDefs can binary-search it; an equal
                        // key found here is inserted again at its index.
                        var index = listOfEquitySymbols.BinarySearch(storedInstrument.Key);
                        var correctedIndex = index < 0 ? ~index : index;
                        listOfEquitySymbols.Insert(correctedIndex, storedInstrument.Key);
                    }
                    continue;
                }

                if (GetInstrumentType(storedInstrument) == "Binary" || (storedInstrument.IsOTC && (GetInstrumentType(storedInstrument).StartsWith("Options") || GetInstrumentType(storedInstrument)==string.Empty)))
                {
                    // Each non-history bucket is kept ordered by SIComparison through
                    // binary-search insertion; items that compare equal are all kept.
                    var idx = exchangeResults.BinarySearch(storedInstrument, comparison);
                    var correctedIndex = idx < 0 ? ~idx : idx;
                    exchangeResults.Insert(correctedIndex, storedInstrument);
                }
                else
                {
                    if (storedInstrument.IsEquity)
                    {
                        var idx = equityResults.BinarySearch(storedInstrument, comparison);
                        var correctedIndex = idx < 0 ? ~idx : idx;
                        equityResults.Insert(correctedIndex, storedInstrument);

                        var idx2 = listOfEquitySymbols.BinarySearch(storedInstrument.Key);
                        var correctedIndex2 = idx2 < 0 ? ~idx2 : idx2;
                        listOfEquitySymbols.Insert(correctedIndex2, storedInstrument.Key);
                    }
                    else
                    {
                        // Futures and FX share the equity bucket, so they rank straight after
                        // history entries.
                        if (storedInstrument.IsFuture || storedInstrument.IsFX)
                        {
                            var idx = equityResults.BinarySearch(storedInstrument, comparison);
                            var correctedIndex = idx < 0 ? ~idx : idx;
                            equityResults.Insert(correctedIndex, storedInstrument);
                        }
                        else
                        {
                            var idx = allResults.BinarySearch(storedInstrument, comparison);
                            var correctedIndex = idx < 0 ? ~idx : idx;
                            allResults.Insert(correctedIndex, storedInstrument);
                        }
                    }
                }
            }

            // Orders history hits by their position in _searchHistory, whose front holds the most
            // recent searches.
            historyResults.Sort(
                delegate(StoredInstrument a, StoredInstrument b)
                    {
                        var index1 = _searchHistory.IndexOf(a.Key);
                        var index2 = _searchHistory.IndexOf(b.Key);
                        var ret = 0;
                        if (index1 < index2)
                        {
                            ret = -1;
                        }
                        else
                            if (index1 > index2)
                            {
                                ret = 1;
                            }

                        return ret;
                    });
            // This counts history hits before the field fetch, the filter and the caps, so it can
            // exceed the number of history entries actually returned.
            numHistoryEntries = historyResults.Count;

            // Keys are gathered in output order until 100 are held; with 30 history and 90 equity
            // hits, all 30 history keys and the first 70 equity keys are fetched, and none from
            // the later buckets.
            List<string> keysForSearch = new List<string>();
            WorkoutIDS(keysForSearch, historyResults);
            WorkoutIDS(keysForSearch, equityResults);
            WorkoutIDS(keysForSearch, allResults);
            WorkoutIDS(keysForSearch, exchangeResults);

            // One batched fetch of raw fields for those keys; instruments without a fetched row
            // are skipped when the results are built.
            var idAndFields = _diskBasedInstruments.SelectAllFieldsAndIDs(keysForSearch);


            PopulateSearchResultsWithInstrumentDefs(historyResults, filter, returnList, idAndFields, listOfEquitySymbols);
            PopulateSearchResultsWithInstrumentDefs(equityResults, filter, returnList, idAndFields, listOfEquitySymbols);
            PopulateSearchResultsWithInstrumentDefs(allResults, filter, returnList, idAndFields, listOfEquitySymbols);
            PopulateSearchResultsWithInstrumentDefs(exchangeResults, filter, returnList, idAndFields, listOfEquitySymbols);

            // A positive maxResults trims the list from the front; 0, as passed by the worker,
            // keeps everything.
            if (maxResults > 0)
            {
                returnList = returnList.GetRange(0, Math.Min(maxResults, returnList.Count));
            }

            return returnList;
        }

        /// <summary>
        /// Appends keys until the shared list holds 100, so a later call made after the limit is
        /// reached adds nothing; historyResults is just the parameter name and receives every
        /// bucket.
        /// </summary>
        private static void WorkoutIDS(List<string> idsToSelect, List<StoredInstrument> historyResults)
        {
            foreach (StoredInstrument storedInstrument in historyResults)
            {
                if (idsToSelect.Count < 100)
                {
                    idsToSelect.Add(storedInstrument.Key);
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Per-segment cache of CanViewInstruments, filled lazily under its own lock; segments
        /// without an exchange definition are cached as false and never looked up again for this
        /// object's lifetime.
        /// </summary>
        private Dictionary<string, bool> _canViewExchange = new Dictionary<string, bool>();

        private bool CanViewInstrumentsFromExchange(StoredInstrument storedInstrument)
        {
            string segid = storedInstrument.SymbolSFX;
            bool val;
            lock (_canViewExchange)
            {
                if (!_canViewExchange.TryGetValue(segid, out val))
                {
                    ExchangeDefinition exDef = null;

                    if (SegmentToExchangeLookup.Instance.TryGetValueSafe(storedInstrument.SymbolSFX, out exDef))
                    {
                        val = exDef.CanViewInstruments;
                    }
                    else
                    {
                        val = false;
                    }
                    _canViewExchange.Add(segid, val);
                }
            }

            return val;
        }

        /// <summary>
        /// True only when the SymbolSfx tag maps to an exchange definition that carries the "RSP"
        /// alias.
        /// </summary>
        private bool IsRSP(StoredInstrument storedInstrument)
        {
            FixEntry anEntry;
            if (storedInstrument.Message.Entries.TryGetValue(Tags.SymbolSfx, out anEntry))
            {
                ExchangeDefinition exDef = null;
                if (SegmentToExchangeLookup.Instance.TryGetValueSafe(anEntry.Value, out exDef))
                {
                    if (exDef.HasAlias("RSP"))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Appends to the shared returnList and stops as soon as it holds 1000 items across all
        /// calls. Each instrument gets its RawString from the fetched fields before conversion, and
        /// those without fields are skipped. Alternates of equities already listed are matched by
        /// upper-casing AltInstrument and searching the sorted key list.
        /// </summary>
        private void PopulateSearchResultsWithInstrumentDefs(List<StoredInstrument> historyResults, InstrumentFilterDel filter, List<SymbolSearchResultElement> returnList, Dictionary<string, string> idFieldMappings, List<string> listOfEquitySymbols)
        {
            var IsBetInputUser = _userManager.IsBetInputUser;

            foreach (StoredInstrument storedInstrument in historyResults)
            {
                if (returnList.Count == 1000)
                    return;

                string rs;
                if (idFieldMappings.TryGetValue(storedInstrument.Key, out rs))
                {
                    storedInstrument.RawString = rs;
                }
                else
                    continue;

                SymbolSearchResultElement ssre = TurnMessageInToSearchResultElement(storedInstrument);
                if (ssre == null)
                    continue;

                // skip alternates of equities that are already in the results
                if (!IsBetInputUser && !string.IsNullOrEmpty(ssre.AltInstrument) && listOfEquitySymbols.BinarySearch(ssre.AltInstrument.ToUpper()) >= 0)
                    continue;

                // A null filter accepts every element; a filter that returns false drops it.
                bool context = true;
                if (filter != null)
                {
                    context = filter(ssre);
                }

                if (context)
                    returnList.Add(ssre);
            }
        }

        private bool IsExchangeVisible(StoredInstrument theInstrument)
        {
            return SegmentToExchangeLookup.Instance.CanUserViewExchangeIns(theInstrument.SymbolSFX);
        }

        /// <summary>
        /// Substring tests on the BulletSecurityType tag: "B+" marks betting here, "P+" or "M+"
        /// physical and "C+" CFD below, so one value can match several. A missing tag gives false.
        /// </summary>
        private bool IsBetting(StoredInstrument theInstrument)
        {
            FixEntry result;
            if (theInstrument.Message.Entries.TryGetValue(Tags.BulletSecurityType, out result))
            {
                return result.Value.Contains("B+");
            }
            return false;
        }
        private bool IsPhysical(StoredInstrument theInstrument)
        {
            FixEntry result;
            if (theInstrument.Message.Entries.TryGetValue(Tags.BulletSecurityType, out result))
            {
                return result.Value.Contains("P+") || result.Value.Contains("M+");
            }
            return false;
        }
        private bool IsCFD(StoredInstrument theInstrument)
        {
            FixEntry result;
            if (theInstrument.Message.Entries.TryGetValue(Tags.BulletSecurityType, out result))
            {
                return result.Value.Contains("C+");
            }
            return false;
        }

        /// <summary>
        /// Splits StrategyDescription on '#' and tests whether the sixth field is exactly "S"; for
        /// example, "a#b#c#d#e#S" gives true, while fewer than six fields give false.
        /// </summary>
        private bool IsShare(StoredInstrument theInstrument)
        {
            FixEntry result;
            if (theInstrument.Message.Entries.TryGetValue(Tags.StrategyDescription, out result))
            {
                string[] contents = result.Value.Split('#');
                if ((contents.GetLength(0) >= 6))
                {
                    return contents[5] == "S";
                }
            }
            return false;
        }

        public static string GetInstrumentType(StoredInstrument theInstrument)
        {
            return theInstrument.L2_InstrumentType;
        }

        /// <summary>
        /// A null callback registers nothing. Store rows are kept only when their SymbolSfx tag
        /// matches exchange exactly. updateMethod is registered as the observer that Add and Remove
        /// notify, and then receives the current set as one Added batch.
        /// </summary>
        public void SearchForSymbolsInExchange(string exchange, SearchUpdate updateMethod)
        {
            if (updateMethod == null) return;

            var SearchResults = new List<SymbolSearchResultElement>();
            var theResults = _diskBasedInstruments.SelectSymbolSfx(exchange);

            foreach (var x in theResults)
            {
                string sec_exchange;
                if (x.Message.TryGet(Tags.SymbolSfx, out sec_exchange))
                {
                    if (sec_exchange == exchange)
                    {
                        var ssre = TurnMessageInToSearchResultElement(x);
                        SearchResults.Add(ssre);
                    }
                }
            }
            _exchangeObservers.Add(exchange, updateMethod);
            updateMethod(SearchResults, SearchOp.Added);
        }

        /// <summary>
        /// Builds a search-result element from the StoredInstrument's own properties and its FIX
        /// tags; CanView is set only when the segment has an exchange definition.
        /// </summary>
        private SymbolSearchResultElement TurnMessageInToSearchResultElement(StoredInstrument theMsg)
        {
            var toReturn = new SymbolSearchResultElement();


            toReturn.Symbol = theMsg.Symbol;
            toReturn.SymSfx = theMsg.SymbolSFX;

            ExchangeDefinition ed = null;
            if (SegmentToExchangeLookup.Instance.TryGetValueSafe(toReturn.SymSfx, out ed))
            {
                toReturn.CanView = ed.VisibleInstruments;
            }

            toReturn.Name = theMsg.SecurityDesc;
            toReturn.InstrumentType = theMsg.L2_InstrumentType;

            if (toReturn.InstrumentType == "Currencies")
            {
                toReturn.IsCurrency = true;
            }

            FixEntry fe;
            if (theMsg.Message.Entries.TryGetValue(Tags.StrategyDescription, out fe))
            {
                toReturn.StrategyDescription = fe.Value;
            }

            if (theMsg.Message.Entries.TryGetValue(Tags.BulletSecurityType, out fe))
            {
                toReturn.SiteType = fe.Value;
            }

            if (theMsg.Message.Entries.TryGetValue(Tags.AbbreviatedSymbol, out fe))
            {
                toReturn.ScalingFactor = fe.Value;
            }

            FixEntry den;
            if (theMsg.Message.Entries.TryGetValue(Tags.PotentialDayTrade, out den))
            {
                decimal d;
                // When the tag does not parse, Denominator stays 0 while DenominatorAsString keeps
                // the raw text.
                decimal.TryParse(den.Value, out d);
                toReturn.Denominator = d;
                toReturn.DenominatorAsString = den.Value;
            }

            string SOR;
            if (theMsg.Message.TryGet(Tags.IssuersStockCode, out SOR))
            {
                toReturn.SOR = SOR;
            }

            toReturn.IsForex = theMsg.IsFX;
            toReturn.IsFuture = theMsg.IsFuture;

            toReturn.IsHS = theMsg.IsHS;
            toReturn.IsEquity = theMsg.IsEquity;
            toReturn.IsRSP = IsRSP(theMsg);
            toReturn.IsRENVOLIO = theMsg.IsRENVOLIO;
            toReturn.IsOTC = theMsg.IsOTC;
            toReturn.IsCFD = IsCFD(theMsg);
            toReturn.IsBetting = IsBetting(theMsg);
            toReturn.IsPhysical = IsPhysical(theMsg);
            toReturn.IsShare = IsShare(theMsg);

            // OTC instruments display their Name, taken from SecurityDesc; all others display
            // their Symbol.
            if (toReturn.IsOTC)
            {
                toReturn.DisplaySymbol = toReturn.Name;
            }
            else
            {
                toReturn.DisplaySymbol = toReturn.Symbol;
            }

            // Runs after the flags and DisplaySymbol are filled, but before AltInstrument,
            // DisplayIsin and the currency fields are set.
            toReturn.ShortName = InstrumentStaticFunc.GetShortName(toReturn);

            FixEntry altSym;
            if (theMsg.Message.Entries.TryGetValue(Tags.SecurityID, out altSym))
            {
                toReturn.AltInstrument = altSym.Value;
            }

            // DisplayIsin is filled only for instruments that are not OTC, futures or FX and that
            // carry a SecurityID tag, using the same value as AltInstrument.
            if (toReturn.IsOTC)
            {
                toReturn.DisplayIsin = null;
            }
            else if (toReturn.IsFuture)
            {
                toReturn.DisplayIsin = null;
            }
            else if (toReturn.IsForex)
            {
                toReturn.DisplayIsin = null;
            }
            else
            {
                if (altSym != null)
                {
                    toReturn.DisplayIsin = altSym.Value;
                }
            }

            FixEntry currency;
            if (theMsg.Message.Entries.TryGetValue(Tags.Currency, out currency))
            {
                if (!string.IsNullOrEmpty(currency.Value))
                {
                    if (toReturn.IsOTC)
                    {
                        // An OTC currency tag can hold a comma-separated list, of which only the
                        // first entry is kept: "USD,EUR" gives "USD". Split always returns at
                        // least one element, so temp[0] exists.
                        var temp = currency.Value.Split(',');
                        if (temp.Length >= 1)
                            toReturn.Currency = temp[0];
                    }
                    else
                    {
                        toReturn.Currency = currency.Value;
                    }
                    // The ISO code is looked up only when the currency tag is non-empty.
                    Currency c = CurrencyMappingFactory.Instance.GetCurrency(toReturn.Currency);
                    toReturn.CurrencyISOCode = c.IsoCode;
                }
            }
            toReturn.ExpiryDate = Utils.ParseExpiryDate(theMsg.Message);
            return toReturn;
        }

        /// <summary>
        /// Moves symbol to the front of the history, removing every earlier occurrence, adds it to
        /// the sorted cache if absent and saves the result. History [A,B,C] with B added becomes
        /// [B,A,C].
        /// </summary>
        public void AddSearchWeightingForSymbol(string symbol)
        {
            _searchHistory.RemoveAll(e => { return e == symbol; });
            // more recent searches should be at the beginning
            _searchHistory.Insert(0, symbol);
            var result = _searchHistoryContainsCache.BinarySearch(symbol);
            if (result < 0)
            {
                _searchHistoryContainsCache.Insert(~result, symbol);
            }
            UpdateHistoryDB();
        }

        /// <summary>
        /// Empties both lists and saves the empty history.
        /// </summary>
        public void ClearAllWeightings()
        {
            _searchHistory.Clear();
            _searchHistoryContainsCache.Clear();
            UpdateHistoryDB();
        }

        /// <summary>
        /// Keeps the most recent SearchLimit entries and saves them comma-joined through the
        /// ConfigDatabase singleton; with SearchLimit 3, [D,A,B,C] is saved as "D,A,B".
        /// </summary>
        private void UpdateHistoryDB()
        {
            if (_searchHistory.Count > SearchLimit)
                _searchHistory.RemoveRange(SearchLimit, _searchHistory.Count - SearchLimit);

            ConfigDatabase.Instance.ConfigDBSetOption("SearchSymbols", "HistoryOrder", String.Join(",", _searchHistory.ToArray()));
        }

        public List<string> GetInstrumentTypes()
        {
            return _diskBasedInstruments.GetInstrumentTypes();
        }

        public Dictionary<string, string> GetHighestVersionNumberForTheseSegIDs(List<string> segs)
        {
            return _diskBasedInstruments.GetHighestVersionNumberForTheseSegIDs(segs);
        }

        public List<string> GetSymbolsForTheseSegments(List<string> oldSegs)
        {
            return _diskBasedInstruments.GetSymbolsForTheseSegments(oldSegs);
        }

        public List<SymbolSearchResultElement> GetAlts(List<string> listOfSymbols)
        {
            List<StoredInstrument> list = _diskBasedInstruments.SelectAlts(listOfSymbols);
            var results = new List<SymbolSearchResultElement>();
            foreach(StoredInstrument msg in list)
            {
                SymbolSearchResultElement ssre = TurnMessageInToSearchResultElement(msg);
                results.Add(ssre);
            }

            return results;
        }

        /// <summary>
        /// Upper-cases each symbol, fetches only those not yet cached in one batch, and caches
        /// every definition that builds; duplicate or missing symbols are left to SelectAllIDs.
        /// </summary>
        public void PreGetInstruments(List<string> symbols)
        {
            List<string> unknownSymbols=new List<string>();

            foreach (string sym in symbols)
            {
                string key = sym.ToUpper();
                if (!_instCacheDb.IsInCache(key))
                    unknownSymbols.Add(key);
            }

            List<StoredInstrument> SIs = GetInstrumentsAsSI(unknownSymbols);

            foreach(StoredInstrument si in SIs)
            {
                InstrumentDefinitionClass inst = TurnMessageInToInstrument(si.Message);
                if (inst != null)
                {
                    _instCacheDb.AddOrReplace(inst, null);
                }
            }
        }

        /// <summary>
        /// After the plain pre-get, batch-fetches the instruments whose SecurityID matches a
        /// requested symbol and caches their definitions. Every requested symbol gets an alt-cache
        /// entry holding the matching instrument's key, or an empty string when there is none.
        /// Symbols are matched as given here, not upper-cased.
        /// </summary>
        public void PreGetInstrumentsWithALT(List<string> symbolPreGetList)
        {
            PreGetInstruments(symbolPreGetList);

            List<StoredInstrument> SIs = _diskBasedInstruments.SelectAlts(symbolPreGetList);
            var mapAltInstruments=new Dictionary<string, string>();

            // Duplicate requested symbols collapse into a single entry.
            foreach (var s in symbolPreGetList)
            {
                if (!mapAltInstruments.ContainsKey(s))
                {
                    mapAltInstruments.Add(s,string.Empty);
                }
            }

            foreach(var si in SIs)
            {
                // When several instruments share a SecurityID, the one that comes last in SIs
                // wins.
                if(mapAltInstruments.ContainsKey(si.SecurityID))
                    mapAltInstruments[si.SecurityID] = si.Key;
            }

            foreach (var topLinkedInst in mapAltInstruments)
            {
                AddToALTCache(topLinkedInst.Key,topLinkedInst.Value);
            }

            foreach (StoredInstrument si in SIs)
            {
                InstrumentDefinitionClass inst = TurnMessageInToInstrument(si.Message);
                if (inst != null)
                {
                    _instCacheDb.AddOrReplace(inst, null);
                }
            }
        }


        private InstrumentDefinitionClass TurnMessageInToInstrument(FixMessage theMsg)
        {
            return InstrumentCreator.CreateInstrument(theMsg, _mFactory);
        }

        /// <summary>
        /// A null or empty key fails at once. Otherwise the instrument is always read from the
        /// store rather than the cache, rebuilt and written into the cache with AddOrReplace; false
        /// comes back when the key is not stored or no definition can be built.
        /// </summary>
        public bool GetInstrument(string strKey, out InstrumentDefinitionClass instrument)
        {
            if (string.IsNullOrEmpty(strKey))
            {
                instrument = null;
                return false;
            }

            StoredInstrument si = Get(strKey);
            if (si != null)
            {
                FixMessage theMsg = si.Message;
                instrument = TurnMessageInToInstrument(theMsg);
                if (instrument != null)
                {
                    _instCacheDb.AddOrReplace(instrument, null);
                    return true;
                }
            }

            instrument = null;
            return false;
        }
    }
}
