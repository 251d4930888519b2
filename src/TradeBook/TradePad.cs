using System;
using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.Business.TradeBook.DataModel;

namespace CALRIRIX.Business.TradeBook
{
    /// <summary>
    /// This class implements a TradePad which is a Cross reference catalog of orders.
    /// This probably needs some explaining...
    /// 
    /// Orders are arranged in a collection for a particular symbol, it is this collection which 
    /// references the orders.  Because it is a collection and thereby capable of changing, it needs to be 
    /// aquired for modifications.
    /// 
    /// For example, you can use a tradepad to list all the orders for a given symbol, and 
    /// because the tradepad is designed to remain active, that list of Orders will be updated
    /// as changes are made, so changes to the total size of ALL orders it contains are guaranteed
    /// to also be reflected by the TradePad.
    /// 
    /// You can extend the TradePad to create a new view of the contents of the TradePad.
    /// The TradePad itself will ignore anything which it is not interested in, but the
    /// TradePads extensions will be only interested in certain orders.
    /// 
    /// A TradePad can be any of the following types: (not all implemented at this time)
    /// 
    /// 1.  Direct Pad    The Direct Pad contains pending orders and all executions
    ///                   for a given symbol that have ever developed.  
    /// 
    /// 2.  Private Pad   The Private Pad contains only orders placed by us. This 
    ///                   can include self crosses.  It is also aware of all orders that
    ///                   are associated with our orders.
    /// 
    ///                   For instance, we can place a single order for 1000 shares over 10 times
    ///                   which are externally 100 share orders (known to the world as child orders.)
    ///                   each one of these child orders will be known and associated to the original
    ///                   order, allowing an accumulation of the parent orders such that we can measure
    ///                   anything we see in the market that corelates to that order.  Perhaps it will 
    ///                   corelate to more than we thought we sent, or maybe even exactly that much.
    ///                   We can use this to defeat the hiding habits of others.
    /// 
    /// 3.  Public Pad    The Public Pad contains only orders client allows exchanges to know about.
    ///                   Think of it as the orders which while they may still be hidden, are allowed 
    ///                   to be recognized by the exchanges for the purpose of execution.
    /// 
    /// 4.  Hidden Pad    Hidden Pad contains only orders client allows the exchanges to know about but elects
    ///                   not to allow the rest of the world to hear about.  Whatever is in this pad will not
    ///                   be recognized by the rest of the world but is avalable to at least trade with client,
    ///                   cross against client or execute against any public orders in client's system.
    /// 
    /// Pads are fully synchronized since the repository is synchronized and any updates from the 
    /// repository are serialized through an event handler in the pad.   This means update from
    /// the repository are delivered in order
    /// The import thing to keep in mind is we often modify the collection WHILE enumerating it,
    /// and the only way this can be done is to synchronize it.   The cost is that during such
    /// a period of collection modification, updates are serialized via a stack which updates
    /// the collection once the thread has completed.
    /// </summary>
    public class TradePad :IDisposable
    {
        #region Unique code we use to reference our TradePads by symbol

        /// <summary>
        /// Null or empty means the pad is not preloaded from the repository.
        /// </summary>
        private string _symbol;

        #endregion

        #region Unique code we use to reference our TradePads by orders id

        /// <summary>
        /// Keyed by ClientOrderId; a later order with the same id replaces the earlier one.
        /// </summary>
        Dictionary<string, BaseOrder> _orders = new Dictionary<string, BaseOrder>();

        #endregion

        // how often this instance is referenced.
        private int _refcount = 1;
        private bool _disposed = false;


        private OrderRepository _repository = null;
        /// <summary>
        /// Repository events arrive on other threads; routing them through this serializer applies
        /// them one at a time, in arrival order.
        /// </summary>
        private GeneralFunctionLibrary.EventSerializer theEventPump = new GeneralFunctionLibrary.EventSerializer();

