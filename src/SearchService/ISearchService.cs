/*
 * Contract for instrument searching. Callers either search directly with SearchFor, or register a
 * named client, store an expression, max results, filter and completion delegate on it, and then
 * run SearchForClientObject, which reports results through that delegate. It also exposes which
 * instrument categories are loaded, and hooks that weight or clear search history.
 */
using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.Instruments.HistoricalController;
using System;
using System.Collections.Generic;

namespace CALRIRIX.Business.SearchService
{
    public interface ISearchService
    {
        event EventHandler NewInstrumentTypeAdded;

        void AddSearchClient(string name);
        void RemoveSearchClient(string name);

        String LastExpressionSearchedFor { get; set; }

        bool ContainsFutures { get; }
        bool ContainsEquities { get; }
        bool ContainsFX { get; }
        bool ContainsOTC { get; }
        bool ContainsRENVOLIO { get; }

        List<String> InstrumentTypes { get; }

        List<SymbolSearchResultElement> SearchFor(string expression, int maxResults, MainInstrumentDB.InstrumentFilterDel instrumentFilter,
                                                                                           MainInstrumentDB.InstrumentSearchResultsDel returnMethod, ref int numHistoryItems);

        void SearchForClientObject(string name, bool fullWildCard, ref int numHistoryItems);

        void UpdateExpressionForClient(String name, String expression, int value);
        void UpdateFilterForClient(String name, MainInstrumentDB.InstrumentFilterDel filter);
        void UpdateSearchEventForClient(String name, SearchService.SearchDoneDel del);   

        void AddOrUpdateHistoryItem(InstrumentDefinitionClass def);
        void ClearAllHistoryItems();
    }
}
