/*
 * Manages named search clients over instruments. Clients are added and removed by name and given
 * an expression, a filter and a completion delegate, then searched by name. The service also
 * reports which instrument types are present, keeps history items and raises
 * NewInstrumentTypeAdded.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.Business.Instruments;

namespace CALRIRIX.Business.InstrumentProviderService
{
    public interface ISearchService
    {
        event EventHandler NewInstrumentTypeAdded;

        void AddSearchClient(string name);
        void RemoveSearchClient(string name);
        string LastExpressionSearchedFor { get; set; }
        bool ContainsFutures { get; }
        bool ContainsEquities { get; }
        bool ContainsFX { get; }
        bool ContainsOTC { get; }
        bool ContainsRENVOLIO { get; }
        List<string> InstrumentTypes { get; }
        /// <summary>
        /// Takes a filter and a results delegate; numHistoryItems is passed by ref, so the call can
        /// change the caller's count.
        /// </summary>
        IList<SymbolSearchResultElement> SearchFor(string expression, int maxResults,
            MainInstrumentBase.InstrumentFilterDel instrumentFilter,
            MainInstrumentBase.InstrumentSearchResultsDel returnMethod, ref int numHistoryItems);

        /// <summary>
        /// Searches with the stored settings of the named client and passes the history count by
        /// ref.
        /// </summary>
        void SearchForClientObject(string name, bool fullWildCard, ref int numHistoryItems);

        void UpdateExpressionForClient(string name, string expression, int value);

        void UpdateFilterForClient(string name, MainInstrumentBase.InstrumentFilterDel filter);

        void UpdateSearchEventForClient(string name, SearchService.SearchDoneDel del);

        void AddOrUpdateHistoryItem(InstrumentDefinitionClass def);
        /// <summary>
        /// Clears all history items without taking a client name.
        /// </summary>
        void ClearAllHistoryItems();
    }
}