        /// <summary>
        /// Internal constructor;  
        /// only mechanism to create a TradePad is through TradePadManager.GetTradePad
        /// </summary>
        /// <param name="strSymbol"></param>
        internal TradePad(string strSymbol)
        {
            this._symbol = strSymbol;

            // Subscribing before loading the current orders means an order created during the load
            // is not missed, though it may arrive twice, which AddOrder tolerates.
            _repository = TradeBook.Instance.Repository;

            _repository.OrderUpdateEvent += new GeneralFunctionLibrary.Delegates.SingleParamDelegate<OrderUpdate>(_repository_OrderUpdateEvent);

            // need to handle cases of null symbol (in case we want all orders)
            if (!String.IsNullOrEmpty(_symbol))
            {
                // Initialize with any currently cataloged orders for this symbol..
                // there is a race condition because while we are doing this, events are coming up that should update
                // the list of orders but can't (since it hasn't been created yet.)  
                // we will use the repository lock to "try to block updates" while we are requesting the orders.
                List<BaseOrder> bos = _repository.GetOrdersBySymbol(_symbol);

                lock (_orders)
                {
                    // we are using the TradePad lock because it is possible that while we are async processing a batch
                    // of updates, the the application could request the list of orders, and we don't want it to get 
                    // the wrong order book.
                    // this implies the need to lock the collection of orders while accessing it.  
                    // the locking method chosen at this time is to lock the collection.
                    foreach (BaseOrder bo in bos)
                    {
                        // An order already applied by an early event, or repeated by the
                        // repository, is replaced rather than added twice.
                        _orders[bo.ClientOrderId] = bo;
                    }
                }
            }
        }

        ~TradePad()
        {
            Dispose(false);
        }

        void _repository_OrderUpdateEvent(OrderUpdate param)
        {
            // what we have here is asych conditions.  to get back into the synch conditions,
            // we don't add this update for processing immediately, we serialize it through
            // the eventpump and then it is added to the TradePad.
            GeneralFunctionLibrary.EventSerializerDelegate eventSerializeDelegate = delegate () 
            {
                // Every pad hears every repository update, so orders for other symbols are
                // filtered out here, inside the serialized delegate. A pad without a symbol
                // takes all orders.
                if (string.IsNullOrEmpty(Symbol) || param.Order.Symbol == Symbol)
                {
                    if (param.Operation == Operation.Create)
                    {
                        AddOrder(param.Order);
                    }
                    else if (param.Operation == Operation.Update)
                    {
                        UpdateOrder(param.Order);
                    }
                    else if (param.Operation == Operation.Delete)
                    {
                        DeleteOrder(param.Order);
                    }
                }
            };

            theEventPump.AddMessage(eventSerializeDelegate);     
        }

        /// <summary>
        /// Symbol we use to aquire TradePads
        /// </summary>
        public String Symbol
        {
            get
            {
                return _symbol;
            }
        }

        /// <summary>
        /// A create for an order already held acts as an update: the old order is passed along so
        /// handlers subtract it before adding the new one.
        /// </summary>
        protected void AddOrder(DataModel.BaseOrder baseOrder)
        {
            BaseOrder oldOrder = null;

            lock (_orders)
            {
                if (_orders.TryGetValue(baseOrder.ClientOrderId, out oldOrder))
                {
                    _orders[baseOrder.ClientOrderId] = baseOrder;

                }
                else
                {
                    _orders.Add(baseOrder.ClientOrderId, baseOrder);

                }

                // fire this no matter what....
                // we are accepting the notion that there are situations where we are likely to 
                // add what may appear to be a duplicate order or an order we already know about
                // this could be due to poor processing of database errors.
                // it could also be one of our assumptions about the nature or handling of certain orders
                // is incorrect.
            }

            // The event fires outside the lock so handlers that read Orders do not hold this pad's
            // lock while they run.
            FireOrderUpdate(oldOrder, baseOrder);
        }

        /// <summary>
        /// An update for an order this pad never held is ignored, with no event, so handlers are
        /// not told about an order they never counted.
        /// </summary>
        protected void UpdateOrder(DataModel.BaseOrder baseOrder)
        {
            BaseOrder oldOrder = null;

            lock (_orders)
            {
                if (_orders.TryGetValue(baseOrder.ClientOrderId, out oldOrder))
                {
                    _orders[baseOrder.ClientOrderId] = baseOrder;
                }
            }

            if (oldOrder != null)
            {
                FireOrderUpdate(oldOrder, baseOrder);
            }
        }

