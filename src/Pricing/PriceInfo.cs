/*
 * Keeps one symbol's level 1, level 2 and trades subscriptions alive while anyone wants them. Each
 * Subscribe call raises that level's counter, and only the step from 0 to 1 creates and subscribes
 * the level object. Each Unsubscribe lowers it, and only reaching zero detaches and disposes the
 * object. Status reports from every level pass through Report, which records the latest
 * SubscriptionDetails and calls that level's stored callback. Counter and field changes happen
 * under _sync, while the level objects' Subscribe and Dispose run after the lock is released.
 */
using System;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.Pricing.L1;
using CALRIRIX.Business.Pricing.L1.Tier;
using CALRIRIX.Business.Pricing.Level2;
using CALRIRIX.Business.Pricing.Trades;
using CALRIRIX.GeneralFunctionLibrary.Delegates;

namespace CALRIRIX.Business.Pricing
{
    /// <summary>
    /// The price state of one symbol for PriceProvider: a level 1, level 2 and trades subscription,
    /// each made on the first interest and dropped with the last (the reference counters). Status
    /// changes go to the callback given at subscription; FireL1Update / FireL2Update /
    /// FireTradeUpdate then hand the data to the handlers attached to the events.
    /// </summary>
    public sealed class PriceInfo : IPriceInfo, IDisposable
    {
        public delegate void UpdateL1(PriceUpdateL1 update);
        public delegate void UpdateL2(PriceUpdateL2 update);
        public delegate void TradingUpdate(TradeUpdate update);

        private readonly object _sync = new object();
        private readonly string _symbol;
        private readonly string _symbolSfx;
        private readonly IPriceInSizeService _priceInSizeService;
        private PricingLevel1 _level1;
        private PricingLevel2 _level2;
        private TradeData _tradeData;
        /// <summary>
        /// Each level keeps one callback, the one passed by its latest Subscribe call; an earlier
        /// caller's callback is replaced. It is cleared when that level's count reaches zero.
        /// </summary>
        private TwoParamsDelegate<PriceInfo, ISubscriptionDetails> _callbackL1;
        private TwoParamsDelegate<PriceInfo, ISubscriptionDetails> _callbackL2;
        private TwoParamsDelegate<PriceInfo, ISubscriptionDetails> _callbackTrades;
        /// <summary>
        /// Set by Dispose; afterwards Subscribe calls still raise the counters but create no level
        /// object.
        /// </summary>
        private bool _disposed;

        public PriceInfo(string symbol, string symbolSfx, IPriceInSizeService priceInSizeService)
        {
            _symbol = symbol;
            _symbolSfx = symbolSfx;
            _priceInSizeService = priceInSizeService;
            // Stays InProgress until some level reports a status through Report.
            SubscriptionDetails = Common.SubscriptionDetails.InProgress;
        }

        public event UpdateL1 UpdateEvent;
        public event UpdateL2 UpdateEvent_Level2;
        public event TradingUpdate TradeUpdateEvent;

        public string Symbol
        {
            get { return _symbol; }
        }

        public string SymbolSfx
        {
            get { return _symbolSfx; }
        }

        public IPriceDataL1 L1
        {
            get { return _level1?.L1; }
        }

        public IPriceDataL2 L2
        {
            get { return _level2?.L2; }
        }

        public TradeData TradeData
        {
            get { return _tradeData; }
        }

        /// <summary>
        /// These can be set from outside, but the Subscribe and Unsubscribe methods change them
        /// only under _sync.
        /// </summary>
        public int ReferenceCounterL1 { get; set; }
        public int ReferenceCounterL2 { get; set; }
        public int ReferenceCounterTrades { get; set; }

        /// <summary>
        /// The state of the latest status reported by any level.
        /// </summary>
        public SubscriptionDetails SubscriptionDetails { get; set; }

        #region Level 1

        /// <summary>
        /// Counts one more level 1 interest; the first one subscribes.
        /// </summary>
        public void SubscribeLevel1(TwoParamsDelegate<PriceInfo, ISubscriptionDetails> callback)
        {
            PricingLevel1 subscribe = null;
            lock (_sync)
            {
                _callbackL1 = callback;
                // Post-increment: the test sees the old count, so of three calls (counts 0, 1, 2)
                // only the first builds a PricingLevel1.
                if (ReferenceCounterL1++ == 0 && !_disposed)
                {
                    subscribe = _level1 = new PricingLevel1(_symbol, _symbolSfx, _priceInSizeService);
                    _level1.UpdateEvent += OnStatusL1;
                }
            }

            // Runs after the lock is released, so _sync is not held while the level subscribes or
            // raises a status into OnStatusL1.
            subscribe?.Subscribe();
        }

        /// <summary>
        /// Counts one level 1 interest less; the last one unsubscribes. Returns the interests left.
        /// </summary>
        public int UnsubscribeLevel1(TwoParamsDelegate<PriceInfo, ISubscriptionDetails> callback)
        {
            PricingLevel1 release = null;
            int left;
            lock (_sync)
            {
                // The count never goes below zero: unsubscribing with no interest leaves it at 0
                // and returns 0.
                if (ReferenceCounterL1 > 0)
                    ReferenceCounterL1--;
                left = ReferenceCounterL1;
                // The handler is detached and the field cleared inside the lock, so a status
                // raised later by the released level no longer reaches Report. Dispose runs after
                // the lock.
                if (left == 0 && _level1 != null)
                {
                    release = _level1;
                    release.UpdateEvent -= OnStatusL1;
                    _level1 = null;
                    _callbackL1 = null;
                }
            }

            release?.Dispose();
            return left;
        }

        /// <summary>
        /// Subscribes level 1 again under a new request, keeping the counts.
        /// </summary>
        public void ReSubscribeLevel1()
        {
            // Does nothing while level 1 has no interest, and no counter changes.
            _level1?.Subscribe();
        }

