using CALRIRIX.Business.Pricing.Common.Interfaces;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fid;
using System;
using System.Collections.Generic;
using System.Threading;

namespace CALRIRIX.Business.Pricing.L1
{
    /// <summary>
    /// Simple implementation of IPriceHandlerL1.  This class of IPriceHandler was designed to facilitate 
    /// consumption of level 1 prices, which means that this consumer just want to know the inside market.
    /// <para>The general usage is pretty simple... create an instance of this class by passing a callback delegate
    /// to receive the updates, call AddInterest() to begin receiving updates, and process the updates in the callback.
    /// The levels of pricing: Level 0 is end-of-day pricing and only one price update per day.
    /// Level 1 is the inside market and updates occur only when the inside market changes, which is often.
    /// Level 2 is full depth of book meaning the bid and ask arrays.
    /// Level 3 is anonymous CALRIRIX market maker box: unaggregated book, no mpid's, no agg volume, includes some of level 1.
    /// NBBO is only applicable to Nasdaq and means National Best Bid and Offer, which is the inside of each market participant, which looks like a multi-dimentional order book.
    /// Note, this class caches the updates and snapshots and delivers them to the delegate in batches.
    /// </para>
    /// </summary>
    public class PriceHandlerL1 : IDisposable, IPriceHandlerL1, IPriceHandler
    {
        /// <summary>
        /// Shared by all instances. It is raised in the constructor and lowered only on an explicit
        /// Dispose, never by the finalizer.
        /// </summary>
        private static int _refcount = 0;

        /// <summary>
        /// The callback which gets invoked when price updates are available.
        /// </summary>
        private L1PriceUpdateDelegate _callback;

        /// <summary>
        /// Dictionary which keeps track of the instruments that this client is interested in.
        /// </summary>
        private readonly Dictionary<String, List<FidTag>> _privateInterest = new Dictionary<String, List<FidTag>>();

        /// <summary>
        /// Dictionary of snapshots.
        /// </summary>
        private Dictionary<String, PriceUpdateL1> _snapshots = new Dictionary<String, PriceUpdateL1>();

        /// <summary>
        /// Pulse time value to periodically emit updates. TimeSpan.Zero means no pulse time.
        /// </summary>
        private TimeSpan pulseTime = TimeSpan.Zero;

        /// <summary>
        /// The time the last update was sent to the client.
        /// </summary>
        private DateTime lastUpdateTime = DateTime.MinValue;

        /// <summary>
        /// Timer to emit updates if no update has been requested recently.
        /// </summary>
        private Timer pulseTimer = null;

        /// <summary>
        /// Lock object to synchronize access to the pulseTimer.
        /// </summary>
        private object pulseTimerLock = new object();

        /// <summary>
        /// Dictionary of updates.
        /// </summary>
        private Dictionary<String, PriceUpdateL1> _updates = new Dictionary<String, PriceUpdateL1>();

        /// <summary>
        /// Standard constructor; interest in instruments is added later.
        /// </summary>
        /// <param name="callback">The callback to be invoked when the requested instruments get any price updates.</param>
        public PriceHandlerL1(L1PriceUpdateDelegate callback)
        {
            // Rejected here because SendUpdates is the only way batches reach the client.
            if (callback == null)
                throw new ArgumentNullException("callback");

            _callback = callback;

            // The handler is registered with the provider before any interest is added, so the
            // provider knows the handler when AddInterest runs.
            PriceProvider.Instance.RegisterHandlerL1(this);
            _refcount++;
        }

        /// <summary>
        /// Standard constructor to get updates for just one instrument and expresses interest in that instrument.
        /// </summary>
        /// <param name="callback">The callback to be invoked when the requested instrument gets any price updates.</param>
        /// <param name="symbol">The symbol of the instrument we want to get price updates for.</param>
        /// <param name="symbolSfx">The symbol suffix of the instrument we want to get price updates for.</param>
        public PriceHandlerL1(L1PriceUpdateDelegate callback, String symbol, String symbolSfx)
            : this(callback)
        {
            AddInterest(symbol, symbolSfx);
        }

