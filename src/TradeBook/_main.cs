/*
 * Caches bid and ask prices per symbol and passes on their changes, alongside small data holders
 * for trade-book events and order subscriptions. PriceRepository keeps a dictionary of SymbolPrice
 * entries keyed by symbol. While EnablePriceUpdates is true, each entry is subscribed to BID and
 * ASK fields through PriceHandlerL1. Incoming level-one updates are queued in an AutoflushBuffer,
 * and each flush writes changed prices into the cached entries and raises SymbolPriceChanged with
 * the entries that changed. _syncRoot guards the dictionary and the subscription flags, and
 * Dispose unsubscribes everything before releasing the buffer and the handler.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary.Fid;
using CALRIRIX.Business.Pricing;
using CALRIRIX.Business.Pricing.L1;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.TradeBook.DataModel;

namespace CALRIRIX.Business.TradeBook
{
    /// <summary>
    ///
    /// </summary>
    [Serializable()]
    internal class OrderPredicateSubscription
    {
        #region Private Members

        /// <summary>
        ///
        /// </summary>
        private String _id;

        /// <summary>
        ///
        /// </summary>
        private Predicate<BaseOrder> _predicate;

        /// <summary>
        ///
        /// </summary>
        private OrderRepository.NewOrderCallbackDel _callback;

        #endregion
        
        #region Constructors

        /// <summary>
        ///
        /// </summary>
        /// <param name="id"></param>
        /// <param name="SelectHedgeChannelPredicate"></param>
        /// <param name="callback"></param>
        public OrderPredicateSubscription(String id, Predicate<BaseOrder> SelectHedgeChannelPredicate, OrderRepository.NewOrderCallbackDel callback)
        {
            // The values pass through the public setters, which store them as given, so none of
            // the three arguments is checked for null here.
            this.Id        = id;
            this.Predicate = SelectHedgeChannelPredicate;
            this.Callback  = callback;
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///
        /// </summary>
        public String Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        ///
        /// </summary>
        public Predicate<BaseOrder> Predicate
        {
            get { return _predicate; }
            set { _predicate = value; }
        }

        /// <summary>
        ///
        /// </summary>
        public OrderRepository.NewOrderCallbackDel Callback
        {
            get { return _callback; }
            set { _callback = value; }
        }

        #endregion
    }

    /// <summary>
    ///
    /// </summary>
    [Serializable]
    public sealed class OrdersDownloadCompletedEventArgs : EventArgs
    {
        #region Private Members

        /// <summary>
        ///
        /// </summary>
        private readonly String _token;

        #endregion

        #region Constructors

        /// <summary>
        ///
        /// </summary>
        /// <param name="token"></param>
        public OrdersDownloadCompletedEventArgs(String token)
        {
            // The token is kept exactly as passed, and the readonly field means it cannot change
            // after the event args are built.
            _token = token;
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///
        /// </summary>
        public String Token
        {
            get { return _token; }
        }

        #endregion
    }

    /// <summary>
    ///
    /// </summary>
    [Serializable]
    public sealed class TradesDownloadCompletedEventArgs : EventArgs
    {
        #region Private Members

        /// <summary>
        ///
        /// </summary>
        private readonly String _clientOrderId;

        #endregion

        #region Constructors

        /// <summary>
        ///
        /// </summary>
        /// <param name="clientOrderId"></param>
        public TradesDownloadCompletedEventArgs(String clientOrderId)
        {
            // The client order id is stored unchanged and exposed read-only through ClientOrderID.
            _clientOrderId = clientOrderId;
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///
        /// </summary>
        public String ClientOrderID
        {
            get { return _clientOrderId; }
        }

        #endregion
    }

    /// <summary>
    ///
    /// </summary>
    [Serializable()]
    public sealed class SymbolPrice
    {
        #region Private Members

        /// <summary>
        ///
        /// </summary>
        private readonly String _symbol;

        /// <summary>
        ///
        /// </summary>
        private readonly String _symbolSfx;

        /// <summary>
        ///
        /// </summary>
        private Decimal _askPrice;

        /// <summary>
        ///
        /// </summary>
        private Decimal _bidPrice;

        /// <summary>
        ///
        /// </summary>
        private Boolean _isSubscribed;

        #endregion

        #region Constructors

        /// <summary>
        ///
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="symbolSfx"></param>
        public SymbolPrice(String symbol, String symbolSfx)
        {
            // Only the identifiers are set here, so BidPrice and AskPrice start at Decimal zero
            // and IsSubscribed starts false until PriceRepository subscribes the entry.
            _symbol    = symbol;
            _symbolSfx = symbolSfx;
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///
        /// </summary>
        public String Symbol
        {
            get { return _symbol; }
        }

        /// <summary>
        ///
        /// </summary>
        public String SymbolSfx
        {
            get { return _symbolSfx; }
        }

        /// <summary>
        ///
        /// </summary>
        public Decimal BidPrice
        {
            get { return _bidPrice; }
            set { _bidPrice = value; }
        }

        /// <summary>
        ///
        /// </summary>
        public Decimal AskPrice
        {
            get { return _askPrice; }
            set { _askPrice = value; }
        }

        /// <summary>
        ///
        /// </summary>
        internal Boolean IsSubscribed
        {
            // PriceRepository sets and clears this flag under its _syncRoot lock, and
            // GetNumberOfPriceSubscriptions counts entries by it.
            get { return _isSubscribed; }
            set { _isSubscribed = value; }
        }

        #endregion
    }

    /// <summary>
    ///
    /// </summary>
    internal sealed class PriceRepository : IDisposable
    {
        #region Private Members

        /// <summary>
        ///
        /// </summary>
        private readonly PriceHandlerL1 _priceHandlerL1;

        /// <summary>
        ///
        /// </summary>
        private readonly Dictionary<String, SymbolPrice> _symbols = new Dictionary<String, SymbolPrice>();

        /// <summary>
        ///
        /// </summary>
        private Boolean _disposed;

        /// <summary>
        ///
        /// </summary>
        private Boolean _enablePriceUpdates;

        /// <summary>
        ///
        /// </summary>
        private readonly Object _syncRoot = new Object();

        /// <summary>
        ///
        /// </summary>
        private readonly AutoflushBuffer<PriceUpdateL1> _priceUpdatesBuffer = new AutoflushBuffer<PriceUpdateL1>(300, 200);

        #endregion

        #region Constructors

        /// <summary>
        ///
        /// </summary>
        public PriceRepository()
        {
            // The flush handler is attached before the price handler is created, so batches from
            // the buffer have a consumer from the first callback on.
            _priceUpdatesBuffer.Flush += this.priceUpdatesBuffer_Flush;

            // Batches from the price handler go to L1PriceUpdateCallback, which only queues them;
            // the prices are applied later, when the buffer flushes.
            _priceHandlerL1 = new PriceHandlerL1(this.L1PriceUpdateCallback);
        }

        #endregion

        #region Finalizer

        ~PriceRepository()
        {
            // Dispose(Boolean) does not branch on its argument, so the finalizer runs the same
            // cleanup as an explicit Dispose unless that already ran.
            Dispose(false);
        }

        #endregion

        #region Public Interface

        /// <summary>
        ///
        /// </summary>
        /// <param name="priceUpdates"></param>
        public void L1PriceUpdateCallback(List<PriceUpdateL1> priceUpdates)
        {
            foreach (var priceUpdate in priceUpdates)
            {
                // Updates whose subscription has failed are dropped, and every other update is
                // queued whatever its prices are; NaN prices are filtered only at flush time.
                if (priceUpdate.SubscriptionDetails.Status != SubscriptionStatus.Failed)
                    _priceUpdatesBuffer.Add(priceUpdate);
            }
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="symbolSfx"></param>
        /// <returns></returns>
        internal SymbolPrice AddInterest(String symbol, String symbolSfx)
        {
            // If the symbol is already cached, the existing entry is returned unchanged and the
            // symbolSfx argument is ignored.
            var symbolPrice = FindSymbolPrice(symbol);

            if (symbolPrice == null)
            {
                // This avoids a potential situation where previous symbol is removed while the new is being added,
                // in which case the previous symbol's removal will take place and the new symbol (being added) will
                // stay unsubscribed even though it'll still be added to the symbols dictionary.
                lock (_syncRoot)
                {
                    symbolPrice = new SymbolPrice(symbol, symbolSfx);

                    _symbols.Add(symbol, symbolPrice);

                    // While updates are disabled the entry is cached but not subscribed, and
                    // SubscribeAll subscribes it once EnablePriceUpdates turns true.
                    if (_enablePriceUpdates)
                        SubscribeToPriceUpdates(symbolPrice);
                }
            }

            return symbolPrice;
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="symbolPrice"></param>
        private void SubscribeToPriceUpdates(SymbolPrice symbolPrice)
        {
            // Only the BID and ASK fields are requested. Both callers (AddInterest and
            // SubscribeAll) already hold _syncRoot when they reach this.
            _priceHandlerL1.AddInterest(symbolPrice.Symbol, symbolPrice.SymbolSfx, new[] { FidTag.BID, FidTag.ASK });

            // The flag is set after the request is made, so GetNumberOfPriceSubscriptions counts
            // only entries whose subscription was issued.
            symbolPrice.IsSubscribed = true;
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="symbolPrice"></param>
        /// <param name="unsubscribeOnly"></param>
        private void RemoveInterest(SymbolPrice symbolPrice, Boolean unsubscribeOnly)
        {
            // Monitor locks are reentrant, so this lock also succeeds when UnsibscribeAll calls in
            // while it already holds _syncRoot.
            lock (_syncRoot)
            {
                // The handler's interest is removed by symbol alone; the suffix is not passed.
                _priceHandlerL1.RemoveInterest(symbolPrice.Symbol);

                symbolPrice.IsSubscribed = false;

                // With unsubscribeOnly true the entry stays in the dictionary, keeping its last
                // prices so SubscribeAll can subscribe it again later.
                if (!unsubscribeOnly)
                    _symbols.Remove(symbolPrice.Symbol);
            }
        }

        /// <summary>
        ///
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="disposing"></param>
        public void Dispose(Boolean disposing)
        {
            // The _disposed flag makes a second Dispose, or a later finalizer run, do nothing.
            if (!_disposed)
            {
                _disposed = true;

                // Subscriptions are removed first, while the price handler is still alive to take
                // the RemoveInterest calls.
                UnsibscribeAll();

                // The handler is detached before the buffer is disposed, so no further flush
                // reaches this instance.
                _priceUpdatesBuffer.Flush -= this.priceUpdatesBuffer_Flush;
                _priceUpdatesBuffer.Dispose();

                _priceHandlerL1.Dispose();
            }
        }

        /// <summary>
        ///
        /// </summary>
        private void UnsibscribeAll()
        {
            // The count is read outside the lock and feeds only this debug message.
            TradeBook.WriteDebugLine("Unsubscribing from " + _symbols.Count + " symbol prices");

            lock (_syncRoot)
            {
                // The loop works on a snapshot of the values, so the dictionary is not enumerated
                // directly while RemoveInterest runs.
                var symbolPriceList = new List<SymbolPrice>(_symbols.Values);

                foreach (var symbolPrice in symbolPriceList)
                {
                    // Entries that are not flagged as subscribed are skipped, so the handler is
                    // not asked to remove interest it was never given.
                    if (symbolPrice.IsSubscribed)
                        this.RemoveInterest(symbolPrice, true);
                }
            }
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public SymbolPrice FindSymbolPrice(String symbol)
        {
            SymbolPrice symbolPrice;

            lock (_syncRoot)
            {
                // TryGetValue leaves symbolPrice null when the symbol is absent, so callers
                // receive null for an unknown symbol.
                _symbols.TryGetValue(symbol, out symbolPrice);
            }

            return symbolPrice;
        }

        /// <summary>
        ///
        /// </summary>
        /// <param name="symbols"></param>
        private void RaiseSymbolPriceChanged(List<SymbolPrice> symbols)
        {
            // The delegate is copied to a local, so a handler unsubscribing between the null check
            // and the call cannot leave a null to invoke.
            var symbolPriceChanged = SymbolPriceChanged;
            if (symbolPriceChanged != null)
                symbolPriceChanged(symbols);
        }

        /// <summary>
        ///
        /// </summary>
        private void priceUpdatesBuffer_Flush(Object sender, List<PriceUpdateL1> priceUpdates)
        {
            // Any exception thrown while the batch is processed, including one from a
            // SymbolPriceChanged handler, is caught and discarded by the empty catch. If it
            // happens before the event is raised, no event fires for that batch.
            try
            {
                // The list holds at most one entry per update, so the batch size is used as its
                // capacity.
                var symbolPrices = new List<SymbolPrice>(priceUpdates.Count);

                foreach (PriceUpdateL1 priceUpdate in priceUpdates)
                {
                    // If either side is NaN, the whole update is skipped and neither the bid nor
                    // the ask of that symbol is changed.
                    if (double.IsNaN(priceUpdate.L1.BestBid) || double.IsNaN(priceUpdate.L1.BestAsk))
                        continue;

                    var symbolPrice = FindSymbolPrice(priceUpdate.Symbol);

                    // The entry is reported once per update if at least one side differs. For
                    // example, a cached bid of 10.5 and ask of 10.55 meeting an update of 10.5 and
                    // 10.6 changes only the ask, sets updated, and adds the entry once.
                    var updated = false;

                    var newBidPrice = ExtensionMethods.ToDecimal(priceUpdate.L1.BestBid);
                    if (symbolPrice.BidPrice != newBidPrice)
                    {
                        symbolPrice.BidPrice = newBidPrice;
                        updated = true;
                    }

                    var newAskPrice = ExtensionMethods.ToDecimal(priceUpdate.L1.BestAsk);
                    if (symbolPrice.AskPrice != newAskPrice)
                    {
                        symbolPrice.AskPrice = newAskPrice;
                        updated = true;
                    }

                    if (updated)
                        symbolPrices.Add(symbolPrice);
                }

                // Listeners are called only when the batch changed at least one price, and they
                // receive the changed entries together in one list.
                if (symbolPrices.Count > 0)
                    this.RaiseSymbolPriceChanged(symbolPrices);
            }
            catch
            {
            }
        }
        #endregion

        #region Public Events

        /// <summary>
        ///
        /// </summary>
        public event SymbolPriceChangedDelegate SymbolPriceChanged;

        #endregion

        #region Public Properties
        /// <summary>
        ///
        /// </summary>
        internal Int32 GetNumberOfPriceSubscriptions()
        {
            // Only entries flagged as subscribed are counted, so cached entries kept while updates
            // are disabled do not add to the result.
            var result = 0;

            lock (_syncRoot)
            {
                foreach (var item in _symbols.Values)
                    if (item.IsSubscribed)
                        result++;
            }

            return result;
        }

        /// <summary>
        ///
        /// </summary>
        public Boolean EnablePriceUpdates
        {
            get
            {
                return _enablePriceUpdates;
            }
            set
            {
                // Only a real change of value acts, so setting the current value again issues no
                // subscribe or unsubscribe calls.
                if (_enablePriceUpdates != value)
                {
                    _enablePriceUpdates = value;

                    // Turning updates on subscribes every cached entry. Turning them off
                    // unsubscribes every entry but keeps all of them cached.
                    if (_enablePriceUpdates)
                        SubscribeAll();
                    else
                        UnsibscribeAll();
                }
            }
        }

        /// <summary>
        ///
        /// </summary>
        private void SubscribeAll()   // do not call from constructor!
        {
            lock (_syncRoot)
            {
                // Every cached entry is subscribed, whatever its current flag. Each entry is
                // subscribed inside the same lock that AddInterest takes, so a symbol added at the
                // same time is handled either here or by AddInterest itself.
                foreach (var item in _symbols.Values)
                    SubscribeToPriceUpdates(item);
            }
        }
        #endregion
    }

    /// <summary>
    ///
    /// </summary>
    [Serializable]
    public sealed class DataSetChangedEventArgs : EventArgs
    {
        #region Private Members

        /// <summary>
        /// This flag is set once in the constructor and exposed unchanged through PriceUpdateOnly.
        /// </summary>
        private readonly Boolean _priceUpdateOnly;

        #endregion

        #region Constructors

        /// <summary>
        ///
        /// </summary>
        /// <param name="priceUpdateOnly"></param>
        public DataSetChangedEventArgs(Boolean priceUpdateOnly)
        {
            // The flag is stored as given and cannot change for the lifetime of the event args.
            _priceUpdateOnly = priceUpdateOnly;
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///
        /// </summary>
        public Boolean PriceUpdateOnly
        {
            get { return _priceUpdateOnly; }
        }

        #endregion
    }
}
