using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CALRIRIX.Business.CacheService;
using CALRIRIX.Business.InstrumentDefinition;
using CALRIRIX.Business.InstrumentDefinition.Core.Misc;
using CALRIRIX.Business.InstrumentDefinition.Interfaces;
using CALRIRIX.Business.InstrumentProviderService.Interface;
using CALRIRIX.Business.InstrumentProviderService.Misc;
using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.Rest.GetInstrument;
using CALRIRIX.Business.Rest.GetInstrument.Utilities;
using CALRIRIX.Business.Rest.RestSearch;
using CALRIRIX.Business.Rest.RestSearch.Interface;
using CALRIRIX.Business.Rest.RestSearch.Utilities;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Protobuf.Models;

namespace CALRIRIX.Business.InstrumentProviderService.Providers
{
    /// <summary>
    /// First Stab at Instrument provider that makes rest call to get the set of instrument
    /// instead of using the CALRIRIX computer DLI DB
    /// </summary>
    public class OnDemandProvider : DbProviderBase, IInstrumentProvider
    {
        #region Private Fields

        private readonly IRestInstrumentSearch _restSearchService;
        private readonly IRestInstrumentGet _restInstrumentService;
        private Task<IList<SymbolSearchResultElement>> _task;
        private readonly IInstrumentFactory<Protobuf.Models.Instrument> _protoInsFactory;

        private string _enviroment;
        private string _user;

        /// <summary>
        /// Factory entry point; db may be null and is passed straight to the base provider.
        /// </summary>
        public static IInstrumentProvider Creator(IMainInstrumentLegacy db = null)
        {
            IInstrumentProvider newProvider = new OnDemandProvider(db);
            return newProvider;
        }

        /// <summary>
        /// Default Constructor for object from a compatible DbProvider
        /// </summary>
        /// <param name="db">Database interface object</param>
        protected OnDemandProvider(IMainInstrumentLegacy db) 
            : this(db,
                new RestSearch(new SearchRestConfig
                {
                    RequestedExchanges =SegmentToExchangeLookup.Instance.GetUserExchangeList(),
                    AllowBrowseOnAllExchange = false,
                }),new RestInstrument(new InstrumetRestConfig()), InstrumentDefinition_ProtobufFactory.GetFactory())
        {
        }
        
        /// <summary>
        /// This holds only the most recent callback passed to the asynchronous
        /// SearchForAllBegining; each call replaces it.
        /// </summary>
        private MainInstrumentBase.InstrumentSearchResultsDel _orgReturnMethod = null;

        #endregion

        #region Constructors

        private readonly InstrumentCacheService _intrumentCacheRest = new InstrumentCacheService();
        private readonly InstrumentSearchCacheService _instrumentSearchCache = new InstrumentSearchCacheService();
        private int _maxDbRes = 0;

        /// <summary>
        /// DI enable constructor for object from a compatible DbProvider
        /// </summary>
        /// <param name="db">Database interface object</param>
        protected OnDemandProvider(IMainInstrumentLegacy db, IRestInstrumentSearch restInstrumentSearch,
            IRestInstrumentGet restInstrumentGet, IInstrumentFactory<Protobuf.Models.Instrument> instrumentFactory)
            : base(db)
        {
            _restSearchService = restInstrumentSearch;
            _restInstrumentService = restInstrumentGet;
            _protoInsFactory = instrumentFactory;
        }

        #endregion

        #region Public Interface Methods and Props

        public string Environment
        {
            get => _enviroment;
            set => _enviroment = value;
        }

        public string User
        {
            get => _user;
            set => _user = value;
        }

        public IList<SymbolSearchResultElement> SearchForAllBegining(string searchString, MainInstrumentBase.InstrumentFilterDel filter, MainInstrumentBase.InstrumentSearchResultsDel returnMethod, int maxResults, out int numHistoryEntries)
        {
            //async call
            _orgReturnMethod = returnMethod;
            numHistoryEntries = 0;
            // This is fire and forget: the method returns null at once, numHistoryEntries is
            // always 0, and results arrive later through returnMethod on a thread pool thread
            // rather than the UI thread.
            Task.Run(() => this.RunTaskAsync(searchString, returnMethod, maxResults, filter.Invoke) );
            return null;
        }

