using CALRIRIX.Business.Instruments;
using CALRIRIX.Protobuf.Models;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CALRIRIX.Business.Rest.RestSearch.Interface
{
    /// <summary>
    /// Instrument search contract. SearchForInstrumets takes a single key, and each method has a
    /// Task form and a blocking form. The addIfTrue overloads filter each result through the
    /// predicate, so a result is kept only when the predicate returns true. queryLimit caps how
    /// many results come back. The bulk methods accept many symbols in one call, and the Alts
    /// variants search alternative instruments through the same multi endpoint. The misspelt method
    /// names are part of the contract and any rename must update every implementer and caller.
    /// </summary>
    public interface IRestInstrumentSearch
    {
        /// <summary>
        /// Asynchronous method utilised to search for single instrument element, containing the Asynchronous method to searching for an Instrument by symbol,
        /// This method specifically hits the Single Instrument End Point to retrieve instrument data for instruments requested. 
        /// </summary>
        /// <param name="token">uses the cancellation token e.g cancel the token if the request has timed out- a mandatory argument.</param>
        /// <param name="key">Search for a instrument by Instrument ID (e.g “JPY”)- a  mandatory argument.</param>
        /// <param name="queryLimit">the maximum number of instruments to be returned- a mandatory argument.</param>
        /// <returns>Returns an IList of SymbolSearchResultElement for each instrument requested for search.</returns>
        Task<IList<SymbolSearchResultElement>> SearchForInstrumetsAsync(System.Threading.CancellationToken token, string key, int queryLimit);

        /// <summary>
        /// Synchronous method utilised to search for single instrument element, containing the Synchronous method to searching for an Instrument by symbol,
        /// This method specifically hits the Single Instrument End Point to retrieve instrument data for instruments requested. 
        /// </summary>
        /// <param name="key">Search for a instrument by Instrument ID (e.g “JPY”)- a  mandatory argument.</param>
        /// <param name="queryLimit">the maximum number of instruments to be returned- a mandatory argument.</param>
        /// <returns>Returns an IList of SymbolSearchResultElement for each instrument requested for search.</returns>
        IList<SymbolSearchResultElement> SearchForInstrumets(string key, int queryLimit);

        /// <summary>
        /// Asynchronous method utilised to search for single instrument element, containing the Asynchronous method to searching for an Instrument by symbol,
        /// This method specifically hits the Single Instrument End Point to retrieve instrument data for instruments requested. 
        /// </summary>
        /// <param name="token">uses the cancellation token e.g cancel the token if the request has timed out- a mandatory argument.</param>
        /// <param name="key">Search for a instrument by Instrument ID (e.g “JPY”)- a  mandatory argument.</param>
        /// <param name="queryLimit">the maximum number of instruments to be returned- a mandatory argument.</param>
        /// <param name="addIfTrue">conditional parameter to return a boolean.</param>
        /// <returns>if the query type is AB, return an IList of SymbolSearchResultElement for each instrument requested for search following the conditional addIfTrue.</returns>
        Task<IList<SymbolSearchResultElement>> SearchForInstrumetsAsync(System.Threading.CancellationToken token, string key, int queryLimit, Func<SymbolSearchResultElement, bool> addIfTrue);
        
        /// <summary>
        /// Synchronous method utilised to search for single instrument element, containing the Synchronous method to searching for an Instrument by symbol,
        /// This method specifically hits the Single Instrument End Point to retrieve instrument data for instruments requested. 
        /// </summary>
        /// <param name="key">Search for a instrument by Instrument ID (e.g “JPY”)- a  mandatory argument.</param>
        /// <param name="queryLimit">the maximum number of instruments to be returned- a mandatory argument.</param>
        /// <param name="addIfTrue">conditional parameter to return a boolean.</param>
        /// <returns>if the query type is AB, return an IList of SymbolSearchResultElement for each instrument requested for search following the conditional addIfTrue.</returns>
        IList<SymbolSearchResultElement> SearchForInstrumets(string key, int queryLimit, Func<SymbolSearchResultElement, bool> addIfTrue);

        /// <summary>
        /// Asynchronous method utilised to search for multiple instruments by symbol, containing the Asynchronous method to Searching for multiple instruments by symbol
        /// This method specifically hits the Multi Instrument End Point to retrieve instrument data for instruments requested and is a required argument. 
        /// </summary>
        /// <param name="token">uses the cancellation token e.g cancel the token if the request has timed out- a mandatory argument.</param>
        /// <param name="symbols">an enumerator list of symbols (e.g AAPL.OQ, VOD.L) which are the symbols being searched by- a mandatory argument.</param>
        /// <param name="queryLimit">the maximum number of symols to be returned- a mandatory argument.</param>
        /// <returns>Returns an IList of SymbolSearchResultElement for each instrument requested for search.</returns>
        Task<IList<SymbolSearchResultElement>> SearchBulkForInstrumentAsync(System.Threading.CancellationToken token, IEnumerable<string> symbols, int queryLimit);

        /// <summary>
        /// Synchronous method utilised to search for multiple instruments by symbol, containing the Synchronous method to Searching for multiple instruments by symbol.
        /// This method specifically hits the Multi Instrument End Point to retrieve instrument data for instruments requested and is a required argument. 
        /// </summary>
        /// <param name="symbols">an enumerator list of symbols (e.g AAPL.OQ, VOD.L) which are the symbols being searched by- a mandatory argument.</param>
        /// <param name="queryLimit">the maximum number of symbols to be returned- a mandatory argument.</param>
        /// <returns>Returns an IList of SymbolSearchResultElement for each instrument requested for search.</returns>
        IList<SymbolSearchResultElement> SearchBulkForInstrument(IEnumerable<string> symbols, int queryLimit);

        /// <summary>
        /// Asynchronous method utilised to search multiple alts instruments by symbol, containing the Asynchronous method to Searching for multiple alt instruments by symbol
        /// This method specifically hits the Multi Instrument End Point to retrieve instrument data for instruments requested and is a required argument. This means all symbol instrumet data is retrieved by the same end point. 
        /// </summary>
        /// <param name="token">uses the cancellation token e.g cancel the token if the request has timed out- a mandatory argument.</param>
        /// <param name="symbols">an enumerator list of symbols (e.g AAPL.OQ, VOD.L) which are the symbols being searched by- a mandatory argument.</param>
        /// <param name="queryLimit">the maximum number of alt symols to be returned- a mandatory argument.</param>
        /// <returns>Returns an IList of SymbolSearchResultElement for each instrument requested for search.</returns>
        Task<IList<SymbolSearchResultElement>> SearchBulkForAltsAsync(System.Threading.CancellationToken token, IEnumerable<string> symbols, int queryLimit);

        /// <summary>
        /// Synchronous method utilised to search multiple instruments by symbol, containing the Synchronous method to Searching for multiple alts instruments by symbol
        /// This method specifically hits the Multi Instrument End Point to retrieve instrument data for instruments requested and is a required argument. This means all symbol instrumet data is retrieved by the same end point. 
        /// </summary>
        /// <param name="symbols">an enumerator list of symbols (e.g AAPL.OQ, VOD.L) which are the symbols being searched by- a mandatory argument.</param>
        /// <param name="queryLimit">the maximum number of symols to be returned- a mandatory argument.</param>
        /// <returns>Returns an IList of SymbolSearchResultElement for each instrument requested for search.</returns>
        IList<SymbolSearchResultElement> SearchBulkForAlts(IEnumerable<string> symbols, int queryLimit);
    }
}