        /// <summary>
        /// Standard constructor to get updates for just one instrument and expresses interest in that instrument.
        /// </summary>
        /// <param name="callback">The callback to be invoked when the requested instrument gets any price updates.</param>
        /// <param name="instrumentDefinition">The <see cref="InstrumentDefinitionClass"/> representing the symbol and symbol suffix of the instrument you are interested in.</param>
        public PriceHandlerL1(L1PriceUpdateDelegate callback, InstrumentDefinitionClass instrumentDefinition) 
            : this(callback, instrumentDefinition.Symbol, instrumentDefinition.SymbolSfx)
        { }
   
        /// <summary>
        /// Standard constructor to get updates for just one instrument and expresses interest in that instrument.
        /// </summary>
        /// <param name="callback">The callback to be invoked when the requested instrument gets any price updates.</param>
        /// <param name="symbol">The symbol of the instrument we want to get price updates for.</param>
        /// <param name="symbolSfx">The symbol suffix of the instrument we want to get price updates for.</param>
        /// <param name="fields">FIDs of the contents of the requested data.</param>
        public PriceHandlerL1(L1PriceUpdateDelegate callback, String symbol, String symbolSfx, FidTag[] fields)
            : this(callback)
        {
            AddInterest(symbol, symbolSfx, fields);
        }

        /// <summary>
        /// Standard constructor to get updates for just one instrument and expresses interest in that instrument.
        /// </summary>
        /// <param name="callback">The callback to be invoked when the requested instrument gets any price updates.</param>
        /// <param name="instrumentDefinition">The <see cref="InstrumentDefinitionClass"/> representing the symbol and symbol suffix of the instrument you are interested in.</param>
        /// <param name="fields">FIDs of the contents of the requested data.</param>
        public PriceHandlerL1(L1PriceUpdateDelegate callback, InstrumentDefinitionClass instrumentDefinition, FidTag[] fields)
            : this(callback, instrumentDefinition.Symbol, instrumentDefinition.SymbolSfx, fields)
        { }
        
        /// <summary>
        /// Allows the traders to indicate interest in a particular stock and it's security type, for all fields.
        /// Once you register an interest, any updates to that instrument will be delivered to the callback of this handler.
        /// </summary>
        /// <param name="symbol">Stock symbol.</param>
        /// <param name="symbolSfx">Stock symbol suffix.</param>
        /// <returns>A snapshot of the instrument queried.</returns>
        public PriceUpdateL1 AddInterest(String symbol, String symbolSfx)
        {
            // Enum.GetValues returns a typed array, so the cast holds. Each call picks up every
            // FidTag value.
            return AddInterest(symbol, symbolSfx, (FidTag[])Enum.GetValues(typeof(FidTag)));
        }

        /// <summary>
        /// Allows the traders to indicate interest in a particular stock and it's security type.
        /// Once you register an interest, any updates to that instrument will be delivered to the callback of this handler.
        /// </summary>
        /// <param name="symbol">Stock symbol.</param>
        /// <param name="symbolSfx">Stock symbol suffix.</param>
        /// <param name="fields">FIDs of the contents of the requested data.</param>
        /// <returns>A snapshot of the instrument queried.</returns>
        public PriceUpdateL1 AddInterest(String symbol, String symbolSfx, FidTag[] fields)
        {
            // add instrument and fields of interest to the private interest table
            AddPrivateInterest(symbol, fields);

            // process the interest table for this provider
            PriceUpdateL1 snapshot = PriceProvider.Instance.AddInterestL1(this, symbol, symbolSfx);
            if (snapshot != null)
            {
                // Keyed by symbol only, without the suffix, so a later snapshot for the same
                // symbol replaces one not yet flushed.
                lock (_snapshots)
                {
                    _snapshots[symbol] = snapshot;
                }

                PriceProvider.Instance.ForceWakeUp();
            }

            // May be null. The private interest recorded above stays in place either way.
            return snapshot;
        }

        /// <summary>
        /// Clear the snapshot of the destroyed object.
        /// </summary>
        /// <param name="Snapshot">The snapshot to be cleared.</param>
        public void ClearSnapshot(IPriceUpdateL1 Snapshot)
        {
            if (Snapshot != null)
            {
                lock (_snapshots)
                {
                    _snapshots.Remove(Snapshot.Symbol);
                }
            }
        }

