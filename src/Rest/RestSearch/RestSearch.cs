/*
 * Turns search text or symbol lists into requests to the instrument search service and turns its
 * protobuf replies into search rows. Each public search checks its input, builds a GET or a
 * "multi" POST through the shared RestProtobufClient, sends it synchronously or asynchronously,
 * and passes the body to ToSearchResults, which reads the hits and maps each through
 * ToSearchResult. A failed or cancelled request gives a null body, which reads as no hits, so
 * callers get an empty list. The exchange filter goes on both kinds of request unless the config
 * allows browsing all exchanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALRIRIX.Business.InstrumentDefinition.Core.Misc;
using CALRIRIX.Business.InstrumentDefinition.Utilities;
using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.Rest.RestSearch.Interface;
using CALRIRIX.Business.Rest.RestSearch.Model;
using CALRIRIX.Business.Rest.RestSearch.Utilities;
using CALRIRIX.Business.Rest.Utils;
using CALRIRIX.Protobuf.Models;
using Newtonsoft.Json;
using RestSharp;

namespace CALRIRIX.Business.Rest.RestSearch
{
    /// <summary>
    /// Searches instruments on the instrument search service.
    /// Single: GET with query (the text), limit and, unless browsing all exchanges, exchanges
    /// (comma list). Multi: POST to "multi" with the JSON body {"limit":n,"symbols":[...]}; with
    /// the query parameter alts=true the hits are the alternate instruments of the symbols given.
    /// Each reply is a run of length-prefixed InstrumentSearchResult messages.
    /// </summary>
    public class RestSearch : IRestInstrumentSearch
    {
        private const string MultiResource = "multi";

        private readonly ISearchRestConfig _config;
        private readonly RestProtobufClient _client;

        public RestSearch(ISearchRestConfig config)
        {
            _config = config;
            // The client writes the settings' server address into the config when the config has
            // none, so the config is changed here.
            _client = new RestProtobufClient(config);
        }

        public IList<SymbolSearchResultElement> SearchForInstrumets(string key, int queryLimit)
        {
            return SearchForInstrumets(key, queryLimit, null);
        }

        public IList<SymbolSearchResultElement> SearchForInstrumets(string key, int queryLimit, Func<SymbolSearchResultElement, bool> addIfTrue)
        {
            // A null or empty key returns an empty list and sends nothing.
            if (string.IsNullOrEmpty(key)) return new List<SymbolSearchResultElement>();

            // addIfTrue is applied to mapped rows, so the limit counts only the rows it keeps.
            return ToSearchResults(_client.Send(CreateSearchRequest(key, queryLimit)), queryLimit, addIfTrue);
        }

        public Task<IList<SymbolSearchResultElement>> SearchForInstrumetsAsync(CancellationToken token, string key, int queryLimit)
        {
            return SearchForInstrumetsAsync(token, key, queryLimit, null);
        }

        public async Task<IList<SymbolSearchResultElement>> SearchForInstrumetsAsync(CancellationToken token, string key, int queryLimit, Func<SymbolSearchResultElement, bool> addIfTrue)
        {
            if (string.IsNullOrEmpty(key)) return new List<SymbolSearchResultElement>();

            // Cancelling the token gives a null body here rather than an exception, and so an
            // empty list.
            var body = await _client.SendAsync(CreateSearchRequest(key, queryLimit), token).ConfigureAwait(false);
            return ToSearchResults(body, queryLimit, addIfTrue);
        }

        public IList<SymbolSearchResultElement> SearchBulkForInstrument(IEnumerable<string> symbols, int queryLimit)
        {
            return SendMulti(symbols, queryLimit, false);
        }

        public Task<IList<SymbolSearchResultElement>> SearchBulkForInstrumentAsync(CancellationToken token, IEnumerable<string> symbols, int queryLimit)
        {
            return SendMultiAsync(token, symbols, queryLimit, false);
        }

        public IList<SymbolSearchResultElement> SearchBulkForAlts(IEnumerable<string> symbols, int queryLimit)
        {
            return SendMulti(symbols, queryLimit, true);
        }

        public Task<IList<SymbolSearchResultElement>> SearchBulkForAltsAsync(CancellationToken token, IEnumerable<string> symbols, int queryLimit)
        {
            return SendMultiAsync(token, symbols, queryLimit, true);
        }

        private IList<SymbolSearchResultElement> SendMulti(IEnumerable<string> symbols, int queryLimit, bool alts)
        {
            // Example: ["A", "", "A", "a"] becomes ["A", "a"]: empties are dropped and duplicates
            // removed by case-sensitive equality.
            var list = CleanSymbols(symbols);
            if (list.Count == 0) return new List<SymbolSearchResultElement>();

            // Bulk searches pass no row filter; only the limit trims their results.
            return ToSearchResults(_client.Send(CreateMultiRequest(list, queryLimit, alts)), queryLimit, null);
        }

        private async Task<IList<SymbolSearchResultElement>> SendMultiAsync(CancellationToken token, IEnumerable<string> symbols, int queryLimit, bool alts)
        {
            var list = CleanSymbols(symbols);
            if (list.Count == 0) return new List<SymbolSearchResultElement>();

            var body = await _client.SendAsync(CreateMultiRequest(list, queryLimit, alts), token).ConfigureAwait(false);
            return ToSearchResults(body, queryLimit, null);
        }

        private static List<string> CleanSymbols(IEnumerable<string> symbols)
        {
            return (symbols ?? Enumerable.Empty<string>()).Where(x => !string.IsNullOrEmpty(x)).Distinct().ToList();
        }

        private IRestRequest CreateSearchRequest(string key, int queryLimit)
        {
            // The empty resource sends the GET to the service address itself; the client has
            // already added the config's headers, Accept and the bet input header.
            var request = _client.CreateRequest(string.Empty, Method.GET);
            request.AddQueryParameter("query", key);
            request.AddQueryParameter("limit", queryLimit.ToString());
            AddExchanges(request);
            return request;
        }

        private IRestRequest CreateMultiRequest(IEnumerable<string> symbols, int queryLimit, bool alts)
        {
            var request = _client.CreateRequest(MultiResource, Method.POST);
            if (alts)
            {
                request.AddQueryParameter("alts", "true");
            }
            AddExchanges(request);
            // The symbols here are already cleaned, so the JSON body never carries empties or
            // duplicates.
            request.AddParameter("application/json", JsonConvert.SerializeObject(new SearchBulkParams(symbols, queryLimit)), ParameterType.RequestBody);
            return request;
        }

        private void AddExchanges(DMARestRequest request)
        {
            // Only a SearchRestConfig can switch the filter off; any other ISearchRestConfig
            // always sends its exchanges when it has some.
            var searchConfig = _config as SearchRestConfig;
            if (searchConfig != null && searchConfig.AllowBrowseOnAllExchange) return;

            var exchanges = _config.RequestedExchanges;
            // Null or empty exchanges add no parameter, leaving the search unlimited; ["X", "Y"]
            // gives exchanges=X,Y.
            if (exchanges != null && exchanges.Any())
            {
                request.AddQueryParameter("exchanges", string.Join(",", exchanges));
            }
        }

        private IList<SymbolSearchResultElement> ToSearchResults(byte[] body, int queryLimit, Func<SymbolSearchResultElement, bool> addIfTrue)
        {
            var results = new List<SymbolSearchResultElement>();
            foreach (var hit in RestProtobufClient.ReadItems(_config.GetDefSearchSerializer, body))
            {
                // Hits without an instrument are skipped and do not count toward the limit.
                if (hit == null || hit.Instrument == null) continue;

                var element = ToSearchResult(hit.Instrument);
                if (addIfTrue != null && !addIfTrue(element)) continue;

                results.Add(element);
                // A limit of zero or less keeps every hit; with limit 3 the loop stops at the
                // third kept row even if the reply holds more.
                if (queryLimit > 0 && results.Count >= queryLimit) break;
            }
            return results;
        }

        /// <summary>
        /// A search row from a protobuf instrument, filled as the database search fills one from a
        /// stored instrument: the kind flags from the aliases of the instrument's exchange, the
        /// account-type flags from the site type, the share flag from the strategy description.
        /// </summary>
        private static SymbolSearchResultElement ToSearchResult(Instrument instrument)
        {
            var element = new SymbolSearchResultElement
            {
                Symbol = instrument.Identifier?.Value,
                SymSfx = instrument.SymbolSfx,
                Name = instrument.SecurityDescription,
                InstrumentType = instrument.InstrumentType,
                SiteType = instrument.SiteType,
                StrategyDescription = instrument.IgDetails?.StrategyDescription?.Value,
                SOR = instrument.DmaDetails?.TradingSymbol,
                AltInstrument = instrument.SecurityId
            };
            // Only the exact text "Currencies" marks a currency.
            element.IsCurrency = element.InstrumentType == "Currencies";

            // The IG scaling factor wins over the forex one; invariant culture keeps '.' as the
            // decimal point whatever the user's culture.
            var scalingFactor = instrument.IgDetails?.ScalingFactor ?? instrument.DmaDetails?.ForexInstrument?.ScalingFactor;
            if (scalingFactor.HasValue)
            {
                element.ScalingFactor = scalingFactor.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            // A future's tick is preferred to a multileg's.
            var tick = instrument.DmaDetails?.FutureInstrument?.Tick ?? instrument.DmaDetails?.MultilegInstrument?.Tick;
            if (tick != null && tick.Denominator != null)
            {
                decimal denominator;
                // TryParse uses the current culture and leaves 0 when it fails, while
                // DenominatorAsString still keeps the raw text.
                decimal.TryParse(tick.Denominator, out denominator);
                element.Denominator = denominator;
                element.DenominatorAsString = tick.Denominator;
            }

            ExchangeDefinition exchange;
            // When the suffix maps to no exchange, the visibility and kind flags stay as the new
            // element has them.
            if (element.SymSfx != null && SegmentToExchangeLookup.Instance.TryGetValueSafe(element.SymSfx, out exchange))
            {
                element.CanView = exchange.VisibleInstruments;
                element.IsFuture = exchange.HasAlias("FUTURE");
                element.IsHS = exchange.HasAlias("HS");
                element.IsEquity = exchange.HasAlias("INTERNATIONAL") || exchange.HasAlias("RSP") || exchange.HasAlias("SETS") || exchange.HasAlias("SETSqx");
                element.IsRSP = exchange.HasAlias("RSP");
                element.IsOTC = exchange.HasAlias("OTC") || exchange.HasAlias("OTCBIN");
                element.IsForex = exchange.HasAlias("FOREX");
                element.IsRENVOLIO = exchange.ExchangeID == "RENVOLIO";
            }

            // The site type is tested by substring: "B+C+" sets IsBetting and IsCFD but not
            // IsPhysical.
            var siteType = element.SiteType ?? string.Empty;
            element.IsBetting = siteType.Contains("B+");
            element.IsPhysical = siteType.Contains("P+") || siteType.Contains("M+");
            element.IsCFD = siteType.Contains("C+");

            // The share flag is the sixth '#'-separated field: "a#b#c#d#e#S" sets it, and a
            // description with fewer than six fields leaves it false.
            var strategy = (element.StrategyDescription ?? string.Empty).Split('#');
            element.IsShare = strategy.Length >= 6 && strategy[5] == "S";

            // These lines read the flags set above, so they must stay after them; GetShortName
            // reads the element as filled so far.
            element.DisplaySymbol = element.IsOTC ? element.Name : element.Symbol;
            element.ShortName = InstrumentStaticFunc.GetShortName(element);
            // No ISIN is shown for OTC, future or forex rows.
            element.DisplayIsin = element.IsOTC || element.IsFuture || element.IsForex ? null : element.AltInstrument;

            if (!string.IsNullOrEmpty(instrument.currencyBase))
            {
                // For OTC the base is a comma list and the first entry is used: "EUR,USD" gives
                // "EUR".
                element.Currency = element.IsOTC ? instrument.currencyBase.Split(',')[0] : instrument.currencyBase;
                element.CurrencyISOCode = CurrencyMappingFactory.Instance.GetCurrency(element.Currency).IsoCode;
            }

            DateTime expiryDate;
            var expiry = instrument.IgDetails?.ExpiryDate;
            // ExpiryDate is set only when the text parses; otherwise it keeps its default.
            if (!string.IsNullOrEmpty(expiry) && InstrumetHelperCls.TryToGetExpireDate(expiry, out expiryDate))
            {
                element.ExpiryDate = expiryDate;
            }

            return element;
        }
    }
}
