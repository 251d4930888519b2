//Assumptions
//-------------
//We are currently only allowing ourselves to have one item in our LocalInstruments for each symbol, we need to think about 
//  how we can let people cancel requests so we can re-request an item once they have canceled the item.
//  

using System;
using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business
{
 
    /// <summary>
    /// This class is here to represent an InstrumentDefinition Handler instance,
    /// the user of this class does not know how it arrives and grabs the instrument,
    /// they just know when the instrument is updated via an event system.
    /// </summary>
    public class InstrumentDefinition_Handler : IDisposable, IInstrumentDefinitionHandler
    {
        #region InstrumentRangeSearch enum
        /// <summary>
        /// Controls whether a missing definition may be fetched through the service or must already
        /// be in its cache.
        /// </summary>
        public enum InstrumentRangeSearch
        {
            All, // will attempt a network request for definition if we dont have it, when the definition arrives tell us
            OnlyInCache, // only look in the local cache for the instrument, if we don't have it - too bad.
        }
        #endregion

        public virtual void Dispose()
        {
            Dispose(true);
        }

        #region Events and Delegates

        public event InstrumentUpdateDelegate InstrumentUpdateEvent;
        public delegate void InstrumentUpdateDelegate(IUpdate update);

        public event EventHandler<InstrumentDeletedEventArgs> InstrumentDeleted;

        #endregion
        private bool _disposed;

        /// <summary>
        /// Subscribers are dropped on every call. The service is unhooked and the local store
        /// released only when disposing is true.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed) return;
            InstrumentUpdateEvent = null;
            InstrumentDeleted = null;
            if (disposing)
            {
                _disposed = true;
                InstrumentDefinitionService.UpdateEvent1 -= InstanceOnUpdateEvent1;
                InstrumentDefinitionService = null;
                lock (LocalInstrumentsLock)
                {
                    if (LocalInstruments != null)
                    {
                        this.LocalInstruments.Clear();
                        this.LocalInstruments = null;
                    }
                }
            }
        }

        
        public IInstrumentDefinitionService InstrumentDefinitionService { get; set; }

        //grab the instrument for a certain symbol out of the local instrument pool.
        protected InstrumentDefinitionHandleCollection LocalInstruments = new InstrumentDefinitionHandleCollection();
        protected Object LocalInstrumentsLock = new Object();

        public InstrumentDefinition_Handler(IInstrumentDefinitionService instrumentDefinitionService)
        {
            InstrumentDefinitionService = instrumentDefinitionService;
            // Subscribing in the constructor means every service update reaches this instance
            // until Dispose unhooks it.
            InstrumentDefinitionService.UpdateEvent1 += InstanceOnUpdateEvent1;
        }

        /// <summary>
        /// Only symbols already held locally are handled. A delete removes the handle and raises
        /// both events. Any other operation refetches the definition and raises
        /// InstrumentUpdateEvent. If the refetch fails, the old instrument is kept and still
        /// reported.
        /// </summary>
        private void InstanceOnUpdateEvent1(object sender, UpdateEventArgs updateEventArgs)
        {
            if (LocalInstruments == null) return;
            if (_disposed) return;
           
            var bDeleted = false;
            InstrumentDefinitionHandle instrumentDefinitionHandle;

            bool found;
            // The lock covers only the lookup and the removal, so handlers and the service call
            // run without holding it.
            lock (LocalInstrumentsLock)
                found = LocalInstruments.TryGetValue(updateEventArgs.Symbol, out instrumentDefinitionHandle);

            if (found)
            {
                if (updateEventArgs.Operation == UpdateEventArgs.OP.Delete)
                {
                    lock (LocalInstrumentsLock)
                        LocalInstruments.Remove(updateEventArgs.Symbol);
                    bDeleted = true;
                    OnInstrumentDeleted(new InstrumentDeletedEventArgs(instrumentDefinitionHandle.Instrument));
                }
                else
                {
                    InstrumentDefinitionClass updatedInstrument;
                    if (InstrumentDefinitionService.GetInstrument(updateEventArgs.Symbol, out updatedInstrument))
                    {
                        instrumentDefinitionHandle.Status = InstrumentDefinitionStatus.Found;
                        instrumentDefinitionHandle.Instrument = updatedInstrument;
                    }
                }

                // Checked again because Dispose may have run on another thread while the service
                // call was in progress.
                if (_disposed) return;
                if (InstrumentUpdateEvent != null)
                {
                    var instrumentDefinitionUpdate =
                        new InstrumentDefinitionUpdate(instrumentDefinitionHandle.Instrument)
                        {
                            Deleted = bDeleted
                        };
                    InstrumentUpdateEvent(instrumentDefinitionUpdate);
                }
            }
        }

        private void OnInstrumentDeleted(InstrumentDeletedEventArgs e)
        {
            if (_disposed) return;
            EventHandler<InstrumentDeletedEventArgs> handler = InstrumentDeleted;
            if (handler != null) handler(this, e);
        }


        //Find the instrument off the network if we don't already have a handle for it
        public virtual InstrumentDefinitionClass AddInstrument(string strSymbol)
        {
            if (_disposed) return null;
            bool foundInLocalStore;
            // The foundInLocalStore result is not used here, and no reference count is touched.
            var handle = GetHandleForSymbol(strSymbol, out foundInLocalStore, InstrumentRangeSearch.All);
            if (handle == null) return null;
            return handle.Instrument;
        }

        

        //Find the instrument off the network if we don't already have a handle for it
        //if rangeSearch is OnlyInCache, only look in the local cache for the instrument
        public virtual InstrumentDefinitionClass AddInstrument(string strSymbol, InstrumentRangeSearch rangeSearch)
        {
            if (_disposed) return null;

            bool foundInLocalStore;
            var handle = GetHandleForSymbol(strSymbol, out foundInLocalStore, rangeSearch);
            if (handle == null) return null;
            return handle.Instrument;
        }

        //Remove the instrument from the local store.
        public virtual bool RemoveInstrument(string strSymbol)
        {
            if (_disposed) return false;
            InstrumentDefinitionHandle idh = null;
            lock (LocalInstrumentsLock)
            {
                if (LocalInstruments == null) return false;
                if (LocalInstruments.TryGetValue(strSymbol, out idh))
                {
                    LocalInstruments.Remove(strSymbol);
                    return true;
                }
            }
            return false;
        }

        public void ClearInstruments()
        {
            lock (LocalInstrumentsLock)
            {
                if (LocalInstruments != null)
                    LocalInstruments.Clear();
            }
        }

        /// <summary>
        /// Adds a Requesting handle for symbols it has not seen before. After that the service is
        /// asked every time, even for a known handle, and the result overwrites Status. A failed
        /// lookup leaves a NotFound handle in the store, so later calls return that same handle
        /// instead of adding a new one.
        /// </summary>
        internal InstrumentDefinitionHandle GetHandleForSymbol(string strSymbol, out bool foundInLocalStore, InstrumentRangeSearch rangeSearch = InstrumentRangeSearch.All)
        {
            InstrumentDefinitionHandle definitionHandle = null;
            foundInLocalStore = false;
            lock (LocalInstrumentsLock)
            {
                if (LocalInstruments == null) return null;
                if (!LocalInstruments.TryGetValue(strSymbol, out definitionHandle))
                {
                    definitionHandle = new InstrumentDefinitionHandle();
                    definitionHandle.Status = InstrumentDefinitionStatus.Requesting;
                    LocalInstruments.Add(strSymbol, definitionHandle);
                }
                else
                {
                    foundInLocalStore = true;
                }
            }

            if (definitionHandle != null)
            {
                //If the status is requesting we need to either find it in the cache or find it on the network.
                InstrumentDefinitionClass instrument = null;
                bool success = false;
                switch (rangeSearch)
                {
                    case InstrumentRangeSearch.All:
                        // This call runs outside the lock, so two threads can update the same
                        // handle at the same time.
                        success = InstrumentDefinitionService.GetInstrument(strSymbol, out instrument);
                        break;
                    case InstrumentRangeSearch.OnlyInCache:
                        success = InstrumentDefinitionService.TryGetInstrumentFromCache(strSymbol, out instrument);
                        break;
                }
                if (success)
                {
                    definitionHandle.Instrument = instrument;
                    definitionHandle.Status = InstrumentDefinitionStatus.Found;
                }
                else
                {
                    definitionHandle.Status = InstrumentDefinitionStatus.NotFound;
                }
            }
            return definitionHandle;
        }
    }

}
