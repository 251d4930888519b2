/*
 * Fans level-one price updates out to position entries by instrument EPIC. A single lazily built
 * instance owns a PriceHandlerL1 whose callback passes each batch to
 * PositionsController.DispatchCommand, which runs DispatchPrices. That method first locks the
 * subscriber map, copies the entries for each symbol and records the update as the latest
 * snapshot. It then writes bid, ask, closing price and NCR flag onto each copied entry outside the
 * lock. AddSubscriber and RemoveSubscriber keep the map and the handler's interests in step: the
 * first entry for an EPIC adds interest, the last one to leave removes it, and every new entry is
 * pushed the cached snapshot.
 */
namespace CALRIRIX.Business.Positions.Injectors
{
    using System;
    using System.Collections.Generic;
    using Decorators;
    using Pricing.L1;
    using GeneralFunctionLibrary.Extension;
    using GeneralFunctionLibrary;
    using System.Windows.Forms;

    public class PositionPricingInjector : IPositionInjector, IDisposable
    {
        /// <summary>
        /// Marked volatile, and checked again inside the lock, so concurrent first callers of
        /// Instance end up sharing one object.
        /// </summary>
        private static volatile PositionPricingInjector _instance;
        private static object _instanceLock = new object();

        public static PositionPricingInjector Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_instanceLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new PositionPricingInjector();
                        }
                    }
                }

                return _instance;
            }
        }

        #region Fields

        private PriceHandlerL1 _priceHandler;

        /// <summary>
        /// These are the fields requested from the price handler for every EPIC when SubcribeToL1
        /// adds interest.
        /// </summary>
        private readonly GeneralFunctionLibrary.Fid.FidTag[] _fields = new GeneralFunctionLibrary.Fid.FidTag[]
        {
            GeneralFunctionLibrary.Fid.FidTag.BBC1,
            GeneralFunctionLibrary.Fid.FidTag.BAC1,
            GeneralFunctionLibrary.Fid.FidTag.Close,
            GeneralFunctionLibrary.Fid.FidTag.NCR
        };

        //Secondary Cache for inbound prices
        private PriceUpdateCache _priceSnapShots;

        // Subscribers to injector events
        private Dictionary<string, PriceSubscriberCollection> _subscribers;

        #endregion

        #region Constructor

        private PositionPricingInjector()
        {
            _priceHandler = new PriceHandlerL1(this.DispatchPricesMainThread);
            _priceHandler.SetPulse(1000);

            _subscribers = new Dictionary<string, PriceSubscriberCollection>();

            _priceSnapShots = new PriceUpdateCache();
        }

        #endregion

        #region Process Price

        private void DispatchPricesMainThread(IEnumerable<PriceUpdateL1> prices)
        {
            PositionsController.DispatchCommand(DispatchPrices, prices);
        }

        private void DispatchPrices(IEnumerable<PriceUpdateL1> prices)
        {
            foreach (PriceUpdateL1 update in prices)
            {
                // Copied to an array under the lock, so entries can be added or removed while the
                // update loop below runs without the lock held.
                PricedPosKeeperEntry[] subscribers = null;

                lock (_subscribers)
                {
                    try
                    {
                        string epic = update.Symbol;

                        // An update with a null or empty symbol is neither routed nor cached.
                        if (!String.IsNullOrEmpty(epic))
                        {
                            if (_subscribers.ContainsKey(epic))
                            {
                                subscribers = _subscribers[epic].ToArray();
                            }

                            // The snapshot is stored even when no entry is subscribed, so a later
                            // AddSubscriber for this EPIC is served the latest price at once.
                            _priceSnapShots.Set(epic, update);
                        }
                    }
                    catch(Exception excp)
                    {
                        GeneralFunctionLibrary.Logger.Logger.LogError("Failed to find subscribers for price update. Probable price data issue " + excp.Message);
                    }
                }

                if (subscribers != null)
                {
                    foreach (PricedPosKeeperEntry pos in subscribers)
                    {
                        // A failure on one entry is logged and the loop moves on to the next
                        // entry, so one bad entry does not block the rest.
                        try
                        {
                            // Values that are zero or fail IsValidDouble are skipped so the last
                            // good value stays.
                            if (MathsHelper.IsValidDouble(update.L1.BestBid) && !MathsHelper.DoublesEqual(update.L1.BestBid, 0))
                                this.UpdatePrice(pos, "Bid", update.L1.BestBid.ToDecimal());

                            if (MathsHelper.IsValidDouble(update.L1.BestAsk) && !MathsHelper.DoublesEqual(update.L1.BestAsk, 0))
                                this.UpdatePrice(pos, "Ask", update.L1.BestAsk.ToDecimal());

                            if (MathsHelper.IsValidDouble(update.L1.ClosingPrice) && !MathsHelper.DoublesEqual(update.L1.ClosingPrice, 0))
                                this.UpdatePrice(pos, "ClosingPrice", update.L1.ClosingPrice.ToDecimal());

                            // Unlike the prices, the NCR flag gets no validity check; its numeric
                            // value is written whenever it differs from the stored one.
                            this.UpdateNCRFlag(pos, "NCRFlag", (int)update.L1.NonControlledRiskDealFlag);
                        }
                        catch(Exception excp)
                        {
                            GeneralFunctionLibrary.Logger.Logger.LogError("Failed to push price update to positions model " + excp.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the stored attribute first and writes only when MathsHelper.DecimalsEqual says the
        /// values differ, so an unchanged price causes no SetAttribute call.
        /// </summary>
        private void UpdatePrice(PricedPosKeeperEntry entry, string name, decimal val)
        {
            decimal stored = entry.GetAttribute<decimal>(name);

            if (!MathsHelper.DecimalsEqual(stored, val))
            {
                entry.SetAttribute<decimal>(name, val);
            }
        }

        private void UpdateNCRFlag(PricedPosKeeperEntry entry, string name, int ncr)
        {
            int stored = entry.GetAttribute<int>(name);

            if (stored != ncr)
            {
                entry.SetAttribute<int>(name, ncr);
            }
        }

        #endregion

        #region IPositionInjector

        /// <summary>
        /// An entry with a null or empty EPIC is logged and ignored. Adding the same entry a second
        /// time only logs at debug level.
        /// </summary>
        public void AddSubscriber(PricedPosKeeperEntry sub)
        {
            lock (_subscribers)
            {
                if (String.IsNullOrEmpty(sub.EPIC))
                {
                    GeneralFunctionLibrary.Logger.Logger.LogError("Attempted to subscribe with an invalid EPIC. Possible position data issue");

                    return;
                }
                
                PriceSubscriberCollection subscribersForEpic = null;

                _subscribers.TryGetValue(sub.EPIC, out subscribersForEpic);

                if (subscribersForEpic == null)
                {
                    subscribersForEpic = new PriceSubscriberCollection();
                    subscribersForEpic.Add(sub);

                    this._subscribers.Add(sub.EPIC, subscribersForEpic);

                    // The cached price is pushed before interest is registered, so the entry gets
                    // a price without waiting for the feed.
                    this.PushCachedPrice(sub.EPIC);

                    this.SubcribeToL1(sub.EPIC);
                }
                else
                {
                    if (!subscribersForEpic.Contains(sub))
                    {
                        subscribersForEpic.Add(sub);

                        this.PushCachedPrice(sub.EPIC);
                    }
                    else
                    {
                        GeneralFunctionLibrary.Logger.Logger.LogDebug("Attempted to add duplicate subscriber to positions pricing injector");
                    }
                }
            }
        }

        /// <summary>
        /// Runs DispatchPrices directly on the caller's thread rather than through
        /// PositionsController. AddSubscriber calls it while holding the _subscribers lock; the
        /// nested lock in DispatchPrices succeeds because a monitor can be re-entered by the thread
        /// that owns it. Every entry for the EPIC receives the snapshot, not just the new one, but
        /// UpdatePrice leaves unchanged prices untouched.
        /// </summary>
        public void PushCachedPrice(string epic)
        {
            PriceUpdateL1 lastSnapShot = this._priceSnapShots.Get(epic);

            if (lastSnapShot != null)
                this.DispatchPrices(new[] { lastSnapShot });
        }

        /// <summary>
        /// The cached snapshot for the EPIC is kept when its last entry leaves, so a later first
        /// subscriber is pushed that older price.
        /// </summary>
        public void RemoveSubscriber(PricedPosKeeperEntry sub)
        {
            lock (this._subscribers)
            {
                if (String.IsNullOrEmpty(sub.EPIC))
                {
                    GeneralFunctionLibrary.Logger.Logger.LogError("Attempted to unsubscribe with an invalid EPIC. Possible position data issue");

                    return;
                }

                PriceSubscriberCollection subscribersForEpic = null;

                _subscribers.TryGetValue(sub.EPIC, out subscribersForEpic);

                if (subscribersForEpic != null)
                {
                    subscribersForEpic.Remove(sub);

                    if (subscribersForEpic.Count == 0)
                    {
                        _subscribers.Remove(sub.EPIC);

                        // Removes the price handler interest that SubcribeToL1 added for this
                        // EPIC.
                        this.UnsubscribeFromL2(sub.EPIC);
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        private void SubcribeToL1(string epic)
        {
            InstrumentDefinitionClass instr;
            // If the instrument is not in InstrumentDefinitionService's cache, no interest is
            // added for this EPIC.
            if (InstrumentDefinitionService.Instance.TryGetInstrumentFromCache(epic, out instr))
            {
                this._priceHandler.AddInterest(epic, instr.SymbolSfx, _fields);
            }
        }

        private void UnsubscribeFromL2(string epic)
        {
            this._priceHandler.RemoveInterest(epic);
        }

        #endregion

        #region Cache Objects

        private class PriceSubscriberCollection : List<PricedPosKeeperEntry>
        { }

        /// <summary>
        /// Keeps only the most recent update per EPIC: Set replaces any existing value, and Get
        /// returns null for an unknown EPIC.
        /// </summary>
        private class PriceUpdateCache : Dictionary<string, PriceUpdateL1>
        {
            public PriceUpdateL1 Get(string epic)
            {
                if (this.ContainsKey(epic))
                    return this[epic];

                return null;
            }

            public void Set(string epic, PriceUpdateL1 update)
            {
                if (this.ContainsKey(epic))
                {
                    this.Remove(epic);
                }

                this.Add(epic, update);
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Removes the handler interest for every subscribed EPIC and empties the map; the price
        /// snapshots and the static instance are left as they are.
        /// </summary>
        public void Dispose()
        {
            lock (this._subscribers)
            {
                foreach (var subscriber in this._subscribers)
                {
                    UnsubscribeFromL2(subscriber.Key);
                }
                
                this._subscribers.Clear();
            }
        }

        #endregion
    }
}
