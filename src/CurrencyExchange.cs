/*
 * Holds a process-wide registry built from "CUR" instrument search results: one quoted exchange
 * item per symbol, two directed conversion items per pair, and cached conversion chains keyed by
 * pair name and style. Search callbacks add or remove exchange items and bust the chains they
 * affect, while the L1 price callback writes bid, offer, scaling factor and mid into the matching
 * exchange item. BuildConverter returns a cached chain or searches the conversion items
 * recursively for the shortest path and caches it. Search callbacks, price callbacks and
 * BuildConverter all run under one lock, the only place the three dictionaries are touched. The
 * singleton is created lazily with double-checked locking, and Dispose releases its price handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.Pricing.L1;
using CALRIRIX.GeneralFunctionLibrary.Fid;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business
{
    /// <summary>
    /// A factory type singleton class for obtaining <see cref="CurrencyConverter"/>s.
    /// </summary>
    /// <remarks>
    /// Note this is not a single class that pertains to all exchanges. This is a singleton
    /// container holding a registry of the relationships between the different currencies
    /// and a factory method for obtaining converter classes.
    /// </remarks>
    /// <example>
    /// To create a converter:
    /// <code>
    /// Currency fromCurrency = CurrencyMappingFactory.Instance.GetCurrency("USD");
    /// Currency toCurrency = CurrencyMappingFactory.Instance.GetCurrency("GBP");
    /// CurrencyExchange currencyExchange = CurrencyExchange.Instance;
    /// int style = 1;
    /// 
    /// CurrencyConversionChain currencyConversionChain =
    ///     currencyExchange.BuildConverter(fromCurrency, toCurrency, style);
    /// 
    /// double exchangeRate = currencyConversionChain.ExchangeRate;
    /// </code>
    /// </example>
    internal class CurrencyExchange : IDisposable
    {
        private readonly PriceHandlerL1 _priceHandlerL1;
        /// <summary>
        /// Keyed by instrument symbol.
        /// </summary>
        private readonly Dictionary<string, CurrencyExchangeItem> _currencyExchangeItems = new Dictionary<string, CurrencyExchangeItem>();
        /// <summary>
        /// Keyed by Currency.GetName(from, to); when two instruments serve the same direction, the
        /// first one registered keeps it.
        /// </summary>
        private readonly Dictionary<string, CurrencyConversionItem> _currencyConverionItems = new Dictionary<string, CurrencyConversionItem>();
        /// <summary>
        /// Mid chains use the bare pair name and bid or offer chains append "#" and the style, so
        /// the three sides of a pair are cached separately.
        /// </summary>
        private readonly Dictionary<string, CurrencyConversionChain> _currencyConversionChains = new Dictionary<string, CurrencyConversionChain>();
        /// <summary>
        /// Guards all three dictionaries across the search callback, the price callback and
        /// BuildConverter.
        /// </summary>
        private readonly object _searchResultLock = new object();
        private bool _disposed;

        private static readonly object InstanceLock = new object();
        /// <summary>
        /// Volatile so that the unlocked first check in Instance sees a fully constructed object.
        /// </summary>
        private static volatile CurrencyExchange _instance;

        public static void DisposeInstance()
        {
            if (_instance != null)
            {
                lock (InstanceLock)
                {
                    if (_instance != null)
                    {
                        // Disposing under the creation lock keeps this from overlapping with
                        // Instance creating the object.
                        _instance.Dispose();
                    }
                }
            }
        }

        public static CurrencyExchange Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (InstanceLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new CurrencyExchange();
                        }
                    }
                }
                return _instance;
            }
        }

        private CurrencyExchange()
        {
            // Results tagged Added or Removed are delivered to SearchResultsCallback.
            InstrumentDefinitionService.Instance.SearchForSymbolsInExchange("CUR", SearchResultsCallback);

            // Updates for symbols registered through AddInstrument come back in
            // NewPricingPriceUpdateCallback.
            _priceHandlerL1= new PriceHandlerL1(NewPricingPriceUpdateCallback);
        }

        ~CurrencyExchange()
        {
            // Passing false keeps the finalizer from touching the price handler; only the flag is
            // set.
            Dispose(false);
        }

        private void SearchResultsCallback(IEnumerable<SymbolSearchResultElement> searchResults, MainInstrumentBase.SearchOp searchOp)
        {
            lock (_searchResultLock)
            {
                foreach (SymbolSearchResultElement element in searchResults)
                {
                    if (searchOp == MainInstrumentBase.SearchOp.Added)
                    {
                        try
                        {
                            // Removing first lets a re-sent symbol replace its old exchange item,
                            // conversion items and chains instead of being skipped by the
                            // ContainsKey check in AddCurrencyExchangeItem.
                            RemoveCurrencyExchangeItem(element);
                            AddCurrencyExchangeItem(element);
                        }
                        catch (System.Exception e)
                        {
                            // A failing element is logged and the loop goes on with the next one.
                            Logger.Log(LogLevel.Error, "Failed to add currency exchange item.", e);
                        }
                    }
                    else if (searchOp == MainInstrumentBase.SearchOp.Removed)
                    {
                        try
                        {
                            RemoveCurrencyExchangeItem(element);
                        }
                        catch (System.Exception e)
                        {
                            Logger.Log(LogLevel.Error, "Failed to remove currency exchange item.", e);
                        }
                    }
                }
            }
        }

        private void AddCurrencyExchangeItem(SymbolSearchResultElement searchResult)
        {
            Currency baseCurrency = GetBaseCurrency(searchResult);
            Currency counterCurrency = GetCounterCurrency(searchResult);

            var currencyExchangeItem = new CurrencyExchangeItem(
                    baseCurrency,
                    counterCurrency,
                    searchResult.Symbol,
                    searchResult.SymSfx,
                    this);

            // A symbol already present returns here, so its conversion items are not added twice.
            if (_currencyExchangeItems.ContainsKey(searchResult.Symbol))
                return;

            _currencyExchangeItems.Add(searchResult.Symbol, currencyExchangeItem);

            // Two directed items come from one quote: base to counter uses it as is, counter to
            // base inverts it; a GBP/USD quote of 1.25 gives GBP to USD 1.25 and USD to GBP 0.8.
            AddCurrencyConversionItem(
                currencyExchangeItem.FromCurrency,
                currencyExchangeItem.ToCurrency,
                false,
                currencyExchangeItem);
            AddCurrencyConversionItem(
                currencyExchangeItem.ToCurrency,
                currencyExchangeItem.FromCurrency,
                true,
                currencyExchangeItem);
        }

        private void AddCurrencyConversionItem(
            Currency fromCurrency,
            Currency toCurrency,
            bool inverted,
            CurrencyExchangeItem currencyExchangeItem)
        {
            // Registered items are always mid (style 0); BuildConverter derives bid and offer
            // copies with WithStyle.
            var currencyConversionItem = new CurrencyConversionItem(fromCurrency, toCurrency, inverted, currencyExchangeItem, 0);

            // When another instrument already serves this direction, the first item stays and no
            // chains change.
            if (_currencyConverionItems.ContainsKey(currencyConversionItem.CurrencyId))
                return;

            _currencyConverionItems.Add(currencyConversionItem.CurrencyId, currencyConversionItem);

            AddCurrencyConversionChain(fromCurrency, toCurrency, currencyConversionItem);
        }

        private void AddCurrencyConversionChain(
            Currency fromCurrency,
            Currency toCurrency,
            CurrencyConversionItem currencyConversionItem)
        {
            // Cached chains for which Converts holds for this pair are collected so they can be
            // dropped and busted, letting later lookups reach the new direct item.
            var currencyConversionChaintoBust = new Dictionary<string, CurrencyConversionChain>();

            foreach (string stringValue in _currencyConversionChains.Keys)
            {
                CurrencyConversionChain currencyConversionChain = _currencyConversionChains[stringValue];

                if (currencyConversionChain.Converts(fromCurrency, toCurrency))
                    currencyConversionChaintoBust.Add(stringValue, currencyConversionChain);
            }

            foreach (string stringValue in currencyConversionChaintoBust.Keys)
            {
                _currencyConversionChains.Remove(stringValue);
            }

            // A one-item chain holding the new direct item is cached under the bare pair name, the
            // key BuildConverter uses for mid.
            var newCurrencyConversionChain = new CurrencyConversionChain(fromCurrency, toCurrency);
            newCurrencyConversionChain.Add(currencyConversionItem);
            newCurrencyConversionChain.Bust = false;
            _currencyConversionChains.Add(Currency.GetName(fromCurrency, toCurrency), newCurrencyConversionChain);

            // Busting comes after the direct chain is cached, so a holder that rebuilds after the
            // bust gets the direct chain.
            foreach(CurrencyConversionChain currencyConversionChain in currencyConversionChaintoBust.Values)
            {
                currencyConversionChain.BustChain();
            }
        }

        /// <summary>
        /// Removes the quote feed and both directions, busting every chain that used either one. A
        /// direction held by another instrument of the same pair stays.
        /// </summary>
        private void RemoveCurrencyExchangeItem(SymbolSearchResultElement searchResult)
        {
            CurrencyExchangeItem removedItem;
            if (!_currencyExchangeItems.TryGetValue(searchResult.Symbol, out removedItem))
                return;

            _currencyExchangeItems.Remove(searchResult.Symbol);
            removedItem.Unsubscribe();

            RemoveCurrencyConversionItem(removedItem.FromCurrency, removedItem.ToCurrency, removedItem);
            RemoveCurrencyConversionItem(removedItem.ToCurrency, removedItem.FromCurrency, removedItem);
        }

        private void RemoveCurrencyConversionItem(Currency fromCurrency, Currency toCurrency, CurrencyExchangeItem currencyExchangeItem)
        {
            string currencyId = Currency.GetName(fromCurrency, toCurrency);
            CurrencyConversionItem currencyConversionItem;
            // A direction held by a different exchange item is left alone, and so are the chains
            // that use it.
            if (_currencyConverionItems.TryGetValue(currencyId, out currencyConversionItem) && currencyConversionItem.CurrencyExchangeItem != currencyExchangeItem)
                return;
            // Chains are busted below even when no item was registered under this id.
            if (_currencyConverionItems.ContainsKey(currencyId))
                _currencyConverionItems.Remove(currencyId);

            RemoveCurrencyConversionChain(fromCurrency, toCurrency);
        }

        private void RemoveCurrencyConversionChain(Currency fromCurrency, Currency toCurrency)
        {
            //Instead of removing the chain completely we just bust it and set the cached one
            //to not valid.
            //This way any outstanding classes for this chain would get notified of the bust and
            //could create new chains for the new rate next time they try to convert anything between
            //the currencies, if no other conversion chain could do the job in the mean time.

            var currencyConversionChaintoBust = new Dictionary<string, CurrencyConversionChain>();

            foreach (string stringValue in _currencyConversionChains.Keys)
            {
                CurrencyConversionChain currencyConversionChain = _currencyConversionChains[stringValue];

                // Chains matched here are dropped from the cache, so the next BuildConverter call
                // for them searches afresh among the remaining items.
                if (currencyConversionChain.DirectlyConverts(fromCurrency, toCurrency))
                    currencyConversionChaintoBust.Add(stringValue, currencyConversionChain);
            }

            foreach (string stringValue in currencyConversionChaintoBust.Keys)
            {
                _currencyConversionChains.Remove(stringValue);
            }

            foreach (CurrencyConversionChain currencyConversionChain in currencyConversionChaintoBust.Values)
            {
                currencyConversionChain.BustChain();
            }
        }

        private static Currency GetBaseCurrency(SymbolSearchResultElement searchResult)
        {
            // The first three characters of the instrument name are taken as the base currency
            // code.
            return GetCurrency(searchResult.Name.Substring(0, 3));
        }

        private static Currency GetCounterCurrency(SymbolSearchResultElement searchResult)
        {
            // Forex names carry the counter code at positions 4 to 6, after one separator
            // character; other instruments use their Currency field. A forex name shorter than
            // seven characters throws ArgumentOutOfRangeException, which SearchResultsCallback
            // catches and logs.
            return GetCurrency(searchResult.IsForex ? searchResult.Name.Substring(4, 3) : searchResult.Currency);
        }

        private static Currency GetCurrency(string universeCurrency)
        {
            return CurrencyMappingFactory.Instance.GetCurrency(universeCurrency);
        }

        private void NewPricingPriceUpdateCallback(List<PriceUpdateL1> prices)
        {
            lock (_searchResultLock)
            {
                foreach(PriceUpdateL1 p in prices)
                {
                    // Updates with no subscription details, an unsuccessful subscription, no L1
                    // block or a symbol not in the registry are skipped.
                    if (p.SubscriptionDetails == null)
                    {
                        continue;
                    }
                    if (p.SubscriptionDetails.Status != SubscriptionStatus.Successful)
                    {
                        continue;
                    }
                    if (p.L1 == null)
                    {
                        continue;
                    }
                    CurrencyExchangeItem currencyExchangeItem;
                    if (!_currencyExchangeItems.TryGetValue(p.Symbol, out currencyExchangeItem))
                    {
                        continue;
                    }
                    // Bid and offer are passed on raw along with the scaling factor, while mid is
                    // divided here; a MidPrice of 12500 with a factor of 10000 gives a Mid of
                    // 1.25.
                    currencyExchangeItem.Bid = p.L1.BestBid;
                    currencyExchangeItem.Offer = p.L1.BestAsk;
                    currencyExchangeItem.CurrencyScaleFactor = p.L1.InternalScalingFactor;
                    currencyExchangeItem.Mid = (p.L1.MidPrice / p.L1.InternalScalingFactor);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Later calls do nothing.
            if (_disposed)
                return;

            if (disposing)
            {
                _priceHandlerL1.Dispose();
            }

            _disposed = true;
        }

        /// <summary>
        /// Cached chains are shared between converters of the same style; a bid or offer chain is
        /// built from copies of the items in that style. A null return means no path exists among
        /// the currently known items.
        /// </summary>
        internal CurrencyConversionChain BuildConverter(Currency fromCurrency, Currency toCurrency, int style)
        {
            // Read and filled under the same lock as the search results that change the items
            // and chains.
            lock (_searchResultLock)
            {
                CurrencyConversionChain currencyConversionChain;
                // Example: style 0 looks up the bare pair name and style 1 looks up the name
                // followed by "#1".
                string currencyName = Currency.GetName(fromCurrency, toCurrency) + (style == 0 ? string.Empty : "#" + style);
                if (_currencyConversionChains.TryGetValue(currencyName, out currencyConversionChain))
                    return currencyConversionChain;

                // The search runs over a snapshot list; for bid and offer every item is copied
                // with WithStyle, so the chain holds new items that are not in
                // _currencyConverionItems.
                bool bResult = RecurseConversionChain(
                    fromCurrency,
                    toCurrency,
                    new List<CurrencyConversionItem>(_currencyConverionItems.Values.Select(item => style == 0 ? item : item.WithStyle(style))),
                    ref currencyConversionChain);
            
                // A failed search caches nothing, so the next call searches again.
                if (!bResult)
                    return null;

                currencyConversionChain.Bust = false;
                _currencyConversionChains.Add(currencyName, currencyConversionChain);

                return currencyConversionChain;
            }
        }

        /// <summary>
        /// Appends to the passed chain, or to a new one when it is null, the shortest path from
        /// fromCurrency to toCurrency, and returns whether one was found. A direct item, if
        /// present, wins at once. Otherwise the branch search runs only when some item leaves
        /// fromCurrency and some item reaches toCurrency; it tries each item leaving fromCurrency
        /// as the next hop and recurses on a pruned list.
        /// </summary>
        private static bool RecurseConversionChain(
            Currency fromCurrency,
            Currency toCurrency,
            List<CurrencyConversionItem> currencyConversionItems,
            ref CurrencyConversionChain currencyConversionChain)
        {
            bool bFromFound = false;
            bool bToFound = false;

            foreach (CurrencyConversionItem item in currencyConversionItems)
            {
                if (item.FromCurrency == fromCurrency)
                {
                    if (item.ToCurrency == toCurrency)
                    {
                        if (currencyConversionChain == null)
                        {
                            currencyConversionChain = new CurrencyConversionChain(fromCurrency, toCurrency);
                        }
                        if (currencyConversionChain != null)
                        {
                            // The first direct item in list order ends the search, even if a later
                            // one would also match.
                            currencyConversionChain.Add(item);
                        }
                        return true;
                    }
                    bFromFound = true;
                }
                if (item.ToCurrency == toCurrency)
                {
                    bToFound = true;
                }
            }

            if (bFromFound && bToFound)
            {
                // The first path with fewer than 1000 items is kept, and after that only strictly
                // shorter ones replace it, so on a tie the earliest candidate in list order wins.
                int nMaxCount = 1000;
                CurrencyConversionChain currencyConversionChainBestFound = null;

                foreach (CurrencyConversionItem item in currencyConversionItems)
                {
                    if (item.FromCurrency == fromCurrency)
                    {
                        CurrencyConversionChain newCurrencyConversionChain = null;
                        if (currencyConversionChain == null)
                        {
                            newCurrencyConversionChain = new CurrencyConversionChain(fromCurrency, toCurrency);
                        }
                        else
                        {
                            // Copies the partial chain so that each candidate branch extends its
                            // own chain.
                            newCurrencyConversionChain = new CurrencyConversionChain(currencyConversionChain);
                        }
                        newCurrencyConversionChain.Add(item);

                        var modifiedItems = new List<CurrencyConversionItem>(currencyConversionItems);
                        foreach(CurrencyConversionItem itemCheck in currencyConversionItems)
                        {
                            // Example: taking USD to EUR on the way to JPY removes every item
                            // ending at EUR, every item ending at USD and every item leaving USD.
                            // The deeper search then cannot return to either currency, which rules
                            // out cycles, and the list shrinks on each level.
                            if (
                                (item.ToCurrency == itemCheck.ToCurrency) ||
                                (item.FromCurrency == itemCheck.ToCurrency) ||
                                (item.FromCurrency == itemCheck.FromCurrency))
                            {
                                modifiedItems.Remove(itemCheck);
                            }
                        }
                        if (RecurseConversionChain(item.ToCurrency, toCurrency, modifiedItems, ref newCurrencyConversionChain))
                        {
                            if (newCurrencyConversionChain.Count < nMaxCount)
                            {
                                currencyConversionChainBestFound = newCurrencyConversionChain;
                                nMaxCount = currencyConversionChainBestFound.Count;
                            }
                        }
                    }
                }

                // When no branch succeeds, the ref chain becomes null even if a partial chain was
                // passed in.
                currencyConversionChain = currencyConversionChainBestFound;

                if (currencyConversionChainBestFound != null)
                {
                    return true;
                }
            }

            return false;
        }

	    internal void AddInstrument(string symbol, string symbolSfx)
        {
            // Asks for exactly the four fields NewPricingPriceUpdateCallback reads: best bid, best
            // ask, mid point and internal scaling factor.
            _priceHandlerL1.AddInterest(
                symbol, symbolSfx, new[] {
                Fields.BEST_BID_F,
                Fields.BEST_ASK_F,
                Fields.MID_POINT_F,
                Fields.INTERNAL_SCALING_F });
        }

        internal void RemoveInstrument(string symbol)
        {
            _priceHandlerL1.RemoveInterest(symbol);
        }
    }
}