        public IList<SymbolSearchResultElement> SearchForAllBegining(string searchString, MainInstrumentBase.InstrumentFilterDel filter, int maxResults, out int numHistoryEntries)
        {
            var results = _restSearchService.SearchForInstrumets(searchString, maxResults, filter.Invoke);
            numHistoryEntries = 0;
            return results;
        }

        #region Symbol Search Service Calls

        public IList<SymbolSearchResultElement> SearchBulkForInstrument(IEnumerable<string> symbols)
        {
            // Duplicates and null or empty symbols are dropped before any lookup, so each key is
            // requested only once.
            var symbolList = symbols.Distinct().Where(x => !string.IsNullOrEmpty(x)).ToList();


            // When every input was empty or a duplicate, a new empty list comes back and neither
            // the cache nor REST is touched.
            if (symbolList?.Count == 0) 
                return Enumerable.Empty<SymbolSearchResultElement>().ToList();

            //Try to look in the DB of search result for symbols      
            
            var resultFromCache =  _instrumentSearchCache.GetMultipleFromCache(symbolList, out var notFoundKey);

            //If all the symbols were found in the cache skip the rest.       

            if (notFoundKey.Count == 0)
                return resultFromCache;

            //If we do have missing values then get theme and combine with the orginal found records...

            var restResult = Task.Run(async () => await _restSearchService.SearchBulkForInstrumentAsync(CancellationToken.None, notFoundKey, notFoundKey.Count)).Interceptor();
          
            //Save the new search result to search cache
            _instrumentSearchCache.AddOrReplaceMultiple(restResult.Result);

            //If none of the symbols were found in cache or
            //the cache lookup list is empty

            if (notFoundKey.Count == symbolList?.Count 
                || resultFromCache.Count == 0)
                return restResult.Result;
            
            // This returns a mix of cached and freshly fetched elements for the requested symbols.
            return ProviderHelper.CombineTwoResultList(resultFromCache, restResult.Result);
            
        }


        public IList<SymbolSearchResultElement> SearchForSymbolBegining(string symBeg)
        {           
            Task<IList<SymbolSearchResultElement>> task = _restSearchService.SearchForInstrumetsAsync(CancellationToken.None, symBeg, int.MaxValue);
            // This blocks the caller until the REST search completes; int.MaxValue means no limit
            // on the number of results.
            Task.WaitAll(task);
            return task.Result;
        }

        #endregion

        public IList<SymbolSearchResultElement> GetAlts(List<string> listOfSymbols)
        {
            return _restSearchService.SearchBulkForAlts(listOfSymbols, Int32.MaxValue);
        }

        /// <summary>
        /// Async call to search all the symbols stored in the Database for the specified exchange 
        /// </summary>
        /// <param name="exchange">The requested specific exchange to search in the database</param>
        /// <param name="resultsDel">Delegate to return the results - the string must be the exchange requested</param>
        public void SearchForSymbolsInExchange(string exchange, MainInstrumentBase.SearchUpdate resultsDel)
        {
            throw new NotImplementedException("Not yet determine how to implement this. Jira LFE-1711 will implement this");
        }
        /// <summary>
        /// Add if not already added a search weighting for a symbol, this can be used for example in option chains so that 
        /// not all the symbols returned from the database would not be known and look up would need to be made for each option
        /// Not typically overridden
        /// </summary>
        /// <param name="symbol">Symbol to add</param>
        public void AddSearchWeightingForSymbol(string symbol)
        {
            throw new NotImplementedException("Not yet determine if in new logic this would be neccesery");
        }


        /// <summary>
        /// Clear all the currently stored search weightings
        /// </summary>
        public void ClearAllSearchWeightings()
        {
            throw new NotImplementedException("Not yet determine if in new logic this would be neccesery");
        }

        #endregion

        #region InstrumetProvider Interface Methods


        /// <summary>
        /// This method will try to get an instrument from the DB dirrectly, or from an provider specific API
        /// If the data is not foung a fetch from the source will be initiated.
        /// 
        /// This method will block while it waits for the result to return.
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="instrument"></param>
        public bool TryGetInstrument(string strKey, out InstrumentDefinitionClass instrument)
        {

            // The cache is checked first; it reports a miss for a null or empty key, which then
            // ends the lookup below without any REST call.
            if (TryGetInstrumentFromCache(strKey, out instrument))
                return true;

            if (string.IsNullOrEmpty(strKey))
                return false;
                       
            // With no type known, both Symbol and SymbolID lookups are tried.
            return TryGetInsWithUnkType(strKey, out instrument);
        }