        /// <summary>
        /// Request a new snapshot because the current one has expired.
        /// </summary>
        public void NotifyOfNeedForRerequest()
        {
            PriceProvider.Instance.RerequestAllSlotExpired();
        }

        /// <summary>
        /// Rerequest the given symbol from the CALRIRIX pricing system.
        /// </summary>
        /// <param name="symbol">The symbol to be rerequested.</param>
        public void Rerequest(String symbol)
        {
            // Symbols this handler never asked for are ignored.
            if (_privateInterest.ContainsKey(symbol))
            {
                PriceUpdateL1 update = PriceProvider.Instance.RerequestL1(this, symbol);
                if (update != null)
                {
                    lock (_snapshots)
                    {
                        _snapshots[symbol] = update;
                    }
                    PriceProvider.Instance.ForceWakeUp();
                }
            }
        }

        /// <summary>
        /// Remove interest for an instrument.
        /// </summary>
        /// <param name="symbol">The symbol to remove interest for.</param>
        public void RemoveInterest(String symbol)
        {
            FidTag[] fields = null;
            bool result; 
            lock (_privateInterest)
            {
                result = _privateInterest.ContainsKey(symbol);
                if (result)
                    fields = _privateInterest[symbol].ToArray();
            }
            if (result)
            {
                RemovePrivateInterest(symbol);
                PriceProvider.Instance.RemoveInterestL1(this, symbol, fields);
            }
        }

        /// <summary>
        /// Remove interest for an instrument for a field.
        /// </summary>
        /// <param name="symbol">The symbol to remove interest for.</param>
        /// <param name="fields">FIDs of the contents of the requested data.</param>
        public void RemoveInterest(String symbol, FidTag[] fields)
        {
            RemovePrivateInterest(symbol, fields);
            // This handler is passed only when the symbol has no fields left. While other fields
            // remain, null goes in its place.
            PriceProvider.Instance.RemoveInterestL1(_privateInterest.ContainsKey(symbol) ? null : this, symbol, fields);
        }

