using System;
using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.Business.TradeBook.DataModel;


namespace CALRIRIX.Business.TradeBook
{
    /// <summary>
    /// Base class for all TradePad Handlers...
    /// </summary>
    public abstract class TradePadHandler : IDisposable
    {
        TradePad _tradepad;
        GeneralFunctionLibrary.EnumTypes.TradeDirection _side;

        /// <summary>
        /// The side chosen here decides which orders are counted when Symbol is set.
        /// </summary>
        public TradePadHandler(GeneralFunctionLibrary.EnumTypes.TradeDirection side)
        {
            _side = side;
        }

        ~TradePadHandler()
        {
            Dispose(false);
        }

        public String Symbol
        {
            get
            {
                return this.TradePad.Symbol;
            }

            set
            {
                // Switching symbols releases the previous pad before getting the new one, so each
                // handler holds at most one reference.
                Aquire(value);
                if (this.TradePad != null)
                {
                    // The view is emptied and rebuilt from the new pad's current orders, taking
                    // only this handler's side.
                    this.Clear();

                    lock (this.SyncRoot)
                    {
                        List<BaseOrder> orders = this.TradePad.Orders;

                        foreach (BaseOrder bo in orders)
                        {
                            if (bo.Direction == _side)
                            {
                                privateAddOrder(bo);
                            }
                        }
                    }
                }
            }
        }



        /// <summary>
        /// This method is used internally to manage the source TradePad for this handler.
        /// </summary>
        /// <param name="strSymbol"></param>
        protected void Aquire(string strSymbol)
        {
            if (_tradepad != null)
            {
                _tradepad.OrderUpdateEvent -= new TwoParamsDelegate<BaseOrder, BaseOrder>(OnOrderUpdate);
                _tradepad.Dispose();
                _tradepad = null;
            }

            TradePadManager tpm = TradePadManager.Instance;
            if (tpm != null)
            {
                _tradepad = tpm.GetTradePad(strSymbol);
                // Each handler subscribes only to its own pad, so every event it gets belongs to
                // the symbol it watches.
                _tradepad.OrderUpdateEvent += new TwoParamsDelegate<BaseOrder, BaseOrder>(OnOrderUpdate);
            }
        }

        protected TradePad TradePad
        {
            get
            {
                return _tradepad;
            }
        }

        public event GeneralFunctionLibrary.Delegates.SingleParamDelegate<BaseOrder> TradeUpdateEvent;

        abstract protected bool privateAddOrder(BaseOrder order);
        abstract protected bool privateRemoveOrder(BaseOrder order);
        abstract protected object SyncRoot
        {
            get;
        }

        /// <summary>
        /// The old/new pair encodes the operation: both set is an update, only old is a delete,
        /// only new is a create.
        /// </summary>
        private void OnOrderUpdate(BaseOrder oldorder, BaseOrder newOrder)
        {
            // if the old order exists we are either replacing it or we dumped it cause we are deleteing it.
            // if the new order exists we are either updating the old order or we are adding it for the first time.

            if (oldorder != null)
            {
                if (newOrder != null)
                {
                    // FireUpdate is only called when the view actually changed, so subscribers do
                    // not hear about orders the view ignores.
                    if (UpdateOrder(oldorder, newOrder))
                    {
                        FireUpdate(newOrder);
                    }
                }
                else
                {
                    if (DeleteOrder(oldorder))
                    {
                        FireUpdate(oldorder);
                    }
                }
            }
            else
            {
                // This path assumes newOrder is set; the pad never raises both as null.
                if (AddOrder(newOrder))
                {
                    FireUpdate(newOrder);
                }
            }

            DebugOut();
        }

        abstract protected void DebugOut();


        protected virtual void FireUpdate(BaseOrder order)
        {
            SingleParamDelegate<BaseOrder> update = TradeUpdateEvent;
            if (update != null)
            {
                update(order);
            }
        }

