/*
 * Answers instrument lookups and searches by combining a legacy database service with REST search
 * and REST get services. The usual pattern starts the REST call on a thread-pool task and runs the
 * legacy query on the calling thread meanwhile. It then either cancels REST, when the legacy side
 * already has enough results, or waits and merges both lists through
 * ProviderHelper.CombineTwoResultList. Instruments returned by REST are mapped with the protobuf
 * factory and the REST instrument cache, then registered with the legacy service. Cache lookups
 * check the REST cache before the legacy cache, and bulk search results are kept in a separate
 * search cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CALRIRIX.Business.CacheService;
using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.Rest.GetInstrument;
using CALRIRIX.Business.Rest.GetInstrument.Utilities;
using CALRIRIX.Business.Rest.RestSearch;
using CALRIRIX.Business.Rest.RestSearch.Interface;
using CALRIRIX.Business.Rest.RestSearch.Model;
using CALRIRIX.Business.Rest.RestSearch.Utilities;
using CALRIRIX.Business.InstrumentDefinition.Core.Misc;
using CALRIRIX.Business.InstrumentDefinition.Interfaces;
using CALRIRIX.Business.InstrumentDefinition.Updates;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Business.InstrumentDefinition.Core;
using CALRIRIX.Business.InstrumentProviderService.Interface;
using CALRIRIX.Business.InstrumentProviderService.Misc;
using CALRIRIX.Business.InstrumentDefinition;
using CALRIRIX.Protobuf.Models;

namespace CALRIRIX.Business.InstrumentProviderService.Providers
{
    public class DbRestAdapterProvider : DbProviderBase, IInstrumentProvider
    {
        /// <summary>
        /// Wires the real services: a REST search limited to the user's exchanges with browsing
        /// across all exchanges turned off, a REST instrument getter and the shared protobuf
        /// factory.
        /// </summary>
        protected DbRestAdapterProvider(IMainInstrumentLegacy db)
            : this(db,
                new RestSearch(new SearchRestConfig()
                {
                    RequestedExchanges = SegmentToExchangeLookup.Instance.GetUserExchangeList(),
                    AllowBrowseOnAllExchange = false
                }),
                new RestInstrument(new InstrumetRestConfig()),
                InstrumentDefinition_ProtobufFactory.GetFactory()
               )
        {
        }

        private readonly IRestInstrumentSearch _restSearch;
        private readonly IRestInstrumentGet _restInstrumentService;

        /// <summary>
        /// Holds instruments built from REST answers and updates; every cache lookup here reads it
        /// before the legacy cache.
        /// </summary>
        private readonly InstrumentCacheService _intrumentCacheRest = new InstrumentCacheService();
        private readonly IInstrumentFactory<Instrument> _protoInsFactory;
        /// <summary>
        /// Filled only by SearchBulkForInstrumentsBase after it has waited for REST, and read only
        /// by SearchBulkForInstrument.
        /// </summary>
        private readonly InstrumentSearchCacheService _instrumentSearchCache = new InstrumentSearchCacheService();

        protected DbRestAdapterProvider(
            IMainInstrumentLegacy db,
            IRestInstrumentSearch restInstrumentSearch,
            IRestInstrumentGet restInstrumentGet,
            IInstrumentFactory<Instrument> instrumentFactory
            ) : base(db)
        {
            _restSearch = restInstrumentSearch;
            _restInstrumentService = restInstrumentGet;
            _protoInsFactory = instrumentFactory;
        }

        /// <summary>
        /// Static creator stored in the factory's table; the constructors are protected, so the
        /// factory builds instances through this.
        /// </summary>
        public static IInstrumentProvider Creator(IMainInstrumentLegacy db) => new DbRestAdapterProvider(db);

        /// <summary>
        /// The legacy service's own immediate result is returned as is; REST results reach the
        /// caller only later, through returnMethod, once the legacy search calls back.
        /// </summary>
        public IList<SymbolSearchResultElement> SearchForAllBegining(String searchString,
            MainInstrumentBase.InstrumentFilterDel filter,
            MainInstrumentBase.InstrumentSearchResultsDel returnMethod, int maxResults, out int numHistoryEntries)
        {
            // Each database callback receives the callback, filter and maximum result count of its
            // own search, so overlapping searches do not share them.
            var searchFilter = filter == null ? null : new Func<SymbolSearchResultElement, bool>(filter);
            // The legacy side keeps the original filter delegate, while REST gets it wrapped as a
            // Func; a null filter stays null for both.
            return _legacyService.SearchForAllBegining(searchString, filter,
                (cbSearch, cbResults, cbHistory) => CheckRestService(cbSearch, cbResults, cbHistory, returnMethod, searchFilter, maxResults),
                maxResults, out numHistoryEntries);
        }

        /// <summary>
        /// This overload does no lookup at all: it reports zero history entries and an empty
        /// result.
        /// </summary>
        public IList<SymbolSearchResultElement> SearchForAllBegining(String searchString,
            MainInstrumentBase.InstrumentFilterDel filter, int maxResults, out int numHistoryEntries)
        {
            numHistoryEntries = 0;
            return (IList<SymbolSearchResultElement>)Enumerable.Empty<SymbolSearchResultElement>();
        }

        public IList<SymbolSearchResultElement> SearchBulkForInstrument(IEnumerable<string> symbols)
        {
            // Duplicates and null or empty strings are dropped first; for example ["A", "A", "",
            // null, "B"] becomes ["A", "B"]. A null sequence throws here.
            var list = symbols.Distinct().Where(x => !String.IsNullOrEmpty(x)).ToList();
            if (list?.Count == 0)
                return Enumerable.Empty<SymbolSearchResultElement>().ToList();

            IList<string> symbolsToSearch;
            // Returns the cached hits and outputs the symbols that still need a lookup.
            var searchCache = _instrumentSearchCache.GetMultipleFromCache(list, out symbolsToSearch);

            if (symbolsToSearch.Count == 0)
                return searchCache;

            //if we cannot find from cache we should use REST
            IList<SymbolSearchResultElement> restResult = SearchBulkForInstrumentsBase(symbolsToSearch);
            // When every symbol missed the cache, or the cache gave nothing, the REST result
            // stands alone. For example, with 3 symbols and 1 cached, the 2 misses go to REST and
            // the two lists are merged below.
            if (symbolsToSearch.Count == list?.Count || searchCache.Count == 0)
                return restResult;

            //if some of the instrument has came from cache and the others from REST we should combine them together
            return ProviderHelper.CombineTwoResultList(searchCache, restResult);
        }

        public IList<SymbolSearchResultElement> SearchForSymbolBegining(string symBeg)
        {
            //waits for the REST
            var cancelToken = new CancellationTokenSource();
            // The REST search is asked for an unlimited count, and the legacy search runs on this
            // thread while it is in flight.
            var task = Task.Run(async () =>
                        await _restSearch.SearchForInstrumetsAsync(cancelToken.Token, symBeg, Int32.MaxValue).Interceptor());

            var legacyResults = _legacyService.SearchForSymbolBegining(symBeg);

            task.Wait();
            // This blocks until REST finishes; legacy results go first into the merge.
            return ProviderHelper.CombineTwoResultList(legacyResults, task.Result);
        }

        public IList<SymbolSearchResultElement> GetAlts(List<string> listOfSymbols)
        {
            //start REST call task first
            var cancelToken = new CancellationTokenSource();
            // REST is asked for at most one result per requested symbol.
            var task = Task.Run(async () =>
                        await _restSearch.SearchBulkForAltsAsync(cancelToken.Token, listOfSymbols, listOfSymbols.Count).Interceptor());

            var legacyResults = _legacyService.GetAlts(listOfSymbols);

            //we won't wait if it is already there
            if (legacyResults.Count >= listOfSymbols.Count)
            {
                Task.Run(() => CancelTask(cancelToken, task));
                return legacyResults;
            }
            //if we don't have all of the results and we might get the rest from the REST call
            task.Wait();
            // The merged list is capped at the number of requested symbols.
            return ProviderHelper.CombineTwoResultList(legacyResults, task.Result, listOfSymbols.Count);
        }


        /// <summary>
        /// The lookup order is both caches, then the legacy database, then REST with both the
        /// Symbol and Epic types. A null or empty key returns false with a null instrument.
        /// </summary>
        public bool TryGetInstrument(string strKey, out InstrumentDefinitionClass instrument)
        {
            if (TryGetInstrumentFromCache(strKey, out instrument))
            {
                return true;
            }

            if (String.IsNullOrEmpty(strKey))
                return false;


            return TryGetInsWithUnkType(strKey, out instrument);
        }

        public bool TryGetInstrument(InstrumentIdentifier identifier, out InstrumentDefinitionClass instrument)
        {
            // A null identifier passes a null value to the cache lookup, which misses, so the
            // method returns false just below.
            if (TryGetInstrumentFromCache(identifier?.Value, out instrument))
            {
                return true;
            }

            if (identifier == null)
                return false;

            return GetInstrumentBase(identifier.Value, identifier.Type, out instrument);
        }

        public bool TryGetInstrument(string strKey, string type, out InstrumentDefinitionClass instrument)
        {
            if (TryGetInstrumentFromCache(strKey, out instrument))
            {
                return true;
            }

            if (String.IsNullOrEmpty(strKey))
                return false;

            // The type text is parsed case-insensitively, and an unparsable type becomes Unknown,
            // which routes to the both-types lookup.
            var identifier = InstIdentifierParser.CreateInstrumentIdentifier(strKey, type);
            return GetInstrumentBase(strKey, identifier.Type, out instrument);
        }

        public InstrumentDefinitionClass GetAltInstrument(InstrumentIdentifier identifier)
        {
            //user should use this only after the instrument has got from the GetInstrument Methods
            _intrumentCacheRest.TryGetFromCache(identifier.Value, out InstrumentDefinitionClass result);

            return result;
        }

        public void PreGetInstrumentsWithALT(List<String> symbolPreGetList)
        {
            // Preloading skips symbols already in either cache or empty, and asks REST for each
            // remaining one as both a Symbol and an Epic.
            if (symbolPreGetList == null || symbolPreGetList.Count == 0) return;

            //don't get the list from Rest which we already got
            List<String> symPreGetFilteredList = symbolPreGetList.Where(sym => !TryGetInstrumentFromCache(sym, out InstrumentDefinitionClass tempCacheOuput)).Where(sym => !String.IsNullOrEmpty(sym)).ToList();

            if (symPreGetFilteredList.Count > 0)
            {
                // Each symbol becomes two identifiers, so REST receives twice as many entries as
                // there are symbols.
                var listOfIdentifiers = InstIdentifierParser.CreateListOfIdentifiers(symPreGetFilteredList);
                var restAnswer = _restInstrumentService.GetInstruments(listOfIdentifiers);

                if (restAnswer != null && restAnswer.Count > 0)
                {
                    foreach (var protoIns in restAnswer)
                    {
                        //filter out the one comes from REST
                        // Each symbol REST answered with an instrument is removed, so the legacy
                        // service preloads only the symbols still missing.
                        if (CreateInternalInstrument(out InstrumentDefinitionClass cacheOutput, protoIns))
                            symPreGetFilteredList.Remove(cacheOutput.Identifier.Value);
                    }
                }

                //get the other symbol from legacy DB
                _legacyService.PreGetInstrumentsWithALT(symPreGetFilteredList);
            }
        }

        public void AddInstrumentUpdate(InstrumentUpdate instrumentUpdate)
        {
            // The updater is disposed when the method returns. Only an update it applies against
            // the REST cache is passed on to the legacy registration.
            using var instrumentUpdater = new NewModelInstrumentUpdate();

            if (instrumentUpdater.TryUpdateInstrument(instrumentUpdate, _intrumentCacheRest))
            {
                _legacyService.RegisterInstrument(instrumentUpdater.Instrument);
            }
        }

        public void RemoveInstrument(InstrumentUpdate instrumentUpdate)
        {
            using var instrumentUpdater = new NewModelInstrumentUpdate();

            // The removal follows the same path as AddInstrumentUpdate but unregisters from the
            // legacy service.
            if (instrumentUpdater.TryUpdateInstrument(instrumentUpdate, _intrumentCacheRest))
            {
                _legacyService.UnregisterInstrument(instrumentUpdater.Instrument);
            }
        }

        public bool TryGetInstrumentFromCache(string key, out InstrumentDefinitionClass instrument)
        {
            // An empty key never reaches either cache.
            if (String.IsNullOrEmpty(key))
            {
                instrument = null;
                return false;
            }

            //first check the caches and return if it found
            if (_intrumentCacheRest.TryGetFromCache(key, out instrument) || _legacyService.InstCacheDb.TryGetFromCache(key, out instrument))
            {
                // A REST cache entry shadows a legacy cache entry stored under the same key.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Drops the success flag; on a miss the out value is null.
        /// </summary>
        public void GetInstrumentFromCache(string key, out InstrumentDefinitionClass instrument) => TryGetInstrumentFromCache(key, out instrument);

        public void LetMeKnowIfThisSymbolsAltInstrumentChanges(string symbol, MethodInvoker mInstrumentDefinitionAltInstrumentChanged)
        {
            // The subscription is keyed by the resolved alt identifier rather than by the symbol
            // passed in.
            _legacyService.LetMeKnowIfThisSymbolsAltInstrumentChanges(SearchForAltInstrument(symbol), mInstrumentDefinitionAltInstrumentChanged);
        }

        public void StopTellingMeAboutThisSymbolsAltInstrumentChanges(string symbol, MethodInvoker mInstrumentDefinitionAltInstrumentChanged)
        {
            // The alt is resolved again here, so unsubscribing matches only if it resolves to the
            // same alt as when subscribing.
            _legacyService.StopTellingMeAboutThisSymbolsAltInstrumentChanges(SearchForAltInstrument(symbol), mInstrumentDefinitionAltInstrumentChanged);
        }

        //=======================================
        //================PRIVATES===============
        //=======================================

        private bool GetInstrumentBase(string strKey, InstrumentIdentifier.IdentifierType type, out InstrumentDefinitionClass instrument)
        {
            // With an unknown type, both the Symbol and Epic lookups are tried.
            if (type == InstrumentIdentifier.IdentifierType.Unknown)
                return TryGetInsWithUnkType(strKey, out instrument);


            //try to get it from legacy
            if (_legacyService.GetInstrument(strKey, out instrument))
            {
                return true;
            }


            //if we cannot find from cache we should use REST
            var cancelToken = new CancellationTokenSource();
            // A single REST call with the known type; the calling thread blocks on it.
            Task<InstrumentProtobufDefinition> restInstrumentTask = Task.Run(async () =>
                await _restInstrumentService.GetInstrumentAsync(cancelToken.Token, strKey, type)).Interceptor();

            // A fault in the REST call is rethrown here wrapped in an AggregateException.
            restInstrumentTask.Wait();

            // A null REST answer maps to null, so the method returns false.
            return CreateInternalInstrument(out instrument, restInstrumentTask.Result);
        }

        private bool TryGetInsWithUnkType(string strKey, out InstrumentDefinitionClass instrument)
        {
            //try to get it from legacy
            if (_legacyService.GetInstrument(strKey, out instrument))
            {
                return true;
            }


            //run both EPIC and Symbol REST call async
            var cancelToken = new CancellationTokenSource();
            // Both REST calls share one token, so a single Cancel covers both.
            var tasks = new[]
            {
                Task.Run(async () =>
                        await _restInstrumentService.GetInstrumentAsync(cancelToken.Token, strKey, InstrumentIdentifier.IdentifierType.Symbol)).Interceptor(),
                Task.Run(async () =>
                        await _restInstrumentService.GetInstrumentAsync(cancelToken.Token, strKey, InstrumentIdentifier.IdentifierType.Epic)).Interceptor()
            };

            //wait for both tasks and take the first one with result
            Task.WaitAll(tasks);
            // Both calls have finished by now; array order gives the Symbol answer priority over
            // the Epic answer when both return an instrument.
            var restInstrumentTask = tasks.FirstOrDefault(x => x.Result is not null);

            //stop the other call
            Task.Run(() => CancelTask(cancelToken, tasks));

            // Neither type matched.
            if (restInstrumentTask == null) return false;

            return CreateInternalInstrument(out instrument, restInstrumentTask.Result);
        }

        /// <summary>
        /// Only the token is cancelled. Any exception from Cancel is logged, not rethrown.
        /// </summary>
        private void CancelTask<T>(CancellationTokenSource token, params Task<T>[] tasks)
        {
            try
            {
                if (!token.IsCancellationRequested)
                    token.Cancel();
            }
            catch (Exception e)
            {
                Logger.LogInfo("There was issue when canceling REST call task:" + e.Message);
            }
        }

        /// <summary>
        /// The mapped instrument is registered with the legacy service together with its alt
        /// instrument before true is returned.
        /// </summary>
        private bool CreateInternalInstrument(out InstrumentDefinitionClass instrument, InstrumentProtobufDefinition result)
        {
            instrument = MapToInternalObj(result);
            if (instrument == null)
            {
                return false;
            }
            _legacyService.RegisterInstrument(instrument, instrument.AltInstrument);
            return instrument != null;
        }

        private InstrumentDefinitionClass MapToInternalObj(InstrumentProtobufDefinition restInstrument)
        {
            //if object return is null don't do anything and return
            if (restInstrument == null)
                return null;

            // The creator receives both the protobuf factory and the REST instrument cache.
            return InstrumentCreator.CreateInstrument(restInstrument, _protoInsFactory, _intrumentCacheRest);
        }


        //used only for search user listener
        private async Task<IList<SymbolSearchResultElement>> PrepRun(CancellationTokenSource tokenSource, string searchString, int maxResults, Func<SymbolSearchResultElement, bool> filter)
        {
            // The search's filter and result limit are passed through to REST.
            return await _restSearch.SearchForInstrumetsAsync(tokenSource.Token, searchString, maxResults, filter).Interceptor();
        }

        //used to implement the user listener for search, called when DB search is done
        private void CheckRestService(String searchString, IList<SymbolSearchResultElement> dbResults,
            int numHistoryItems, MainInstrumentBase.InstrumentSearchResultsDel returnMethod,
            Func<SymbolSearchResultElement, bool> filter, int maxResults)
        {
            var cancelToken = new CancellationTokenSource();
            var task = Task.Run(() => PrepRun(cancelToken, searchString, maxResults, filter));


            if (maxResults <= dbResults.Count)
            {
                // BeginInvoke posts the callback asynchronously, so this thread goes on to cancel
                // REST without waiting for the caller.
                returnMethod.BeginInvoke(searchString, dbResults, numHistoryItems, null, null);
            }
            else
            {
                Task.WaitAll(task);

                // An empty REST answer leaves the database list untouched.
                if (task.Result.Count > 0)
                    dbResults = ProviderHelper.CombineTwoResultList(dbResults, task.Result, maxResults);

                returnMethod?.BeginInvoke(searchString, dbResults, numHistoryItems, null, null);
            }

            //cancel REST call task after getting the callBack to prevent error or thread leakage
            Task.Run(() => CancelTask(cancelToken, task));
        }

        private string SearchForAltInstrument(string sym)
        {
            //if instrument is already in cache, return the alt instrument
            if (_intrumentCacheRest.TryGetFromCache(sym, out InstrumentDefinitionClass inst))
            {
                // Instruments built from REST carry their alt identifier, so no legacy query is
                // needed.
                return inst.AltIdentifier.Value;
            }

            //if not get from the legacy cache
            return _legacyService.SearchForAltInstrument(sym);
        }

        /// <summary>
        /// The REST bulk search is capped at one result per symbol, and the legacy bulk lookup runs
        /// meanwhile.
        /// </summary>
        private IList<SymbolSearchResultElement> SearchBulkForInstrumentsBase(IEnumerable<string> symbols)
        {
            //waits for the REST
            var cancelToken = new CancellationTokenSource();
            var task = Task.Run(async () =>
                        await _restSearch.SearchBulkForInstrumentAsync(cancelToken.Token, symbols, symbols.Count()));

            //step2: get from the legacy
            var symList = symbols.ToList();
            var legacyResults = _legacyService.GetInstruments(symList);

            //we may return if we already got the desired list
            if (legacyResults.Count >= symbols.Count())
            {
                Task.Run(() => CancelTask(cancelToken, task));
                return legacyResults;
            }

            //if we don't have all of the results and we might get the rest from the REST call
            Task.WaitAll(task);
            var restResults = ProviderHelper.CombineTwoResultList(legacyResults, task.Result);

            // The merged list replaces any matching entries in the search cache, so the next
            // SearchBulkForInstrument call can serve these symbols without a lookup.
            _instrumentSearchCache.AddOrReplaceMultiple(restResults);

            return restResults;
        }
    }


}
