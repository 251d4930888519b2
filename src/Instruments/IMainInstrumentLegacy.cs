/*
 * Legacy instrument store that carries an environment and a user and exposes an
 * InstrumentCacheService. It offers prefix, exchange, segment and ALT searches and bulk
 * pre-fetching with or without ALT. It also provides FIX-driven adds and removal by symbol and
 * exchange, interest callbacks and instrument type listing. It populates SOR data from the
 * database, registers instruments and handles ALT change notifications. Many members match
 * IInstrumentProvider.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.Business.CacheService;
using CALRIRIX.Business.Instruments;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Launcher;
using CALRIRIX.Protobuf.Models;

namespace CALRIRIX.Business.Instruments
{
    public interface IMainInstrumentLegacy
    {
        string Environment { get; set; }

        string User { get; set; }
        
        InstrumentCacheService InstCacheDb { get; }

        void AddSearchWeightingForSymbol(string symbol);

        void ClearAllWeightings();

        void SearchForSymbolsInExchange(string exchange, MainInstrumentBase.SearchUpdate updateMethod);

        List<string> GetSymbolsForTheseSegments(List<string> oldSegs);

        /// <summary>
        /// Returns the ALT instrument itself, while SearchForAltInstrument below returns a string.
        /// </summary>
        InstrumentDefinitionClass SearchForAltInstrumentInstD(string symbol);

        List<SymbolSearchResultElement> SearchForSymbolBegining(string symBeg);

        List<SymbolSearchResultElement> SearchForAllBegining(string searchString, MainInstrumentBase.InstrumentFilterDel filter, MainInstrumentBase.InstrumentSearchResultsDel returnMethod, int maxResults, out int numHistoryEntries);

        string SearchForAltInstrument(string sym);

        /// <summary>
        /// Returns a bool with an out instrument, like a Try method, despite the Get name.
        /// </summary>
        bool GetInstrument(string strKey, out InstrumentDefinitionClass instrument);

        /// <summary>
        /// PreGetInstruments and PreGetInstrumentsWithALT both take a symbol list; only the second
        /// mentions ALT.
        /// </summary>
        void PreGetInstruments(List<string> symbols);
        List<SymbolSearchResultElement> GetAlts(List<string> listOfSymbols);
        void PreGetInstrumentsWithALT(List<string> symbolPreGetList);

        Dictionary<string, string> GetHighestVersionNumberForTheseSegIDs(List<string> segs);

        List<string> GetExpiredInstruments();

        List<SymbolSearchResultElement> GetInstruments(IList<string> listOfSymbols);

        bool TryGetAltSymbolFromCache(string symbol, out string alt);

        void AddInterestInInstrument(string key, Action<StoredInstrument> callBack);

        void Add(FixMessage instrumentUpdateMessage);

        /// <summary>
        /// Removes by symbol and exchange, whereas the provider's RemoveInstrument takes a whole
        /// message.
        /// </summary>
        void Remove(string symbol, string exchange);

        List<string> GetInstrumentTypes();

        void PopulateSORFromDB();

        void LetMeKnowIfThisSymbolsAltInstrumentChanges(string altSymbol, System.Windows.Forms.MethodInvoker mInstrumentDefinitionAltInstrumentChanged);

        void RegisterInstrument(params InstrumentDefinitionClass[] ins);

        void UnregisterInstrument(params InstrumentDefinitionClass[] ins);

        void StopTellingMeAboutThisSymbolsAltInstrumentChanges(string altsymbol, System.Windows.Forms.MethodInvoker mInstrumentDefinitionAltInstrumentChanged);
    }

    /// <summary>
    /// Internal, so only code in this assembly can use it; its members are NoOp, Add and Delete.
    /// </summary>
    internal enum Operation
    {
        NoOp,
        Add,
        Delete
    }
}