        protected virtual bool AddOrder(BaseOrder baseOrder)
        {
            lock (SyncRoot)
            {
                return privateAddOrder(baseOrder);
            }
        }

        /// <summary>
        /// Removing then re-adding under one lock means no reader sees the old size gone but the
        /// new size not yet added. Success if either step changed anything.
        /// </summary>
        protected virtual bool UpdateOrder(BaseOrder oldOrder, BaseOrder newOrder)
        {
            lock (SyncRoot)
            {
                // remove the old order and add the new one.
                bool success = privateRemoveOrder(oldOrder);
                success |= privateAddOrder(newOrder);
                return success;
            }
        }

        protected virtual bool DeleteOrder(BaseOrder baseOrder)
        {
            lock (SyncRoot)
            {
                return privateRemoveOrder(baseOrder);
            }
        }

        abstract protected void Clear();
        private bool _disposed = false;


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool p)
        {
            if (!_disposed)
            {
                _disposed = true;
                if (_tradepad != null)
                {
                    _tradepad.OrderUpdateEvent -= new TwoParamsDelegate<BaseOrder, BaseOrder>(OnOrderUpdate);
                    _tradepad.Dispose();
                    _tradepad = null;
                }
            }
        }
    }

    /// <summary>
    /// This class manages TradePads.  Most importantly, it insures ONLY ONE TradePad instance
    /// exists for any given Symbol/Stock, and that all references to it are "tracked" using an internal
    /// reference count.   When the last reference is released (e.g. Dispose called) this class
    /// will also take that time to release any resources.  In this case, the instance of the
    /// TradePad for the given Symbol/Stock is removed from the internal list it managed.
    /// 
    /// A TradePad will only hold pointers to Orders and not the orders themselves.
    /// </summary>
    public class TradePadManager
    {
        /// <summary>
        /// Created lazily under a lock; every reader takes the lock, so volatile is not what keeps
        /// this correct.
        /// </summary>
        private static volatile TradePadManager instance;
        private static readonly object singletonPadlock = new object();
        public static readonly string Type = "TradePadManager";

        public static TradePadManager Instance
        {
            get
            {
                lock (singletonPadlock)
                {
                    if (instance == null)
                    {
                        instance = new TradePadManager();
                    }
                    return instance;
                }

            }
        }

        ~TradePadManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool p)
        {
            if (!_disposed)
            {
                _tradePads.Clear();
            }
        }


        /// <summary>
        /// This method guarantees one instance only of a TradePad for a given symbol
        /// and that "client" references are tracked.
        /// </summary>
        /// <param name="strSymbol"></param>
        /// <returns></returns>
        internal TradePad GetTradePad(string strSymbol)
        {
            lock (_tradePads)
            {
                TradePad tp = null;

                // The first request for a symbol creates the pad with a count of one; later
                // requests only raise the count.
                if (!_tradePads.TryGetValue(strSymbol, out tp))
                {
                    // Create a TradePad and put it into the list of presently managed TradePads
                    tp = new TradePad(strSymbol);
                    _tradePads.Add(strSymbol, tp);

                    tp.Dereference += new SingleParamDelegate<TradePad>(_tradePadReference);
                }
                else
                {
                    // this client is now referencing this TradePad, so add it to the counter
                    tp.AddRef();
                }

                return tp;

            }
        }

        private void _tradePadReference(TradePad pad)
        {
            lock (_tradePads)
            {
                // The count is checked again under the manager lock, so a pad that was handed out
                // again before this ran stays in the list.
                if (pad.RefCount <= 0)
                {
                    pad.Dereference -= new SingleParamDelegate<TradePad>(_tradePadReference);

                    _tradePads.Remove(pad.Symbol);

                    pad.ReallyDispose();
                }
            }
        }

        private bool _disposed = false;
        private Dictionary<string, TradePad> _tradePads = new Dictionary<string, TradePad>();

    }
}
