using System;
using System.Collections.Generic;

using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.Pricing.Common.Interfaces;
using CALRIRIX.Business.Pricing.L2.Interface;

namespace CALRIRIX.Business.Pricing.Level2
{
    /// <summary>
    /// Registers itself with the provider on construction and stays registered until Dispose, so a
    /// handler that is never disposed keeps receiving callbacks.
    /// </summary>
    public sealed class PriceHandlerL2 : IPriceHandlerL2, IPriceHandler
    {
        #region members

        //delegate function to call with new prices
        private L2PriceUpdateDelegate _callback;
        private bool _disposed = false;
        /// <summary>
        /// Used as a set, with key and value both the symbol. It is not locked, unlike _snapshots.
        /// </summary>
        private readonly Dictionary<string, string> _privateInterest = new Dictionary<string, string>();

        //store any Sanphots and Interest
        private Dictionary<string, PriceUpdateL2> _snapshots = new Dictionary<string, PriceUpdateL2>();
        //store any Updates
        private Dictionary<string, PriceUpdateL2> _updates = new Dictionary<string, PriceUpdateL2>();

        #endregion

        #region internal interface

        //-------------------------------------------------------------  
        public PriceHandlerL2(L2PriceUpdateDelegate callback)
        {
            if (callback == null)
                throw new ArgumentNullException("callback");

            // The callback must be set before registering, since the provider may call back as
            // soon as registration is done.
            this._callback = callback;
            //register handler with PriceProvider
            PriceProvider.Instance.RegisterHandlerL2(this);
        }

        public PriceHandlerL2(string symbol, string symbolSfx, L2PriceUpdateDelegate callback)
            : this(callback)
        {
            AddInterest(symbol, symbolSfx);
        }
        //-------------------------------------------------------------  
        public PriceUpdateL2 AddInterest(string symbol, string symbolSfx)
        {
            //let the provider know that we are interested event though we cant add it to the private list
            //right now because we don't have the snapshot
            AddPrivateInterest(symbol);


            // A null result means no snapshot yet; interest is still recorded above so that later
            // updates and Rerequest can find the symbol.
            PriceUpdateL2 update = PriceProvider.Instance.AddInterestL2(this, symbol, symbolSfx);

            //verify we have a valid FidMessage
            if (update != null)
            {
                //store it
                lock (_snapshots)
                {
                    _snapshots[symbol] = update;
                }

                //wake up to send one
                PriceProvider.Instance.ForceWakeUp();
            }
            return update;
        }
        //------------------------------------------------------------- 
        public void NotifyOfNeedForRerequest()
        {
            // you must tell the provider to rerequest all slot expired because we may have lost the tid connection
            // or some other network issue where we didn't receive ssle's
            PriceProvider.Instance.RerequestAllSlotExpired();
        }
        //-------------------------------------------------------------  
        public void Rerequest(string symbol)
        {
            // Only symbols this handler has asked for are re-requested.
            if (_privateInterest.ContainsKey(symbol))
            {
                PriceUpdateL2 update = PriceProvider.Instance.RerequestL2(this, symbol);
                //verify we have a valid FidMessage
                if (update != null)
                {
                    //store it
                    lock (_snapshots)
                    {
                        _snapshots[symbol] = update;
                    }
                    //wake up to send one
                    PriceProvider.Instance.ForceWakeUp();
                }
            }
        }
        //------------------------------------------------------------- 
        //Removes the symbol from the handler. Private interest
        public void RemoveInterest(string symbol)
        {
            RemovePrivateInterest(symbol);
            PriceProvider.Instance.RemoveInterestL2(this, symbol);
        }
        //------------------------------------------------------------- 
        private void AddPrivateInterest(string symbol)
        {
            // The check makes a second AddInterest for the same symbol harmless here.
            if (!_privateInterest.TryGetValue(symbol, out string value))
                _privateInterest.Add(symbol, symbol);
        }
        //------------------------------------------------------------- 
        private void RemovePrivateInterest(string symbol)
        {
            _privateInterest.Remove(symbol);
        }
        //------------------------------------------------------------- 
        private void ClearPrivateInterest()
        {
            // The provider is told for every symbol before the local set is emptied.
            // RemoveInterestL2 must not change _privateInterest, because that would break this
            // enumeration.
            foreach (var item in _privateInterest)
                PriceProvider.Instance.RemoveInterestL2(this, item.Key);

            _privateInterest.Clear();
        }
        //------------------------------------------------------------- 
        public bool HasInterest(string symbol)
        {
            return _privateInterest.ContainsKey(symbol);
        }