        /// <summary>
        /// Add private interest for a symbol with fields.
        /// </summary>
        /// <param name="symbol">The symbol to add interest for.</param>
        /// <param name="fields">FIDs of the contents of the requested data.</param>
        private void AddPrivateInterest(String symbol, FidTag[] fields)
        {
            // A timeout of -1 waits indefinitely. Every change to _privateInterest goes through
            // this writer lock.
            _InterestLock.AcquireWriterLock(-1);
            try
            {
                List<FidTag> interest;
                if (_privateInterest.TryGetValue(symbol, out interest))
                {
                    // Merges without duplicates. Fields already held keep their place, and new
                    // ones are appended.
                    foreach (FidTag field in fields)
                        if (!interest.Contains(field))
                            interest.Add(field);
                }
                else
                {
                    interest = new List<FidTag>(fields);
                    _privateInterest.Add(symbol, interest);
                }
            }
            finally
            {
                _InterestLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Remove private interest from a given symbol.
        /// </summary>
        /// <param name="symbol">The symbol to remove interest from.</param>
        private void RemovePrivateInterest(String symbol)
        {
            _InterestLock.AcquireWriterLock(-1);
            try
            {
                _privateInterest.Remove(symbol);
            }
            finally
            {
                _InterestLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Remove private interest from a symbol for a field.
        /// </summary>
        /// <param name="symbol">The symbol to remove interest from.</param>
        /// <param name="fields">FIDs to remove.</param>
        private void RemovePrivateInterest(String symbol, FidTag[] fields)
        {
            _InterestLock.AcquireWriterLock(-1);
            try
            {
                List<FidTag> interest;
                if (_privateInterest.TryGetValue(symbol, out interest))
                {
                    foreach (FidTag field in fields)
                        interest.Remove(field);

                    // Removing the last field drops the symbol. After that HasInterest returns
                    // false and Rerequest ignores it.
                    if (interest.Count == 0)
                        _privateInterest.Remove(symbol);
                }
            }
            finally
            {
                _InterestLock.ReleaseWriterLock();
            }
        }
        
        /// <summary>
        /// Clear all private interest.
        /// </summary>
        private void ClearPrivateInterest()
        {
            _InterestLock.AcquireWriterLock(-1);

            try
            {
                // Each entry is withdrawn from the provider while the writer lock is held, and the
                // table is emptied afterwards.
                foreach (KeyValuePair<String, List<FidTag>> pair in _privateInterest)
                    PriceProvider.Instance.RemoveInterestL1(this, pair.Key, pair.Value.ToArray());

                _privateInterest.Clear();
            }
            finally
            {
                _InterestLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Check if the handler has interest in a particular symbol.
        /// </summary>
        /// <param name="symbol">The symbol to check interest in.</param>
        /// <returns>True if interest exists.</returns>
        public bool HasInterest(String symbol)
        {
            _InterestLock.AcquireReaderLock(-1);

            try
            {
                return _privateInterest.ContainsKey(symbol);
            }
            finally
            {
                _InterestLock.ReleaseReaderLock();
            }
        }

        /// <summary>
        /// Send update to client.
        /// </summary>
        /// <param name="updates">A list of updates to be sent to the client.</param>
        protected void SendUpdates(List<PriceUpdateL1> updates)
        {
            // A local copy is taken so that SetCallback(null) or Dispose between the check and the
            // call cannot cause a null invocation.
            var callback = _callback;
            if (callback != null)
            {
                callback(updates);
            }
        }

        /// <summary>
        /// Handle a single update for a symbol.
        /// </summary>
        /// <param name="Update">The update to be handled.</param>
        internal void OnUpdateL1(PriceUpdateL1 Update)
        {
            // Only the newest unsent update per symbol is kept. If two updates for one symbol
            // arrive between flushes, only the second is delivered.
            _updates[Update.Symbol] = Update;
        }
        
        /// <summary>
        /// Pulse timer handler.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        private void pulseTimer_Tick(Object sender)
        {
            // Waits up to 10000 ms. If the lock is not obtained, this tick does nothing.
            using (TimedAccessLock<object> l = new TimedAccessLock<object>(pulseTimerLock, 10000))
            {
                if (l.LockSuccessful)
                {
                    // The timer is stopped so it does not fire again until Flush re-arms it.
                    pulseTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    PriceProvider.Instance.ForceWakeUp();
                }
            }
        }

        /// <summary>
        /// Flush pending updates or snapshots. This means send them to the client.
        /// </summary>
        internal void Flush()
        {
            // With nothing pending, lastUpdateTime is left unchanged and no timer is armed.
            if (_snapshots.Count == 0 && _updates.Count == 0)
                return;

            if (pulseTime == TimeSpan.Zero) // no pulse time? then just flush them all immediately.
            {
                DoFlush();
            }
            else
            {
                // The first send is never held back, whatever the pulse.
                if (lastUpdateTime == DateTime.MinValue) // first time send out.
                {
                    DoFlush();
                    lastUpdateTime = DateTime.Now;
                }
                else
                {
                    // Example: with a 500 ms pulse and a send 300 ms ago, ts is 300 ms, so the
                    // batch is held.
                    TimeSpan ts = DateTime.Now - lastUpdateTime;
                    if (ts >= pulseTime) // we have passed the time to send out updates
                    {
                        DoFlush();
                        lastUpdateTime = DateTime.Now;
                    }
                    else // we havent passed the desired time, so don't send out updates.
                    {
                        using (TimedAccessLock<object> l = new TimedAccessLock<object>(pulseTimerLock, 10000))
                        {
                            if (l.LockSuccessful)
                            {
                                if (pulseTimer != null)
                                {
                                    // A one-shot delay of 1100 ms, regardless of pulseTime. Each
                                    // held Flush restarts it, which pushes the tick further out.
                                    pulseTimer.Change(1100, Timeout.Infinite);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Do the actual flush, aka the actual sending out of updates to the client.
        /// </summary>
        private void DoFlush()
        {
            List<PriceUpdateL1> flushUpdates = null;

            if (_snapshots.Count > 0)
            {
                // The snapshots are copied and cleared under the dictionary's lock, so the batch is
                // not affected by entries added later, and a snapshot added meanwhile is not lost.
                Dictionary<String, PriceUpdateL1> oldSnapshots;
                lock (_snapshots)
                {
                    oldSnapshots = new Dictionary<String, PriceUpdateL1>(_snapshots);
                    _snapshots.Clear();
                }

                // Snapshots are placed ahead of updates in the batch.
                if (flushUpdates == null)
                    flushUpdates = new List<PriceUpdateL1>(oldSnapshots.Values);
                else
                    flushUpdates.AddRange(oldSnapshots.Values);
            }

            if (_updates.Count > 0) // check because another thread may have purged the collection earlier
            {
                Dictionary<String, PriceUpdateL1> oldUpdates = _updates;
                _updates = new Dictionary<String, PriceUpdateL1>();

                if (flushUpdates == null)
                    flushUpdates = new List<PriceUpdateL1>(oldUpdates.Values);
                else
                    flushUpdates.AddRange(oldUpdates.Values);
            }

            if (flushUpdates != null)
            {
                // One list holds the snapshots and then the updates. The same symbol can appear in
                // both.
                SendUpdates(flushUpdates);
            }
        }

        /// <summary>
        /// Dispose the resources of this instrument.
        /// </summary>
        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #region Protected Dispose
        private bool _disposed = false;
		private readonly ReaderWriterLock _InterestLock = new ReaderWriterLock();

        /// <summary>
        /// Dispose the resources of this instrument.
        /// </summary>
        /// <param name="disposing">true to get rid of managed resources.</param>
        private void Dispose(bool disposing)
        {
            // Only the disposing path sets _disposed. The finalizer path only disposes the timer.
            if (!_disposed)
            {
                if (pulseTimer != null)
                {
                    pulseTimer.Dispose();
                }
                if (disposing)
                {
                    // Provider interest is withdrawn while the handler is still registered, before
                    // it is unregistered.
                    ClearPrivateInterest();
                    PriceProvider.Instance.UnregisterHandlerL1(this);

                    // Any later Flush reaches SendUpdates with a null callback and delivers
                    // nothing.
                    _callback = null;

                    _refcount--;
                    // get rid of managed resources
                    if (_privateInterest != null)
                        _privateInterest.Clear();
                    // Items that were never delivered are disposed before the dictionaries are
                    // cleared.
                    DisposePriceUpdates(_updates);
                    DisposePriceUpdates(_snapshots);
                    if (_snapshots != null)
                        _snapshots.Clear();
                    if (_updates != null)
                        _updates.Clear();

                    _disposed = true;
                }
            }
        }

        /// <summary>
        /// A null dictionary is tolerated.
        /// </summary>
        private void DisposePriceUpdates(Dictionary<String, PriceUpdateL1> updates)
        {
            if (updates == null)
                return;
            foreach (PriceUpdateL1 update in updates.Values)
            {
                update.Dispose();
            }
        }
        #endregion
        /// <summary>
        /// Dispose Finalizer.
        /// </summary>
        ~PriceHandlerL1()
        {
            Dispose(false);
        }

        /// <summary>
        /// Set the pulse timer for flushing out updates.
        /// </summary>
        /// <param name="p">Interval for sending out updates.</param>
        public void SetPulse(int p)
        {
            // p is in milliseconds. For example, 250 gives 2,500,000 ticks. A value of 0 turns
            // holding back off.
            pulseTime = new TimeSpan(TimeSpan.TicksPerMillisecond * p);
            if (pulseTimer != null)
            {
                pulseTimer.Dispose();
            }
            // The timer is created unarmed. Only a held Flush starts it.
            pulseTimer = new System.Threading.Timer(pulseTimer_Tick);
        }

        /// <summary>
        /// Set the callback delegate to handle updates.
        /// </summary>
        /// <param name="callback">The updates handler.</param>
        public void SetCallback(L1PriceUpdateDelegate callback)
        {
            // Null is accepted. Batches are then dropped in SendUpdates.
            _callback = callback;
        }
    }
}