        public bool TryGetInstrument(InstrumentIdentifier identifier, out InstrumentDefinitionClass instrument)
        {
            if (TryGetInstrumentFromCache(identifier.Value, out instrument))
                return true;

            return GetInstrumentBase(identifier.Value, identifier.Type, out instrument);

        }

        private bool GetInstrumentBase(string strKey, InstrumentIdentifier.IdentifierType type, 
            out InstrumentDefinitionClass instrument)
        {
            // An unspecified type goes back through the string overload, which ends in the two-way
            // Symbol and SymbolID lookup.
            if (type == InstrumentIdentifier.IdentifierType.Unspecified)
                return TryGetInstrument(strKey, out instrument);


            var task = _restInstrumentService.GetInstrument(strKey, type);

            // A null REST result maps to a null instrument and a false return.
            return CreateInternalIntstrument(out instrument, task);

        }
        public bool TryGetInstrument(string strKey, string type, out InstrumentDefinitionClass instrument)
        {
            if (TryGetInstrumentFromCache(strKey, out instrument))
                return true;

            // The type string is parsed into an identifier type; if it comes out unspecified, the
            // lookup falls back to trying both key kinds.
            var identifier = InstIdentifierParser.CreateInstrumentIdentifier(strKey, type);
            return GetInstrumentBase(strKey, identifier.Type, out instrument);
        }

        public InstrumentDefinitionClass GetAltInstrument(string symbol)
        {
            // This only reads the cache and never fetches, so an instrument that is not cached
            // yields null.
            this.TryGetInstrumentFromCache(symbol, out InstrumentDefinitionClass alt);
            return alt;
        }

        public InstrumentDefinitionClass GetAltInstrument(InstrumentIdentifier identifier)
        {
            this.TryGetInstrumentFromCache(identifier.Value, out InstrumentDefinitionClass alt);
            return alt;
        }


        /// <summary>
        /// Pre gets instruments into CACHE
        /// </summary>
        /// <param name="symbolPreGetList">List of symbols to get</param>
        public void PreGetInstrumentsWithALT(List<string> symbolPreGetList)
        {
            if (symbolPreGetList == null || symbolPreGetList.Count == 0) 
                return;
            

            // Cached symbols are skipped. Empty keys also miss the cache, so the second filter is
            // what removes them.
            var listToProcess = symbolPreGetList
                .Where(sym => !TryGetInstrumentFromCache(sym, out _))
                .Where(sym => !string.IsNullOrEmpty(sym)).ToList();


            if (listToProcess.Count > 0)
            {
                // Half the processor count, rounded to even at the midpoint and at least 1: 8 cores
                // give 4, 6 give 3, 3 give 2 and 1 gives 1.
                var maxDegree = Math.Max(1, (int)Math.Round((double) System.Environment.ProcessorCount / 2));

                // Only symbols missing from the cache go into the single bulk REST request.
                var newIdentifierList = InstIdentifierParser.CreateListOfIdentifiers(listToProcess);

                var restResult = _restInstrumentService.GetInstruments(newIdentifierList);
                // A null or empty REST reply leaves the cache unchanged.
                if (restResult != null && restResult.Count > 0)
                {
                    // The mapped instrument is thrown away; the call runs only for the cache entry
                    // it creates, and these entries are written from several threads at once.
                    Parallel.ForEach(restResult, new ParallelOptions { MaxDegreeOfParallelism = maxDegree },
                        (protoIns) => CreateInternalIntstrument(out var _, protoIns));
                }
            }
        }

        /// <summary>
        /// Update and notification members throw NotImplementedException, so callers must not route
        /// legacy updates to this provider.
        /// </summary>
        public void AddInstrumentUpdate(InstrumentUpdate instrumentUpdate)
        {
            throw new System.NotImplementedException();
        }

        public void RemoveInstrument(InstrumentUpdate instrumentUpdate)
        {
            throw new System.NotImplementedException();
        }

   

        public void AddInstrumentUpdate(FixMessage instrumentUpdateMessage)
        {
            
            throw new NotImplementedException("Legacy Methods, Should not be use withOnDemandProvider");
        }