        #endregion

        #region events
        //-------------------------------------------------------------  
        internal void FlushSnapshots()
        {
            // The count is read outside the lock; a snapshot added right after this check waits
            // for the next flush.
            if (_snapshots.Count > 0)
            {
                List<PriceUpdateL2> ss;
                lock (_snapshots)
                {
                    // The values are copied and the map cleared under the lock, so the callback
                    // runs outside it and a snapshot is never delivered twice.
                    ss = new List<PriceUpdateL2>(_snapshots.Values);
                    _snapshots.Clear();
                }

                if (this._callback != null)
                    this._callback(ss);
            }
        }

        internal void SendUpdates(List<PriceUpdateL2> updates)
        {
            if (this._callback != null)
                this._callback(updates);
        }

        //-------------------------------------------------------------  
        internal void OnUpdateL2(PriceUpdateL2 Update)
        {
            // Keeps only the latest update per symbol, so several changes between flushes reach
            // listeners as a single update.
            _updates[Update.Symbol] = Update;
        }
        //-------------------------------------------------------------  
        internal void Flush()
        {
            // Snapshots go ahead of updates in the list, so listeners see a full picture before
            // any changes for the same flush.
            List<PriceUpdateL2> updates = null;

            if (_snapshots.Count > 0)
            {
                // As in FlushSnapshots, the map is copied and cleared under the _snapshots lock.
                Dictionary<string, PriceUpdateL2> tmp;
                lock (_snapshots)
                {
                    tmp = new Dictionary<string, PriceUpdateL2>(_snapshots);
                    _snapshots.Clear();
                }
                if (updates == null)
                    updates = new List<PriceUpdateL2>(tmp.Values);
                else
                    updates.AddRange(tmp.Values);
            }

            if (_updates.Count > 0)
            {
                Dictionary<string, PriceUpdateL2> tmp = _updates;
                _updates = new Dictionary<string, PriceUpdateL2>();
                if (updates == null)
                    updates = new List<PriceUpdateL2>(tmp.Values);
                else
                    updates.AddRange(tmp.Values);
            }

            if (updates != null)
            {
                SendUpdates(updates);
            }
        }
        #endregion

        #region Construction
        //-------------------------------------------------------------  
        public void Dispose()
        {
            //ensures that there is only happening once and not twice where the finalizer is called too
            Dispose(true);
            // Dispose(true) has already let go of all interest, so the finalizer has nothing left
            // to do.
            GC.SuppressFinalize(this);
        }
        //-------------------------------------------------------------  
        private void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    // Interest is dropped before unregistering so the provider can match each
                    // removal to this handler.
                    ClearPrivateInterest();
                    //Unregister with PriceProvider if we were registered before
                    //it could be possible to register and never get the Interest calls.
                    PriceProvider.Instance.UnregisterHandlerL2(this);

                    //empty any stored updates
                    if (this._updates != null)
                        this._updates.Clear();

                    //Empty the client interest list
                    if (this._privateInterest != null)
                       this._privateInterest.Clear();

                    lock (_snapshots)
                    {
                        if (this._snapshots != null)
                            this._snapshots.Clear();
                    }
                }

                // Cleared on every path, including the finalizer, so no callback runs after
                // disposal.
                this._callback = null;
                this._disposed = true;
            }
        }
        //-------------------------------------------------------------  
        ~PriceHandlerL2()
        {
            //finalizer called by GC thread, so just mark the object correctly
            Dispose(false);
        }
        #endregion
    }
}
