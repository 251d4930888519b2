/*
 * Adapts the legacy main-instrument store to the instrument-provider interface by forwarding each
 * lookup, search, cache and alt-subscription call to the inherited _legacyService. Instances are
 * created through the static Creator, because the constructor is protected. Cache reads go
 * straight to the legacy service's InstCacheDb. The alt-change subscribe and unsubscribe calls
 * first turn the symbol into its alt key, then register or remove the callback under that key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CALRIRIX.Business.CacheService;
using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.InstrumentProviderService.Interface;
using CALRIRIX.Protobuf.Models;

namespace CALRIRIX.Business.InstrumentProviderService.Providers
{
    public class DbProvider : DbProviderBase, IInstrumentProvider
    {
        protected DbProvider(IMainInstrumentLegacy db) : base(db)
        {
        }

        /// <summary>
        /// The constructor is protected, so this factory is how outside code gets an instance, and
        /// it returns that instance as the provider interface.
        /// </summary>
        public static IInstrumentProvider Creator(IMainInstrumentLegacy db) => new DbProvider(db);

        public IList<SymbolSearchResultElement> SearchForAllBegining(string searchString, MainInstrumentBase.InstrumentFilterDel filter,
            MainInstrumentBase.InstrumentSearchResultsDel returnMethod, int maxResults, out int numHistoryEntries)
        {
            // The results and numHistoryEntries are passed back from the legacy search unchanged.
            return _legacyService.SearchForAllBegining(searchString, filter, returnMethod, maxResults, out numHistoryEntries);
        }

        public IList<SymbolSearchResultElement> SearchForAllBegining(string searchString, MainInstrumentBase.InstrumentFilterDel filter,
            int maxResults, out int numHistoryEntries)
        {
            throw new System.NotImplementedException();
        }

        public IList<SymbolSearchResultElement> SearchBulkForInstrument(IEnumerable<string> symbols)
        {
            // The legacy call takes a list, so the sequence is materialized once here and any
            // lazily evaluated input is enumerated only at this point.
            return _legacyService.GetInstruments(symbols.ToList());
        }

        public IList<SymbolSearchResultElement> SearchForSymbolBegining(string symBeg)
        {
            return _legacyService.SearchForSymbolBegining(symBeg);
        }

        public IList<SymbolSearchResultElement> GetAlts(List<string> listOfSymbols)
        {
            return _legacyService.GetAlts(listOfSymbols);
        }

        public bool TryGetInstrument(string strKey, out InstrumentDefinitionClass instrument)
        {
            return _legacyService.GetInstrument(strKey, out instrument);
        }

        public bool TryGetInstrument(InstrumentIdentifier identifier, out InstrumentDefinitionClass instrument)
        {
            // Looks up by the identifier's Value, so this overload and the string-key overload
            // reach the same legacy GetInstrument call.
            return _legacyService.GetInstrument(identifier.Value, out instrument);
        }

        public bool TryGetInstrument(string strKey, string type, out InstrumentDefinitionClass instrument)
        {
            return _legacyService.GetInstrument(strKey, out instrument);
        }

        public void PreGetInstrumentsWithALT(List<string> symbolPreGetList)
        {
            _legacyService.PreGetInstrumentsWithALT(symbolPreGetList);
        }

        public void AddInstrumentUpdate(InstrumentUpdate instrumentUpdate)
        {
            throw new System.NotImplementedException("In old logic there is no implementation of new update format");
        }
        public void RemoveInstrument(InstrumentUpdate instrumentUpdate)
        {
            throw new System.NotImplementedException("In old logic there is no implementation of new update format");
        }

        public InstrumentCacheService GetInstrumentCacheService()
        {
            // Returns the legacy service's cache object itself, which is the same cache that
            // TryGetInstrumentFromCache reads.
            return _legacyService.InstCacheDb;
        }

        public InstrumentDefinitionClass GetAltInstrument(InstrumentIdentifier identifier)
        {
            throw new System.NotImplementedException("In old logic there is no implementation of new instrument alt storage");
        }

        public bool TryGetInstrumentFromCache(string strKey, out InstrumentDefinitionClass instrument)
        {
            // Reads only the cache and never falls back to GetInstrument, so a key that is missing
            // from the cache returns false here.
            return _legacyService.InstCacheDb.TryGetFromCache(strKey, out instrument);
        }

        public void GetInstrumentFromCache(string key, out InstrumentDefinitionClass instrument) => TryGetInstrumentFromCache(key, out instrument);

        public void LetMeKnowIfThisSymbolsAltInstrumentChanges(string symbol, MethodInvoker mInstrumentDefinitionAltInstrumentChanged)
        {
            // The callback is registered under the alt key that SearchForAltInstrument returns,
            // not under the symbol that was passed in.
            var sAltSymBin = _legacyService.SearchForAltInstrument(symbol);
            _legacyService.LetMeKnowIfThisSymbolsAltInstrumentChanges(sAltSymBin, mInstrumentDefinitionAltInstrumentChanged);
        }

        public void StopTellingMeAboutThisSymbolsAltInstrumentChanges(string symbol, MethodInvoker mInstrumentDefinitionAltInstrumentChanged)
        {
            // Resolves the alt key the same way as LetMeKnowIfThisSymbolsAltInstrumentChanges, so
            // removal is requested under a key derived identically from the symbol.
            var sAltSymBin = _legacyService.SearchForAltInstrument(symbol);
            _legacyService.StopTellingMeAboutThisSymbolsAltInstrumentChanges(sAltSymBin, mInstrumentDefinitionAltInstrumentChanged);
        }
    }
}
