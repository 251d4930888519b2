using System;
using System.Collections.Generic;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.TradeBook
{
    /// <summary>
    /// The orders of the trade book, keyed by client order id. Child orders are also linked to
    /// their parent Order. Every change is reported through OrderUpdateEvent.
    /// </summary>
    public sealed class OrderRepository : IDisposable
    {
        /// <summary>
        /// Called with an order that matched the predicate of a subscription.
        /// </summary>
        public delegate void NewOrderCallbackDel(BaseOrder order);

        private readonly Dictionary<string, BaseOrder> _orders = new Dictionary<string, BaseOrder>();
        private readonly Dictionary<string, List<Execution>> _executions = new Dictionary<string, List<Execution>>();
        private readonly object _sync = new object();
        private readonly OrderLoader _orderLoader;

        public OrderRepository()
        {
            _orderLoader = new OrderLoader(this);
        }

        /// <summary>
        /// Raised after an order was created, replaced or deleted.
        /// </summary>
        public event SingleParamDelegate<OrderUpdate> OrderUpdateEvent;

        /// <summary>
        /// Raised when the user asks to amend an order; the order ticket handles it.
        /// </summary>
        public event SingleParamDelegate<BaseOrder> AmendOrderRequested;

        /// <summary>
        /// Raised when the user releases a wave of a parent order; the ticket handles it.
        /// </summary>
        public event SingleParamDelegate<BaseOrder> SendWaveOrderRequested;

        public OrderLoader OrderLoader
        {
            get { return _orderLoader; }
        }

        public BaseOrder GetOrder(string clientOrderId)
        {
            if (string.IsNullOrEmpty(clientOrderId))
                return null;

            lock (_sync)
            {
                _orders.TryGetValue(clientOrderId, out var order);
                return order;
            }
        }

        public List<BaseOrder> GetOrders()
        {
            lock (_sync)
                return new List<BaseOrder>(_orders.Values);
        }

        public List<BaseOrder> GetOrdersBySymbol(string symbol)
        {
            lock (_sync)
                return new List<BaseOrder>(FindAll(o => o.Symbol == symbol));
        }

        /// <summary>
        /// The executions of an order, as its last trades request brought them; empty before one.
        /// </summary>
        public List<Execution> GetExecutions(string clientOrderId)
        {
            lock (_sync)
                return _executions.TryGetValue(clientOrderId, out var executions) ? new List<Execution>(executions) : new List<Execution>();
        }

        internal void SetExecutions(string clientOrderId, List<Execution> executions)
        {
            lock (_sync)
                _executions[clientOrderId] = executions;
        }

        private IEnumerable<BaseOrder> FindAll(Predicate<BaseOrder> predicate)
        {
            foreach (var order in _orders.Values)
                if (predicate(order))
                    yield return order;
        }

        /// <summary>
        /// Adds an order or replaces the one held under its client order id. A child order is
        /// linked to its parent; a replaced parent keeps its children.
        /// </summary>
        public void AddOrder(BaseOrder order)
        {
            if (order == null || string.IsNullOrEmpty(order.ClientOrderId))
                return;

            BaseOrder old;
            lock (_sync)
            {
                _orders.TryGetValue(order.ClientOrderId, out old);
                _orders[order.ClientOrderId] = order;

                if (old is Order oldParent && order is Order newParent && !ReferenceEquals(old, order))
                    foreach (var child in oldParent.GetChildOrders())
                        newParent.AddChildOrder(child);
                else if (old == null && order is Order parentArrived)
                    foreach (var held in _orders.Values)
                        if (held is ChildOrder waiting && waiting.ParentOrderId == parentArrived.ClientOrderId)
                            parentArrived.AddChildOrder(waiting);

                if (order is ChildOrder childOrder && !string.IsNullOrEmpty(childOrder.ParentOrderId))
                {
                    _orders.TryGetValue(childOrder.ParentOrderId, out var parent);
                    if (parent is Order parentOrder)
                    {
                        if (old is ChildOrder oldChild)
                            parentOrder.DeleteChildOrder(oldChild);
                        parentOrder.AddChildOrder(childOrder);
                    }
                }
            }

            if (old != null && !ReferenceEquals(old, order))
                old.FireOrderUpdateEvent(order);

            FireOrderUpdate(new OrderUpdate(order, old == null ? Operation.Create : Operation.Update));
        }

        /// <summary>
        /// Builds the order an execution report describes and adds it. A report that names a
        /// parent (OrigClientOrderID other than its own id) gives a child order.
        /// </summary>
        internal BaseOrder AddOrder(FixMessage message)
        {
            var clientOrderId = DataModel.Utils.GetCurrentClientOrderId(message);
            if (string.IsNullOrEmpty(clientOrderId))
                return null;

            BaseOrder order;
            if (message.TryGet(FixTag.OrigClientOrderID, out var parentId) && !string.IsNullOrEmpty(parentId) && parentId != clientOrderId)
            {
                var child = new ChildOrder(parentId);
                child.Initialise(message);
                order = child;
            }
            else
            {
                order = new Order(message);
            }

            AddOrder(order);
            return order;
        }

        public bool DeleteOrder(string clientOrderId)
        {
            BaseOrder order;
            lock (_sync)
            {
                if (clientOrderId == null || !_orders.TryGetValue(clientOrderId, out order))
                    return false;

                _orders.Remove(clientOrderId);

                if (order is ChildOrder child && child.ParentOrderId != null && _orders.TryGetValue(child.ParentOrderId, out var parent) && parent is Order parentOrder)
                    parentOrder.DeleteChildOrder(child);
            }

            FireOrderUpdate(new OrderUpdate(order, Operation.Delete));
            return true;
        }

        /// <summary>
        /// Removes every order and execution, reporting each order as deleted.
        /// </summary>
        public void Clear()
        {
            List<BaseOrder> orders;
            lock (_sync)
            {
                orders = new List<BaseOrder>(_orders.Values);
                _orders.Clear();
                _executions.Clear();
            }

            foreach (var order in orders)
                FireOrderUpdate(new OrderUpdate(order, Operation.Delete));
        }

        public void AmendOrder(BaseOrder order)
        {
            AmendOrderRequested?.Invoke(order);
        }

        public void SendWaveOrder(BaseOrder order)
        {
            SendWaveOrderRequested?.Invoke(order);
        }

        /// <summary>
        /// Sum of the total sizes of the parent's child orders whose status passes useStatus.
        /// </summary>
        public int GetCumulativeChildOrderSize(string parentOrderId, Predicate<string> useStatus)
        {
            var parent = GetOrder(parentOrderId) as Order;
            if (parent == null)
                return 0;

            decimal size = 0;
            foreach (var child in parent.GetChildOrders())
                if (useStatus == null || useStatus(child.StatusCode))
                    size += child.SizeTotal;

            return (int)size;
        }

        private void FireOrderUpdate(OrderUpdate update)
        {
            OrderUpdateEvent?.Invoke(update);
        }

        public void Dispose()
        {
            _orderLoader.Dispose();
        }
    }
}