        public void RemoveInstrument(FixMessage instrumentUpdate)
        {
            throw new NotImplementedException("Legacy Methods, Should not be use withOnDemandProvider");
        }

        #endregion

        #region Cache

        public InstrumentCacheService GetInstrumentCacheService()
        {
            return _intrumentCacheRest;
        }

        /// <summary>
        /// Try to get the instrument from the CACHE
        /// </summary>
        /// <param name="key">key to search for - symbol or symbolid</param>
        /// <param name="instrument">Instrument result - null if not found</param>
        /// <returns></returns>
        public bool TryGetInstrumentFromCache(string key, out InstrumentDefinitionClass instrument)
        {
            // A null or empty key never reaches the cache and always yields null and false.
            if (string.IsNullOrEmpty(key))
            {
                instrument = null;
                return false;
            }
            
            
            return _intrumentCacheRest.TryGetFromCache(key, out instrument);
        }

        /// <summary>
        /// The found flag is dropped, so callers must test the instrument for null.
        /// </summary>
        public void GetInstrumentFromCache(string key, out InstrumentDefinitionClass instrument)
            => TryGetInstrumentFromCache(key, out instrument);

        /// <summary>
        /// Provides a delegate callback that is fired on the specified symbols alt object changing
        /// </summary>
        public void LetMeKnowIfThisSymbolsAltInstrumentChanges(string symbol, MethodInvoker mInstrumentDefinitionAltInstrumentChanged)
        {
            throw new NotImplementedException();
        }

        public void StopTellingMeAboutThisSymbolsAltInstrumentChanges(string symbol, MethodInvoker mInstrumentDefinitionAltInstrumentChanged)
        {
            throw new NotImplementedException();
        }

        #endregion



        #region Not Used in OnDemandProvider

        /// <summary>
        /// Add Interesr in instrument that  is storred in DB
        /// </summary>
        /// <param name="key">Persistant Id:symbol_sym_exh</param>
        /// <param name="callBack">Call this method when there had been hit in the DB</param>
        public void AddInterestInInstrument(string key, Action<StoredInstrument> callBack)
        {
            throw new NotImplementedException("Legacy methods to notifie that instrument was save in DB.                              " +
                                              "Do not use in new logic");
        }

        public List<string> GetInstrumentTypes()
        {
            throw new System.NotImplementedException("Not yet determine how to implement this. Jira LFE-1713 will implement this");
        }
        public List<string> GetSymbolsForTheseSegments(List<string> oldSegs)
        {
            throw new System.NotImplementedException("Not yet determine how to implement this. Jira LFE-1711 will implement this");
        }
        /// <summary>
        /// This returns null rather than a list, and callers must handle that.
        /// </summary>
        public List<string> GetExpiredInstruments()
        {
            return null;
        }

        /// <summary>
        /// This returns null rather than a dictionary.
        /// </summary>
        public Dictionary<string, string> GetHighestVersionNumberForTheseSegIDs(List<string> segs)
        {
            return null;
        }
        #endregion

        #region Private Method



        #region Search Instrument 

        /// <summary>
        /// Helper method to process the searching asynchronously 
        /// </summary>
        /// <param name="searchString"></param>
        /// <param name="returnMethod"></param>
        /// <param name="maxResults"></param>
        /// <param name="filter"></param>
        private  void  RunTaskAsync(string searchString,
            MainInstrumentBase.InstrumentSearchResultsDel returnMethod,
            int maxResults,
            Func<SymbolSearchResultElement, bool> filter)
        {
            // This is a single shared field, so concurrent searches overwrite each other's value.
            _maxDbRes = maxResults;
            var results = _restSearchService.SearchForInstrumets(searchString, maxResults, filter.Invoke);
            // This callback runs on the worker thread, so Windows Forms handlers must marshal back
            // to the UI thread themselves; the history count passed is always 0.
            returnMethod(searchString, results, 0);

        }

