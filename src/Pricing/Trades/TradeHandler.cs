/*
 * Subscribes a caller to trade data for a set of symbols through the PriceProvider singleton and
 * delivers that data to a single callback in batches. The constructor registers the handler with
 * the provider. AddInterest and Rerequest queue any snapshot the provider returns and call
 * ForceWakeUp. OnTradeUpdate appends streamed updates, and Flush passes pending snapshots followed
 * by updates to the callback as one list. Dispose withdraws every interest and then unregisters
 * the handler.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.Pricing.Common.Interfaces;
using CALRIRIX.Business.Pricing.Trades.Interfaces;

namespace CALRIRIX.Business.Pricing.Trades
{
    public sealed class TradeHandler : IDisposable, ITradeHandler, IPriceHandler
    {
        readonly TradeUpdateDelegate    _callback      = null;
        bool                            _disposed      = false;
        /// <summary>
        /// Acts as a set of subscribed symbols, with key and value being the same string; it stops
        /// repeated Add or Remove calls for one symbol from reaching the provider twice.
        /// </summary>
        readonly Dictionary<string,string> _privateInterest = new Dictionary<string,string>();
 
        /// <summary>
        /// At most one pending snapshot per symbol, guarded by locking this dictionary and emptied
        /// by Flush.
        /// </summary>
        private readonly Dictionary<string, TradeUpdate> _snapshots = new Dictionary<string, TradeUpdate>();
        /// <summary>
        /// Flush replaces this list rather than clearing it, so each list handed to the callback is
        /// never reused.
        /// </summary>
        private List<TradeUpdate> _updates = new List<TradeUpdate>();

        public TradeHandler(TradeUpdateDelegate callback)
        {
            if (callback == null)
                throw new ArgumentNullException("callback");
            
            _callback = callback;

            // Register 
            PriceProvider.Instance.RegisterTradeHandler(this);
        }

        /// <summary>
        /// A symbol already held returns at once without contacting the provider; symbolSfx is
        /// passed only to the provider.
        /// </summary>
        public void AddInterest(string symbol, string symbolSfx)
        {
            if (_privateInterest.ContainsKey(symbol) == false)
                _privateInterest.Add(symbol, symbol);
            else
                return;

            // Pass to provider and cache snapshot
            TradeUpdate snapshot = PriceProvider.Instance.AddInterestTrades(this, symbol, symbolSfx);

            // Synchronise snapshot
            if (snapshot != null)
            {
                lock (_snapshots)
                {
                    // An already-pending snapshot for the symbol is kept, whereas Rerequest
                    // overwrites it.
                    if (_snapshots.ContainsKey(symbol) == false)
                    {
                        _snapshots.Add(symbol, snapshot);
                    }
                }
                
                PriceProvider.Instance.ForceWakeUp();
            }

        }

        public void RemoveInterest(string symbol)
        {
            if (_privateInterest.ContainsKey(symbol))
            {
                // Remove from buffer
                _privateInterest.Remove(symbol);

                // Pass to provider
                PriceProvider.Instance.RemoveInterestTrades(this, symbol);
            }

        }

        /// <summary>
        /// Only buffers the update; nothing reaches the callback until the next Flush.
        /// </summary>
        internal void OnTradeUpdate(TradeUpdate update)
        {
            _updates.Add(update);
        }

        /// <summary>
        /// With pending snapshots for A and B plus three updates, the callback receives one
        /// five-item list with the snapshots first; it runs while the snapshot lock is held, and it
        /// is not invoked at all when both buffers are empty.
        /// </summary>
        internal void Flush()
        {
            lock (_snapshots)
            {
                if (_updates.Count > 0 || _snapshots.Count > 0)
                {
                    List<TradeUpdate> updates = _updates;
                    _updates = new List<TradeUpdate>();

                    if (_snapshots.Count > 0)
                    {
                        updates.InsertRange(0, _snapshots.Values);
                        _snapshots.Clear();
                    }

                    // fire callback for updates
                    _callback(updates);
                }
            }
        }

		public bool HasInterest(string symbol)
        {
            return _privateInterest.ContainsKey(symbol);
        }

        /// <summary>
        /// Asks the provider to rerequest all expired slots; it passes neither this handler nor a
        /// symbol.
        /// </summary>
        public void NotifyOfNeedForRerequest()
        {
            PriceProvider.Instance.RerequestAllSlotExpired();
        }

        /// <summary>
        /// Ignored for symbols without interest; a returned snapshot replaces any pending one, so
        /// the newest wins.
        /// </summary>
        public void Rerequest(string symbol)
        {
            if (_privateInterest.ContainsKey(symbol))
            {
                TradeUpdate snapshot = PriceProvider.Instance.RerequestTrades(this, symbol);
                if (snapshot != null)
                {
                    lock (_snapshots)
                    {
                        _snapshots[symbol] = snapshot;
                    }

                    PriceProvider.Instance.ForceWakeUp();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag makes later calls do nothing; the disposing argument is not
        /// consulted, so the finalizer path makes the same provider calls.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (!_disposed)
            {
                _disposed = true;

                foreach (var privateInterest in _privateInterest)
                {
                    PriceProvider.Instance.RemoveInterestTrades(this, privateInterest.Key);
                }

                _privateInterest.Clear();

                PriceProvider.Instance.UnregisterTradeHandler(this);
            }
        }

        // Finalizer
        ~TradeHandler()
        {
            Dispose(false);
        }
   }
}
