/*
 * Represents a parent order that owns a set of ChildOrder objects keyed by client order id. It
 * keeps a running total of the size those children still have open. Every read and write of the
 * child set and of that total goes through the one _sync lock. The total is recomputed from the
 * whole set after each add or delete rather than adjusted. The wave-limit, child-count and
 * deletability properties read this shared state under the same lock, while construction data goes
 * to the base Initialise.
 */
using System.Collections.Generic;
using Autofac;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;


namespace CALRIRIX.Business.TradeBook.DataModel
{
    public sealed class Order : BaseOrder
    {
        /// <summary>
        /// Created lazily by the first AddChildOrder; null means no child was ever added, which
        /// SizeLimitReachedForWaves treats differently from an empty dictionary.
        /// </summary>
        private HybridDictionary<string, ChildOrder> _childOrders;
        private decimal _sizeLeftChildTotal;
        private readonly object _sync = new object();


        public Order(FixMessage message)
        {
            Initialise(message);
        }

        /// <summary>
        /// Each overload forwards to the base Initialise and fills the values it does not take,
        /// such as biUser, accountSiteType or stopType, with string.Empty.
        /// </summary>
        public Order(string clordid, InstrumentDefinitionClass instrument, bool isSmart, string userName, string account, IOrderSide orderSide, OrderType orderType, decimal quantity, bool isClientTrade, string statusCode, double otcStopDistance, double otcLimitDistance)
        {
            Initialise(clordid, instrument, isSmart, userName, account, string.Empty, orderSide, orderType, quantity, isClientTrade, statusCode, otcStopDistance, otcLimitDistance, string.Empty, string.Empty); 
        }

        public Order(string clordid, InstrumentDefinitionClass def, bool isSmart, string userName, string account, string biUser, IOrderSide orderSide, OrderType orderType, decimal quantity, bool isClientTrade, string statusCode, double otcStopDistance, double otcLimitDistance, string stopType)
        {
            Initialise(clordid, def, isSmart, userName, account, biUser, orderSide, orderType, quantity, isClientTrade, statusCode, otcStopDistance, otcLimitDistance, string.Empty, stopType);
        }

        public Order(string clordid,
            InstrumentDefinitionClass def,
            bool isSmart,
            string userName,
            string account,
            IOrderSide orderSide,
            OrderType orderType,
            decimal quantity,
            bool isClientTrade,
            string statusCode,
            double otcStopDistance,
            double otcLimitDistance,
            string accountSiteType)
        {
            Initialise(clordid, def, isSmart, userName, account, string.Empty, orderSide, orderType, quantity, isClientTrade, statusCode, otcStopDistance, otcLimitDistance, accountSiteType, string.Empty);
        }

        internal void AddChildOrder(ChildOrder order)
        {
            lock (_sync)
            {
                if (_childOrders == null)
                    _childOrders = new HybridDictionary<string, ChildOrder>();

                // A child whose ClientOrderId is already present is ignored, so the first instance
                // added stays in the set.
                if (!_childOrders.ContainsKey(order.ClientOrderId))
                {
                    _childOrders.Add(order.ClientOrderId, order);
                }
	        }

            // The total is rebuilt even when the child was a duplicate and nothing was added.
            RecalculateTotalChildSizeLeft();
        }


        private void RecalculateTotalChildSizeLeft()
        {
            lock (_sync)
            {
                if (_childOrders == null)
                    return;

                var size = 0m;
                foreach (var order in _childOrders.Values)
                {
                    // Children whose currentOrderStatus is E are left out of the sum; for example,
                    // open sizes 100 and 50 with the 50 child in status E give a total of 100.
                    if (order.currentOrderStatus != "E")
                    {
                        size += order.SizeLeft;
                    }
                }
                _sizeLeftChildTotal = size;
            }
        }

        internal bool DeleteChildOrder(ChildOrder order)
        {
            lock (_sync)
            {
                if (_childOrders == null)
                    return false;

                var result = _childOrders.Remove(order.ClientOrderId);
                // Called while _sync is already held; a C# lock is re-entrant for the same thread,
                // so this does not deadlock.
                RecalculateTotalChildSizeLeft();

                return result;
            }
        }

        public decimal SizeLeftChildTotal
        {
            get 
            {
                lock (_sync)
                {
                    return _sizeLeftChildTotal;
                }
            }
        }

        public bool SizeLimitReachedForWaves
        {
            get
            {
                lock (_sync)
                {
                    // True only once a child set exists and the open child total covers the
                    // parent's own SizeLeft; with a parent SizeLeft of 300, a child total of 300
                    // gives true and 299 gives false.
                    return _childOrders != null && _sizeLeftChildTotal >= base.SizeLeft;
                }
            }
        }

        public List<ChildOrder> GetChildOrders()
        {
            lock (_sync)
            {
                if (_childOrders == null)
                    return new List<ChildOrder>();
                // Returns a copy, so callers can iterate or change the list without holding the
                // lock.
                return new List<ChildOrder>(_childOrders.Values);
            }
        }

        public bool CanBeDeleted
        {
            get
            {
                lock (_sync)
                {
                    if (_childOrders != null)
                    {
                        foreach (var child in _childOrders.Values)
                        {
                            // Any child still in status 0, 1, 6, A or E blocks deletion; these are
                            // the codes OrderStatusName.GetFixOrderStatusValue gives for WORKING,
                            // PARTIAL FILL, DELETING, PLACING and REPLACING. With no children the
                            // order can always be deleted.
                            if ((
                                child.StatusCode == "0"
                                || child.StatusCode == "1"
                                || child.StatusCode == "6"
                                || child.StatusCode == "A")
                            || child.StatusCode == "E")
                            {
                                return false;
                            }
                        }
                    }

                    return true;
                }
            }
        }

        public int ChildOrdersCount
        {
            get
            {
                lock (_sync)
                {
                    return _childOrders == null ? 0 : _childOrders.Count;
                }
            }
        }
    }
}