        /// <summary>
        /// (NO LONGER USE ASYNC, LEAVE until get all methods working) Older methods to call for details of instrumet asyncronously 
        /// </summary>
        /// <param name="searchString"></param>
        /// <param name="filter"></param>
        /// <param name="maxResults"></param>
        private void GetResultAsync(string searchString,
            MainInstrumentBase.InstrumentFilterDel filter,
            int maxResults)
        {
            // This blocks until the search finishes, then hands the results to the stored callback
            // through delegate BeginInvoke, so the callback runs on another thread.
            CancellationTokenSource tokenSource = new CancellationTokenSource();
            _task = _restSearchService.SearchForInstrumetsAsync(tokenSource.Token, searchString, maxResults, filter.Invoke);
            Task.WaitAll(_task);
            _orgReturnMethod.BeginInvoke(searchString, _task.Result, 0, null, null);
            // The search task has completed by this point, so this only signals the token and
            // disposes the task.
            CancelTask(tokenSource, _task);
        }


        #region Get Instrument 

        /// <summary>
        /// Converts the Rest result into a Internal Instrument and create a Cache entry for it
        /// </summary>
        /// <param name="instrument"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        private bool CreateInternalIntstrument(out InstrumentDefinitionClass instrument,
            InstrumentProtobufDefinition result)
        {

            // A null REST result maps to null here, which the caller sees as a false return.
            instrument = MapToInternalObj(result);
            if (instrument == null)
            {
                return false;
            }

            return instrument != null;
        }

        /// <summary>
        /// The purpose of this method is to  map Rest result into Internal Object
        /// This wil also create a Object in Cache
        /// </summary>
        /// <param name="restInstrument"></param>
        /// <returns></returns>
        private InstrumentDefinitionClass MapToInternalObj(InstrumentProtobufDefinition restInstrument)
        {
            if (restInstrument == null)
                return null;
            
            // The instrument cache is handed to the creator, so mapping a REST result is also what
            // puts the instrument into the cache; nothing else in this class writes to it.
            return InstrumentCreator.CreateInstrument(restInstrument, _protoInsFactory, _intrumentCacheRest);
        }

        /// <summary>
        /// Try to get instrument with Unknown type specified
        /// Result a Bool if a instrument was found
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="instrument"></param>
        /// <returns></returns>
        private bool TryGetInsWithUnkType(string strKey, out InstrumentDefinitionClass instrument)
        {
            CancellationTokenSource tokenSource = new CancellationTokenSource(); 
            
            // The key could be either a symbol or a symbol id, so both lookups run at once with a
            // shared token.
            var listOfTask = new Task<InstrumentProtobufDefinition>[] 
                { Task.Run(()
                            => _restInstrumentService.GetInstrumentAsync(tokenSource.Token, strKey, InstrumentIdentifier.IdentifierType.Symbol)).Interceptor(),
                  Task.Run(()
                            => _restInstrumentService.GetInstrumentAsync(tokenSource.Token,
                                strKey, InstrumentIdentifier.IdentifierType.SymbolID)).Interceptor()
                }; 

            // This blocks until both lookups finish, and if either one faults, the
            // AggregateException propagates out of TryGetInstrument.
            Task.WaitAll(listOfTask);
            // Array order decides a tie: when both lookups return an instrument, the Symbol result
            // wins over the SymbolID one.
            Task<InstrumentProtobufDefinition> resultTask = listOfTask.FirstOrDefault(x => x.Result != null);

            // Both tasks have already finished here, so this only signals the token and disposes
            // them.
            CancelTask(tokenSource, listOfTask);

            if (resultTask == null)
            {
                instrument = null;
                return false;
            }

            return CreateInternalIntstrument(out instrument, resultTask.Result);

        }

        #endregion

        /// <summary>
        /// This signals the token, waits for each task that was not cancelled and disposes it. Any
        /// exception is logged and swallowed, so cleanup never throws to the caller.
        /// </summary>
        private void CancelTask<T>(CancellationTokenSource token, params Task<T>[] tasks )
        {
            try
            {
                if (!token.IsCancellationRequested)
                    token.Cancel();

                foreach (var task in tasks)
                {
                    if (!task.IsCanceled)
                    {
                        // WaitAny does not rethrow a faulted task's exception, and waiting first
                        // ensures Dispose only runs on a completed task.
                        Task.WaitAny(task);
                        task.Dispose();

                    }

                }

            }
            catch (Exception ex)
            {
                Logger.LogInfo("There was issue when canceling REST call task:" + ex.Message);
                //Decided to do nothing.. 
            }
        }

        #endregion
        #endregion
    }
}
