/*
 * Single access point for instruments. It covers searching by prefix, symbol list and exchange,
 * and resolving ALT instruments. It looks instruments up by identifier or key, from the store or
 * the cache. It applies additions and removals from either protobuf InstrumentUpdate or FIX
 * messages. It also handles search weightings, ALT change notifications through MethodInvoker
 * callbacks, and segment version and expiry queries.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.Business.Instruments;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Protobuf.Models;

namespace CALRIRIX.Business.InstrumentProviderService.Interface
{
    public interface IInstrumentProvider
    {
        /// <summary>
        /// Both overloads report the number of history entries through out; this one also takes a
        /// results delegate.
        /// </summary>
        IList<SymbolSearchResultElement> SearchForAllBegining(string searchString, MainInstrumentBase.InstrumentFilterDel filter, MainInstrumentBase.InstrumentSearchResultsDel returnMethod, int maxResults, out int numHistoryEntries);
        IList<SymbolSearchResultElement> SearchForAllBegining(string searchString, MainInstrumentBase.InstrumentFilterDel filter, int maxResults, out int numHistoryEntries);
        IList<SymbolSearchResultElement> SearchBulkForInstrument(IEnumerable<string> symbols);
        IList<SymbolSearchResultElement> SearchForSymbolBegining(string symBeg);
        void SearchForSymbolsInExchange(string exchange, MainInstrumentBase.SearchUpdate resultsDel);
        IList<SymbolSearchResultElement> GetAlts(List<string> listOfSymbols);
        void AddSearchWeightingForSymbol(string symbol);
        void ClearAllSearchWeightings();
        /// <summary>
        /// Three overloads look up by identifier, by key and type, or by key alone.
        /// </summary>
        bool TryGetInstrument(InstrumentIdentifier identifier, out InstrumentDefinitionClass instrument);
        bool TryGetInstrument(string strKey, string type, out InstrumentDefinitionClass instrument);
        bool TryGetInstrument(string strKey, out InstrumentDefinitionClass instrument);
        void PreGetInstrumentsWithALT(List<string> symbolPreGetList);
        /// <summary>
        /// Additions and removals each accept either a protobuf update or a raw FIX message.
        /// </summary>
        void AddInstrumentUpdate(InstrumentUpdate instrumentUpdate);
        void RemoveInstrument(InstrumentUpdate instrumentUpdate);
        void AddInstrumentUpdate(FixMessage instrumentUpdateMessage);
        void RemoveInstrument(FixMessage instrumentUpdate);
        InstrumentDefinitionClass GetAltInstrument(string symbol);
        InstrumentDefinitionClass GetAltInstrument(InstrumentIdentifier identifier);
        /// <summary>
        /// Reports success as a bool, whereas GetInstrumentFromCache returns nothing and gives only
        /// the out value.
        /// </summary>
        bool TryGetInstrumentFromCache(string key, out InstrumentDefinitionClass instrument);
        void GetInstrumentFromCache(string strKey, out InstrumentDefinitionClass instrument);
        /// <summary>
        /// Paired with StopTellingMeAboutThisSymbolsAltInstrumentChanges, which takes the same
        /// symbol and MethodInvoker arguments.
        /// </summary>
        void LetMeKnowIfThisSymbolsAltInstrumentChanges(string symbol, System.Windows.Forms.MethodInvoker mInstrumentDefinitionAltInstrumentChanged);
        void StopTellingMeAboutThisSymbolsAltInstrumentChanges(string symbol, System.Windows.Forms.MethodInvoker mInstrumentDefinitionAltInstrumentChanged);
        /// <summary>
        /// The callback receives a StoredInstrument for the given key.
        /// </summary>
        void AddInterestInInstrument(string key, Action<StoredInstrument> callBack);
        List<string> GetInstrumentTypes();

        string Environment { get; set; }
        string User { get; set; }
        List<string> GetSymbolsForTheseSegments(List<string> oldSegs);
        /// <summary>
        /// Returns a string-to-string dictionary built from the given segment list.
        /// </summary>
        Dictionary<string, string> GetHighestVersionNumberForTheseSegIDs(List<string> segs);
        List<string> GetExpiredInstruments();
    }
}