        public PriceDataL1 GetSnapshotL1()
        {
            return _level1?.GetSnapshot();
        }

        public void FireL1Update(ISubscriptionDetails status)
        {
            // The field is read once into a local, so an unsubscribe on another thread between the
            // check and the call cannot leave a null here.
            var level1 = _level1;
            if (level1 != null)
                UpdateEvent?.Invoke(level1.GetUpdate(status));
        }

        private void OnStatusL1(ISubscriptionDetails status)
        {
            Report(status, _callbackL1);
        }

        #endregion

        #region Level 2

        public void SubscribeLevel2(TwoParamsDelegate<PriceInfo, ISubscriptionDetails> callback)
        {
            PricingLevel2 subscribe = null;
            lock (_sync)
            {
                _callbackL2 = callback;
                // Same counting as level 1, but PricingLevel2 is built without the price-in-size
                // service.
                if (ReferenceCounterL2++ == 0 && !_disposed)
                {
                    subscribe = _level2 = new PricingLevel2(_symbol, _symbolSfx);
                    _level2.UpdateEvent += OnStatusL2;
                }
            }

            subscribe?.Subscribe();
        }

        public int UnsubscribeLevel2(TwoParamsDelegate<PriceInfo, ISubscriptionDetails> callback)
        {
            PricingLevel2 release = null;
            int left;
            lock (_sync)
            {
                if (ReferenceCounterL2 > 0)
                    ReferenceCounterL2--;
                left = ReferenceCounterL2;
                // Reaching zero releases level 2 exactly as for level 1.
                if (left == 0 && _level2 != null)
                {
                    release = _level2;
                    release.UpdateEvent -= OnStatusL2;
                    _level2 = null;
                    _callbackL2 = null;
                }
            }

            release?.Dispose();
            return left;
        }

        public void ReSubscribeLevel2()
        {
            _level2?.Subscribe();
        }

        public PriceDataL2 GetSnapshotL2()
        {
            return _level2?.GetSnapshot();
        }

        public void FireL2Update(ISubscriptionDetails status)
        {
            var level2 = _level2;
            // Nothing is raised, and no update is built, while level 2 has no interest.
            if (level2 != null)
                UpdateEvent_Level2?.Invoke(level2.GetUpdate(status));
        }

        private void OnStatusL2(ISubscriptionDetails status)
        {
            Report(status, _callbackL2);
        }

        #endregion

        #region Trades

        public void SubscribeTrades(TwoParamsDelegate<PriceInfo, ISubscriptionDetails> callback)
        {
            TradeData subscribe = null;
            lock (_sync)
            {
                _callbackTrades = callback;
                // Trades follow the same rule: only the first interest creates and subscribes
                // TradeData.
                if (ReferenceCounterTrades++ == 0 && !_disposed)
                {
                    subscribe = _tradeData = new TradeData(_symbol, _symbolSfx);
                    _tradeData.UpdateEvent += OnStatusTrades;
                }
            }

            subscribe?.Subscribe();
        }

        public int UnsubscribeTrades(TwoParamsDelegate<PriceInfo, ISubscriptionDetails> callback)
        {
            TradeData release = null;
            int left;
            lock (_sync)
            {
                if (ReferenceCounterTrades > 0)
                    ReferenceCounterTrades--;
                left = ReferenceCounterTrades;
                if (left == 0 && _tradeData != null)
                {
                    release = _tradeData;
                    release.UpdateEvent -= OnStatusTrades;
                    _tradeData = null;
                    _callbackTrades = null;
                }
            }

            release?.Dispose();
            return left;
        }

        public void ReSubscribeTrades()
        {
            _tradeData?.Subscribe();
        }

        public void FireTradeUpdate()
        {
            var tradeData = _tradeData;
            if (tradeData != null)
                TradeUpdateEvent?.Invoke(tradeData.GetUpdateandClearUpdateCache());
        }

        private void OnStatusTrades(ISubscriptionDetails status)
        {
            Report(status, _callbackTrades);
        }

        #endregion

        private void Report(ISubscriptionDetails status, TwoParamsDelegate<PriceInfo, ISubscriptionDetails> callback)
        {
            // Only a concrete SubscriptionDetails is stored; other ISubscriptionDetails values
            // still reach the callback but leave the property unchanged. Whichever level reports
            // last wins: a level 2 status arriving after a level 1 one replaces it.
            if (status is SubscriptionDetails details)
                SubscriptionDetails = details;

            // A level whose count has reached zero has no callback, so its status is only
            // recorded.
            callback?.Invoke(this, status);
        }

        public void Dispose()
        {
            PricingLevel1 level1;
            PricingLevel2 level2;
            TradeData tradeData;
            lock (_sync)
            {
                // A second Dispose returns at once.
                if (_disposed)
                    return;
                _disposed = true;

                level1 = _level1;
                level2 = _level2;
                tradeData = _tradeData;
                _level1 = null;
                _level2 = null;
                _tradeData = null;
                // Zeroed so that a later Unsubscribe call finds no interest and returns 0 without
                // touching a level.
                ReferenceCounterL1 = ReferenceCounterL2 = ReferenceCounterTrades = 0;
            }

            // Each handler is detached before Dispose, so statuses raised while disposing do not
            // reach Report or the callbacks.
            if (level1 != null)
            {
                level1.UpdateEvent -= OnStatusL1;
                level1.Dispose();
            }

            if (level2 != null)
            {
                level2.UpdateEvent -= OnStatusL2;
                level2.Dispose();
            }

            if (tradeData != null)
            {
                tradeData.UpdateEvent -= OnStatusTrades;
                tradeData.Dispose();
            }
        }
    }
}