        /// <summary>
        /// Subscribers receive a null new order, which is how handlers tell a delete from an
        /// update.
        /// </summary>
        protected void DeleteOrder(DataModel.BaseOrder baseOrder)
        {
            BaseOrder oldOrder = null;

            lock (_orders)
            {
                if (_orders.TryGetValue(baseOrder.ClientOrderId, out oldOrder))
                {
                    _orders.Remove(baseOrder.ClientOrderId);
                }
            }

            if (oldOrder != null)
            {
                FireOrderUpdate(oldOrder, null);
            }
        }


        /// <summary>
        /// Create an event you can subscribe to so your application can be aware of changes to the TradePad
        /// and hence to the Orders collection.
        /// </summary>
        public event TwoParamsDelegate<DataModel.BaseOrder, DataModel.BaseOrder> OrderUpdateEvent;

        /// <summary>
        /// Subscribers run on the serializer thread, or on the caller's thread when OnExecute is
        /// used.
        /// </summary>
        protected void FireOrderUpdate(DataModel.BaseOrder oldorder, DataModel.BaseOrder neworder)
        {
            TwoParamsDelegate<DataModel.BaseOrder, DataModel.BaseOrder> update = OrderUpdateEvent;
            if (update != null)
            {
                update(oldorder, neworder);
            }
        }


        /// <summary>
        /// This sole purpose of this method is to provide an accessor to the collection of BaseOrders
        /// however this returns a copy of the collection.  It becomes, then a read-only list
        /// of the values in the collection at that moment in time.
        /// </summary>
        public List<BaseOrder> Orders
        {
            get
            {
                // After disposal this returns null rather than a list, so callers must check for
                // it.
                if (_disposed) return null;
                lock (_orders)
                    return new List<BaseOrder>(_orders.Values);

            }
        }

        // called when we are finally dereferenced
        internal event GeneralFunctionLibrary.Delegates.SingleParamDelegate<TradePad> Dereference;

        /// <summary>
        /// A newly created pad already starts at a count of one for its first holder; only later
        /// holders call this.
        /// </summary>
        internal void AddRef()
        {
            lock (_orders)
                _refcount++;
        }

        /// <summary>
        /// Dereference is raised outside the lock, since the manager then takes its own lock and
        /// disposes the pad.
        /// </summary>
        private void Release()
        {
            bool flaggedIt = false;
            lock (_orders)
            {
                if (--_refcount == 0)
                {
                    flaggedIt = true;
                }
            }

            if (flaggedIt)
            {
                if (Dereference != null)
                    Dereference(this);
            }
        }

        internal int RefCount
        {
            get
            {
                return _refcount;
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Release();
        }

        /// <summary>
        /// Unsubscribing needs a new delegate built for the same method, which matches the one
        /// added in the constructor.
        /// </summary>
        protected void Dispose(bool p)
        {
            if (!_disposed)
            {
                _disposed = true;
                _repository.OrderUpdateEvent -= new GeneralFunctionLibrary.Delegates.SingleParamDelegate<OrderUpdate>(_repository_OrderUpdateEvent);
                _repository = null;
            }
        }

        internal void ReallyDispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region IDBSaveItem Member


        /// <summary>
        /// Applies a batch directly on the calling thread without the serializer or the symbol
        /// filter, so callers must pass updates for this symbol only.
        /// </summary>
        public void OnExecute(List<OrderUpdate> items)
        {
            foreach (OrderUpdate orderUpdate in items)
            {
                if (orderUpdate.Operation == Operation.Create)
                {
                    AddOrder(orderUpdate.Order);
                }
                else if (orderUpdate.Operation == Operation.Update)
                {
                    UpdateOrder(orderUpdate.Order);
                }
                else if (orderUpdate.Operation == Operation.Delete)
                {
                    DeleteOrder(orderUpdate.Order);
                }
            }
        }

        public bool ShouldRun()
        {
            return true;
        }
        #endregion
    }
}
