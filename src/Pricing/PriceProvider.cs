/*
 * Keeps one PriceInfo per symbol, shared by L1, L2 and trade subscribers, and delivers their
 * changes in batches driven by a PricePusher. The AddInterest methods work under _syncRoot: they
 * create or reuse the PriceInfo, hook the handler's callback to its event, subscribe one of this
 * class's collector callbacks, and register contention with the contention keeper. For a newly
 * created symbol they return null; for an existing one they return a snapshot, which can itself be
 * null. The collectors record which PriceInfo changed and wake the pusher, whose PushPriceUpdates
 * fires each recorded PriceInfo and then flushes every registered handler. The RemoveInterest
 * methods drop and dispose a PriceInfo once its L1, L2 and trade counters are all zero, and the
 * shared instance comes from Instance and is torn down and reset by DisposeInstance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.Pricing.L1;
using CALRIRIX.Messaging.RemoteLogging;
using CALRIRIX.Business.Pricing.Level2;
using CALRIRIX.Business.Pricing.LSE_Contention;
using CALRIRIX.Business.Pricing.Trades;
using CALRIRIX.GeneralFunctionLibrary.Fid;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using IPriceHandler = CALRIRIX.Business.Pricing.Common.Interfaces.IPriceHandler;
using CALRIRIX.Business.Pricing.L1.Tier;

namespace CALRIRIX.Business.Pricing
{
    /// <summary>
    /// This is the engine behind L2 API. It monitors the interests for L1, L2 and trades and prepares the snapshots and updates.
    /// Provides support for AddInterest and RemoveInterest - to keep track of subscriptions.
    /// Provides support for registering and unregistering L1, L2 and trade price handlers.
    /// Collected updates are pushed to the interested parties in throttled batches.
    /// </summary>
    public sealed class PriceProvider : IDisposable
    {
        public const string SINGLETON_TYPE = "PriceProvider";
        /// <summary>
        /// Guards both the lazy creation in Instance and the reset in DisposeInstance, so the two
        /// cannot interleave.
        /// </summary>
        private static readonly object _singletonPadlock = new object();
        /// <summary>
        /// Built once in the constructor. Every add and remove of interest, and every collector
        /// callback, reports to it, and RerequestAllSlotExpired asks it which symbols need
        /// requesting again.
        /// </summary>
        public readonly IContentionKeeper _contentionResolver;
        /// <summary>
        /// One entry per symbol, shared by all three levels. It is locked on the dictionary itself
        /// rather than on _syncRoot, because FindPriceInfo is internal and can be called from
        /// outside the interest methods.
        /// </summary>
        private readonly Dictionary<string, PriceInfo> _prices = new Dictionary<string, PriceInfo>();
        private readonly PricePusher _pricePusher;
        private const int THROTTLING_INTERVAL = 200;
        /// <summary>
        /// Makes the body of Dispose(bool) run at most once, whether it is reached from Dispose or
        /// from the finalizer.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Volatile so that the unlocked first check in Instance reads the reference published by
        /// another thread's constructor call.
        /// </summary>
        private static volatile PriceProvider _instance;

        /// <summary>
        /// Handed to every PriceInfo this provider creates.
        /// </summary>
        private readonly IPriceInSizeService priceInSizeService;

        /// <summary>Price handlers for l1</summary>
        private List<PriceHandlerL1> _handlersL1 = new List<PriceHandlerL1>();

        /// <summary>
        /// Holds the pending L1 changes until the next push, keyed by PriceInfo and locked on
        /// itself. A second change for the same symbol within one interval overwrites the stored
        /// status, so each symbol fires at most once per push.
        /// </summary>
        private readonly Dictionary<PriceInfo, ISubscriptionDetails> _priceUpdatesL1 =
            new Dictionary<PriceInfo, ISubscriptionDetails>();

        /// <summary>Price handlers for l2</summary>
        private readonly List<PriceHandlerL2> _handlersL2 = new List<PriceHandlerL2>();

        /// <summary>
        /// The L2 counterpart of _priceUpdatesL1, with the same latest-status-wins rule.
        /// </summary>
        private readonly Dictionary<PriceInfo, ISubscriptionDetails> _priceUpdatesL2New =
            new Dictionary<PriceInfo, ISubscriptionDetails>();

        /// <summary>
        /// Serialises taking an L2 snapshot with clearing the L2 book in RemoveInterestL2, so a
        /// snapshot is never read while the book is half cleared.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Serialises all add, remove and rerequest calls, so the find-then-create sequence on
        /// _prices cannot race.
        /// </summary>
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Taken only by writers of the L1 and trade handler lists. The L2 list is locked on the
        /// list itself.
        /// </summary>
        private readonly object _handlersLock = new object();

        /// <summary>
        /// Symbols with pending trade changes. OnTradeUpdate checks Contains before adding, so each
        /// PriceInfo appears at most once per push.
        /// </summary>
        private readonly List<PriceInfo> _tradeUpdates = new List<PriceInfo>();

        /// <summary>Price handles for trades</summary>
        private List<TradeHandler> _tradeHandlers = new List<TradeHandler>();

        /// <summary>PriceProvider will monitor price updates. If there is an interest, it will forward the update</summary>
        /// <summary>to the interested parties.How it will forwared the message (and in what format) - is subject to specific setting</summary>
        /// <param name="priceInSizeService"></param>
        private PriceProvider(IPriceInSizeService priceInSizeService)
        {
            _contentionResolver =
                new ContentionKeeper(InstrumentDefinitionService.Instance.InstrumentProvider, RemoteLogger.Instance);

            // The push handler is attached before Start, so no tick can fire before anything is
            // listening.
            _pricePusher = new PricePusher(THROTTLING_INTERVAL);
            _pricePusher.PushPriceUpdates += PushPriceUpdates;
            _pricePusher.Start();
            this.priceInSizeService = priceInSizeService;
        }

        /// <summary>
        /// Singleton instance of Price Provider.
        /// During the first call - it will create an instance of the PriceProvider
        /// After that - it will return the created instance.
        /// </summary>
        public static PriceProvider Instance
        {
            get
            {
                // The unlocked check keeps the common path free of locking. The second check
                // inside the lock stops two first callers from both constructing a provider.
                if (_instance == null)
                    lock (_singletonPadlock)
                    {
                        if (_instance == null)
                        {
                            // This should be case only once during the application's lifetime
                            _instance = new PriceProvider(
                                PriceInSizeService.Instance(InstrumentDefinitionService.Instance));
                        }
                    }

                return _instance;
            }
        }

        public static void DisposeInstance()
        {
            // With no current instance this only assigns null again. Otherwise the old provider is
            // stopped and its PriceInfos disposed before the field is cleared.
            lock (_singletonPadlock)
            {
                // Reset, so the next Instance (after a new logon) builds a working provider.
                _instance?.Dispose();
                _instance = null;
            }
        }

        /// <summary>
        ///     Register a L1 price handler
        /// </summary>
        /// <param name="handler"></param>
        internal void RegisterHandlerL1(PriceHandlerL1 handler)
        {
            // Copy-on-write: readers such as RerequestAllSlotExpired copy the list without a lock,
            // so the field is only ever replaced by a new list, never changed in place. Writers
            // serialise on _handlersLock so concurrent changes are not lost.
            lock (_handlersLock)
            {
                // Working on a copy and then swapping the field means a reader that already holds
                // the old list keeps a consistent view.
                var list = new List<PriceHandlerL1>(_handlersL1);

                if (!list.Contains(handler))
                {
                    list.Add(handler);
                    _handlersL1 = list;
                }
                else
                {
                    // A duplicate is logged as an error, and neither the list nor the field
                    // changes.
                    Logger.LogError("Handler already registered");
                }
            }
        }

        /// <summary>
        ///     Deregister a L1 price handler
        /// </summary>
        /// <param name="handler"></param>
        internal void UnregisterHandlerL1(PriceHandlerL1 handler)
        {
            lock (_handlersLock)
            {
                var list = new List<PriceHandlerL1>(_handlersL1);

                // Remove returns false when the handler is absent. In that case the old list stays
                // in place and the copy is discarded.
                if (list.Remove(handler))
                {
                    _handlersL1 = list;
                }
                else
                {
                    // Ignore stop request for a handler that is not known
                    Logger.LogDebug("Handler is not registered");
                }
            }
        }

        /// <summary>
        ///     Register a L2 price handler
        /// </summary>
        /// <param name="handler"></param>
        internal void RegisterHandlerL2(PriceHandlerL2 handler)
        {
            // Unlike the L1 and trade lists, this list is changed in place. PushPriceUpdates takes
            // its copy while holding this same lock.
            lock (_handlersL2)
            {
                if (!_handlersL2.Contains(handler))
                {
                    _handlersL2.Add(handler);
                }
                else
                {
                    Logger.LogError("Handler already registered");
                }
            }
        }

        /// <summary>
        ///     Deregister a L2 price handler
        /// </summary>
        /// <param name="handler"></param>
        internal void UnregisterHandlerL2(PriceHandlerL2 handler)
        {
            lock (_handlersL2)
            {
                if (!_handlersL2.Remove(handler))
                {
                    Logger.LogDebug("Handler is not registered");
                }
            }
        }

        #region Trades

        /// <summary>
        ///     Register a trade price handler
        /// </summary>
        /// <param name="handler"></param>
        internal void RegisterTradeHandler(TradeHandler handler)
        {
            lock (_handlersLock)
            {
                // Same copy-on-write pattern as RegisterHandlerL1, except that a duplicate is
                // logged at debug level, not as an error.
                var list = new List<TradeHandler>(_tradeHandlers);

                if (!list.Contains(handler))
                {
                    list.Add(handler);
                    _tradeHandlers = list;
                }
                else
                {
                    Logger.LogDebug("Handler already registered");
                }
            }
        }

        /// <summary>
        ///     Deregister a trade price handler
        /// </summary>
        /// <param name="handler"></param>
        internal void UnregisterTradeHandler(TradeHandler handler)
        {
            lock (_handlersLock)
            {
                var list = new List<TradeHandler>(_tradeHandlers);

                if (list.Remove(handler))
                {
                    _tradeHandlers = list;
                }
                else
                {
                    Logger.LogDebug("Handler is not registered");
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns null when it creates the PriceInfo. For a symbol already known, it returns the
        /// current L1 snapshot, which GetPriceL1Snapshot can also return as null.
        /// </summary>
        internal PriceUpdateL1 AddInterestL1(PriceHandlerL1 handler, string symbol, string symbolSfx)
        {
            lock (_syncRoot)
            {
                var priceInfo = FindPriceInfo(symbol);
                if (priceInfo == null)
                {
                    // create a new price info
                    priceInfo = new PriceInfo(symbol, symbolSfx, priceInSizeService);
                    // The dictionary is filled before subscribing, so the symbol is already
                    // findable by the time the collector can be called.
                    AddPriceInfo(priceInfo);
                    priceInfo.UpdateEvent += handler.OnUpdateL1;

                    // AddUpdateL1_Alt is the collector: it queues this PriceInfo for the next
                    // push.
                    priceInfo.SubscribeLevel1(AddUpdateL1_Alt);

                    _contentionResolver.TryAddLSEContention(symbol, ContentionType.L1Interest);
                }
                else
                {
                    priceInfo.UpdateEvent += handler.OnUpdateL1;
                    // A counter of zero means the symbol exists only for L2 or trades, so L1 is
                    // subscribed again. Otherwise the counter is bumped directly, for example from
                    // 2 to 3, without calling SubscribeLevel1.
                    if (priceInfo.ReferenceCounterL1 == 0)
                    {
                        priceInfo.SubscribeLevel1(AddUpdateL1_Alt);
                    }
                    else
                    {
                        priceInfo.ReferenceCounterL1++;
                    }

                    // Contention is registered on every call, in both branches, not only when the
                    // symbol is first created.
                    _contentionResolver.TryAddLSEContention(symbol, ContentionType.L1Interest);

                    // Send a snapshot
                    return GetPriceL1Snapshot(priceInfo);
                }
            }

            return null;
        }

        /// <summary>
        /// An unknown symbol throws InvalidOperationException here, whereas RemoveInterestL2 only
        /// logs and returns.
        /// </summary>
        internal void RemoveInterestL1(PriceHandlerL1 handler, string symbol, FidTag[] fields)
        {
            lock (_syncRoot)
            {
                var priceInfo = FindPriceInfo(symbol);

                if (priceInfo == null)
                    throw new InvalidOperationException("Cannot remove interest, interest does not exist");

                // Release and contention removal happen only when UnsubscribeLevel1 returns 0. A
                // non-zero result leaves the symbol subscribed for the remaining L1 listeners.
                if (priceInfo.UnsubscribeLevel1(AddUpdateL1_Alt) == 0)
                {
                    // This frees the PriceInfo only if the L2 and trade counters are also zero. A
                    // symbol still held by another level stays in _prices.
                    TryReleasePrice(priceInfo);

                    _contentionResolver.TryRemoveLSEContention(symbol, ContentionType.L1Interest);
                }

                // A null handler is accepted: only the subscription count changes and no event
                // hook is removed.
                if (handler != null) priceInfo.UpdateEvent -= handler.OnUpdateL1;
            }
        }


        #region Level2

        /// <summary>
        /// Unlike AddInterestL1, an existing symbol always goes through SubscribeLevel2, with no
        /// direct counter adjustment here.
        /// </summary>
        internal PriceUpdateL2 AddInterestL2(PriceHandlerL2 handler, string symbol, string symbolSfx)
        {
            lock (_syncRoot)
            {
                var priceInfo = FindPriceInfo(symbol);

                if (priceInfo == null)
                {
                    // create a new price info
                    priceInfo = new PriceInfo(symbol, symbolSfx, priceInSizeService);
                    AddPriceInfo(priceInfo);
                    priceInfo.UpdateEvent_Level2 += handler.OnUpdateL2;

                    priceInfo.SubscribeLevel2(AddUpdateL2_Alt);

                    _contentionResolver.TryAddLSEContention(symbol, ContentionType.L2Interest);
                }
                else
                {
                    priceInfo.UpdateEvent_Level2 += handler.OnUpdateL2;

                    priceInfo.SubscribeLevel2(AddUpdateL2_Alt);

                    _contentionResolver.TryAddLSEContention(symbol, ContentionType.L2Interest);

                    // Send a snapshot
                    return GetPriceL2Snapshot(priceInfo);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns at once unless the keeper reports an expired slot or a symbol with no slot. The
        /// handler lists are copied before use. Any exception is only logged, and it skips
        /// whichever of the three passes had not run yet.
        /// </summary>
        public void RerequestAllSlotExpired()
        {
            if (!_contentionResolver.IsThereAnySlotExpired() && !_contentionResolver.IsNoSlotAvailable())
                return;

            try
            {
                RerequestHandlersSlotExpired(new List<IPriceHandler>(_handlersL1), ContentionType.L1Interest);

                RerequestHandlersSlotExpired(new List<IPriceHandler>(_handlersL2), ContentionType.L2Interest);

                RerequestHandlersSlotExpired(new List<IPriceHandler>(_tradeHandlers), ContentionType.TradeInterest);
            }
            catch (Exception ex)
            {
                Logger.LogError("RerequestAllSlotExpired - " + ex.Message);
            }
        }

        /// <summary>
        /// Merges the expired and no-slot symbols for one contention type. Each handler is asked to
        /// rerequest every symbol it holds, so a symbol held by two handlers is rerequested twice
        /// and reported to the keeper twice.
        /// </summary>
        private void RerequestHandlersSlotExpired(IList<IPriceHandler> handlers, ContentionType type)
        {
            var expiredList = _contentionResolver.ListOfSymbolsWithSlotExpired(type);
            var unavailableList = _contentionResolver.ListOfSymbolsWithNoSlotAvailable(type);

            var listToRerequest = expiredList.Concat(unavailableList);

            foreach (var handler in handlers)
            foreach (var sym in listToRerequest)
            {
                if (handler.HasInterest(sym))
                {
                    handler.Rerequest(sym);
                    _contentionResolver.SymbolHaveBeenRerequested(sym, type);
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown symbol. Otherwise it resubscribes L1 and returns a fresh
        /// snapshot, without touching handler hooks or contention.
        /// </summary>
        internal PriceUpdateL1 RerequestL1(PriceHandlerL1 handler, string symbol)
        {
            lock (_syncRoot)
            {
                var priceInfo = FindPriceInfo(symbol);

                if (priceInfo == null)
                    return null;

                priceInfo.ReSubscribeLevel1();
                return GetPriceL1Snapshot(priceInfo);
            }
        }

        internal PriceUpdateL2 RerequestL2(PriceHandlerL2 handler, string symbol)
        {
            lock (_syncRoot)
            {
                var priceInfo = FindPriceInfo(symbol);

                if (priceInfo == null)
                    return null;

                priceInfo.ReSubscribeLevel2();
                return GetPriceL2Snapshot(priceInfo);
            }
        }

        internal TradeUpdate RerequestTrades(TradeHandler handler, string symbol)
        {
            lock (_syncRoot)
            {
                var priceInfo = FindPriceInfo(symbol);

                if (priceInfo == null)
                    return null;

                priceInfo.ReSubscribeTrades();
                return GetTradesSnapshot(priceInfo);
            }
        }

        /// <summary>
        /// An unknown symbol is logged and ignored here, rather than thrown as in RemoveInterestL1
        /// and RemoveInterestTrades.
        /// </summary>
        internal void RemoveInterestL2(PriceHandlerL2 handler, string symbol)
        {
            lock (_syncRoot)
            {
                var priceInfo = FindPriceInfo(symbol);

                if (priceInfo == null)
                {
                    Logger.LogError("RemoveInterestL2 - Trying To Remove An Interest That We Have No Record Of.");
                    return;
                }

                if (priceInfo.UnsubscribeLevel2(AddUpdateL2_Alt) == 0)
                {
                    TryReleasePrice(priceInfo);

                    // Taken with the same lock as GetPriceL2Snapshot, so a concurrent snapshot
                    // sees either the full book or the cleared one.
                    lock (_sync)
                    {
                        // Clear L2 Book When All Interest In Symbol Are Removed
                        if (priceInfo.L2 != null)
                        {
                            priceInfo.L2.Clear();
                        }
                    }

                    _contentionResolver.TryRemoveLSEContention(symbol, ContentionType.L2Interest);
                }

                if (handler != null) priceInfo.UpdateEvent_Level2 -= handler.OnUpdateL2;
            }
        }

        #endregion

        #region Trades

        /// <summary>
        /// Mirrors AddInterestL2 for trades, with OnTradeUpdate as the collector. It returns null
        /// for a new symbol and the current trade snapshot otherwise.
        /// </summary>
        internal TradeUpdate AddInterestTrades(TradeHandler tradeHandler, string symbol, string symbolSfx)
        {
            lock (_syncRoot)
            {
                var priceInfo = FindPriceInfo(symbol);
                if (priceInfo == null)
                {
                    // create a new price info
                    priceInfo = new PriceInfo(symbol, symbolSfx, priceInSizeService);
                    AddPriceInfo(priceInfo);
                    priceInfo.TradeUpdateEvent += tradeHandler.OnTradeUpdate;

                    priceInfo.SubscribeTrades(OnTradeUpdate);

                    _contentionResolver.TryAddLSEContention(symbol, ContentionType.TradeInterest);
                }
                else
                {
                    priceInfo.TradeUpdateEvent += tradeHandler.OnTradeUpdate;

                    priceInfo.SubscribeTrades(OnTradeUpdate);

                    _contentionResolver.TryAddLSEContention(symbol, ContentionType.TradeInterest);

                    return GetTradesSnapshot(priceInfo);
                }
            }

            return null;
        }

        /// <summary>
        /// The handler must be non-null. Unlike the L1 and L2 removals there is no null check, so a
        /// null handler throws after the unsubscribe and any release have already happened.
        /// </summary>
        internal void RemoveInterestTrades(TradeHandler handler, string symbol)
        {
            lock (_syncRoot)
            {
                var priceInfo = FindPriceInfo(symbol);

                if (priceInfo == null)
                    throw new InvalidOperationException("Cannot remove interest, interest does not exist");

                if (priceInfo.UnsubscribeTrades(OnTradeUpdate) == 0)
                {
                    TryReleasePrice(priceInfo);

                    _contentionResolver.TryRemoveLSEContention(symbol, ContentionType.TradeInterest);
                }

                priceInfo.TradeUpdateEvent -= handler.OnTradeUpdate;
            }
        }

        #endregion

        /// <summary>
        /// Removes the symbol from _prices and disposes its PriceInfo only when the L1, L2 and
        /// trade counters are all zero. For example, counters of 0, 1 and 0 leave it in place.
        /// </summary>
        private void TryReleasePrice(PriceInfo priceInfo)
        {
            if (priceInfo.ReferenceCounterL1 == 0 && priceInfo.ReferenceCounterL2 == 0 &&
                priceInfo.ReferenceCounterTrades == 0)
            {
                lock (_prices)
                {
                    _prices.Remove(priceInfo.Symbol);
                }

                priceInfo.Dispose();
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate symbol. Callers reach it only after FindPriceInfo
        /// returned null while they held _syncRoot.
        /// </summary>
        private void AddPriceInfo(PriceInfo priceInfo)
        {
            lock (_prices)
            {
                _prices.Add(priceInfo.Symbol, priceInfo);
            }
        }

        /// <summary>
        /// Returns null when the symbol is absent. The lookup uses the default ordinal,
        /// case-sensitive string comparison, and a null symbol throws ArgumentNullException.
        /// </summary>
        internal PriceInfo FindPriceInfo(string symbol)
        {
            lock (_prices)
            {
                _prices.TryGetValue(symbol, out var priceInfo);
                return priceInfo;
            }
        }

        #region Processing

        /// <summary>
        /// Only the snapshot is taken under _sync; converting it happens outside the lock. Every
        /// level is sent as a Create action, so the receiver rebuilds the book from scratch. The
        /// volume totals are read from priceInfo.L2 after the lock is released.
        /// </summary>
        private PriceUpdateL2 GetPriceL2Snapshot(PriceInfo priceInfo)
        {
            PriceDataL2 priceSnapshot;

            lock (_sync)
            {
                priceSnapshot = priceInfo.GetSnapshotL2();
                if (priceSnapshot == null)
                    return null;
            }

            return new PriceUpdateL2(priceInfo.Symbol, priceSnapshot.Fields,
                ProcessSnapshotToUpdate(priceSnapshot.Bids),
                ProcessSnapshotToUpdate(priceSnapshot.Asks), ProcessSnapshotToUpdate(priceSnapshot.BidsAlt),
                ProcessSnapshotToUpdate(priceSnapshot.AsksAlt), SubscriptionDetails.Successful, priceInfo.L2.AskVolTotal,
                priceInfo.L2.BidVolTotal);
        }

        /// <summary>
        /// Keeps only the dictionary's values and discards the keys. The output follows the
        /// dictionary's enumeration order, and an empty side gives an empty list.
        /// </summary>
        private List<PriceDepthItemUpdate> ProcessSnapshotToUpdate(IDictionary<string, PriceDepthItem> src)
        {
            var update = new List<PriceDepthItemUpdate>(src.Values.Count);

            foreach (var pitem in src.Values)
            {
                update.Add(new PriceDepthItemUpdate(pitem, PriceDepthItemUpdateAction.Create));
            }

            return update;
        }

        /// <summary>
        /// Unlike the L2 snapshot, this is read without taking _sync.
        /// </summary>
        private PriceUpdateL1 GetPriceL1Snapshot(PriceInfo priceInfo)
        {
            var priceSnapshot = priceInfo.GetSnapshotL1();
            if (priceSnapshot == null)
                return null;
            return new PriceUpdateL1(priceInfo.Symbol, priceSnapshot, SubscriptionDetails.Successful);
        }


        /// <summary>
        /// The keeper checks the status before it is stored. Storing through the indexer overwrites
        /// any earlier pending status for the same symbol, and the pusher is woken while the lock
        /// is still held.
        /// </summary>
        private void AddUpdateL1_Alt(PriceInfo priceInfo, ISubscriptionDetails status)
        {
            lock (_priceUpdatesL1)
            {
                _contentionResolver.CheckForSlotExceptions(priceInfo, status, ContentionType.L1Interest);

                _priceUpdatesL1[priceInfo] = status;

                _pricePusher.WakeUp();
            }
        }

        /// <summary>
        /// Same steps as AddUpdateL1_Alt, for the L2 pending set.
        /// </summary>
        private void AddUpdateL2_Alt(PriceInfo priceInfo, ISubscriptionDetails status)
        {
            lock (_priceUpdatesL2New)
            {
                _contentionResolver.CheckForSlotExceptions(priceInfo, status, ContentionType.L2Interest);

                _priceUpdatesL2New[priceInfo] = status;

                _pricePusher.WakeUp();
            }
        }

        /// <summary>
        /// This will replay the state of any currently updated fields (in the update) to the
        /// update event listeners.
        /// </summary>
        private void PushPriceUpdates(object sender, EventArgs e)
        {
            // Each pending set is copied and cleared inside its lock, so the collectors wait only
            // for that swap and never for the firing. The order is: fire L1, flush L1 handlers,
            // fire L2, flush L2 handlers, fire trades, flush trade handlers.
            Dictionary<PriceInfo, ISubscriptionDetails> priceUpdatesL1;
            lock (_priceUpdatesL1)
            {
                priceUpdatesL1 = new Dictionary<PriceInfo, ISubscriptionDetails>(_priceUpdatesL1);
                _priceUpdatesL1.Clear();
            }

            if (priceUpdatesL1.Count > 0)
            {
                foreach (var pair in priceUpdatesL1)
                {
                    try
                    {
                        var priceInfo = pair.Key;
                        priceInfo.FireL1Update(pair.Value);
                    }
                    catch (Exception ex)
                    {
                        // A failing symbol is logged on a thread-pool thread, and the rest of the
                        // batch still fires.
                        ThreadPool.QueueUserWorkItem(LogFailure, ex);
                    }
                }
            }

            List<PriceHandlerL1> tempHandlers = null;

            // Handlers are flushed from a copy, so a registration or removal during the flush does
            // not disturb the loop.
            lock (_handlersL1)
            {
                tempHandlers = new List<PriceHandlerL1>(_handlersL1);
            }

            foreach (var handler in tempHandlers)
            {
                try
                {
                    handler.Flush();
                }
                catch (Exception ex)
                {
                    ThreadPool.QueueUserWorkItem(LogFailure, ex);
                }
            }

            // The L2 handler copy is taken before the pending L2 set is swapped out.
            List<PriceHandlerL2> tempHandlersL2;
            lock (_handlersL2)
            {
                tempHandlersL2 = new List<PriceHandlerL2>(_handlersL2);
            }

            Dictionary<PriceInfo, ISubscriptionDetails> priceUpdatesL2;
            lock (_priceUpdatesL2New)
            {
                priceUpdatesL2 = new Dictionary<PriceInfo, ISubscriptionDetails>(_priceUpdatesL2New);
                _priceUpdatesL2New.Clear();
            }

            if (priceUpdatesL2.Count > 0)
            {
                foreach (var pair in priceUpdatesL2)
                {
                    try
                    {
                        var priceInfo = pair.Key;
                        priceInfo.FireL2Update(pair.Value);
                    }
                    catch (Exception ex)
                    {
                        ThreadPool.QueueUserWorkItem(LogFailure, ex);
                    }
                }
            }

            foreach (var handlerL2 in tempHandlersL2)
            {
                try
                {
                    handlerL2.Flush();
                }
                catch (Exception ex)
                {
                    ThreadPool.QueueUserWorkItem(LogFailure, ex);
                }
            }

            var tradeUpdatesTemp = new List<PriceInfo>();
            lock (_tradeUpdates)
            {
                // Duplicates were already excluded by OnTradeUpdate, so each symbol fires once per
                // push.
                tradeUpdatesTemp = new List<PriceInfo>(_tradeUpdates);
                _tradeUpdates.Clear();
            }

            if (tradeUpdatesTemp.Count > 0)
            {
                foreach (var priceInfo in tradeUpdatesTemp)
                    try
                    {
                        priceInfo.FireTradeUpdate();
                    }
                    catch (Exception ex)
                    {
                        ThreadPool.QueueUserWorkItem(LogFailure, ex);
                    }
            }

            List<TradeHandler> handlersTrades = null;
            lock (_tradeHandlers)
            {
                handlersTrades = new List<TradeHandler>(_tradeHandlers);
            }

            foreach (var handler in handlersTrades)
            {
                try
                {
                    handler.Flush();
                }
                catch (Exception ex)
                {
                    ThreadPool.QueueUserWorkItem(LogFailure, ex);
                }
            }
        }

        private void LogFailure(object status)
        {
            // Any state that is not an Exception is ignored.
            var ex = status as Exception;
            if (ex != null)
            {
                RemoteLogger.Instance.Log(AccountManager.Instance.Account,
                    "PriceProvider - Price update failed", MessageType.Error, GetType(), ex);
            }
        }

        /// <summary>
        /// Triggers a push without queuing any new update.
        /// </summary>
        public void ForceWakeUp()
        {
            _pricePusher.WakeUp();
        }

        /// <summary>
        /// Returns null when there is no trade snapshot. Otherwise the snapshot's trades are copied
        /// into a new TradeUpdate carrying the current subscription state.
        /// </summary>
        private TradeUpdate GetTradesSnapshot(PriceInfo priceInfo)
        {
            var tradesSnapshot = priceInfo.TradeData.GetSnapshot();
            if (tradesSnapshot == null)
                return null;

            var tradeDetails = new TradeUpdate(priceInfo.Symbol, priceInfo.TradeData.SubscriptionState);

            tradeDetails.Trades.AddRange(tradesSnapshot);
            return tradeDetails;
        }

        /// <summary>
        /// The trade collector. Duplicates are filtered with a linear List.Contains, and unlike the
        /// L1 and L2 collectors, the pusher is woken after the lock is released.
        /// </summary>
        public void OnTradeUpdate(PriceInfo info, ISubscriptionDetails status)
        {
            lock (_tradeUpdates)
            {
                _contentionResolver.CheckForSlotExceptions(info, status, ContentionType.TradeInterest);

                if (!_tradeUpdates.Contains(info))
                {
                    _tradeUpdates.Add(info);
                }
            }

            _pricePusher.WakeUp();
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted, so the finalizer path also stops the pusher and
        /// disposes every PriceInfo.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
                // Detaching before Stop means a tick racing with the shutdown no longer reaches
                // PushPriceUpdates.
                _pricePusher.PushPriceUpdates -= PushPriceUpdates;
                _pricePusher.Stop();
                // Each PriceInfo is disposed, but the entries are left in the dictionary.
                var priceInfoList = _prices;
                {
                    foreach (var priceInfo in priceInfoList.Values)
                    {
                        priceInfo.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Only reached if Dispose was never called, since Dispose suppresses finalization.
        /// </summary>
        ~PriceProvider()
        {
            Dispose(false);
        }

        #endregion
    }
}
