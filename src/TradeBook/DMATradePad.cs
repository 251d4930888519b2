/*
 * Keeps one side's book as the total remaining size at each price, updated from the add, update
 * and delete notices that TradePadHandler receives from its shared TradePad. Each change runs
 * under the lock on the price dictionary. When a change alters the book, FireUpdate reports the
 * price and its new total, then raises the base TradeUpdateEvent. Readers get a copy or a single
 * value taken under that same lock.
 */
using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary.Delegates;

namespace CALRIRIX.Business.TradeBook
{
    public class DMATradePad : TradePadHandler
    {
        public event TwoParamsDelegate<decimal, decimal> PublicOrderUpdate;

        /// <summary>
        /// Maps price to the summed SizeLeft at that price; it is also the SyncRoot object that
        /// every lock in this class and its base uses.
        /// </summary>
        private Dictionary<decimal, decimal> _publicOrders = new Dictionary<decimal, decimal>();

        public DMATradePad(CALRIRIX.GeneralFunctionLibrary.EnumTypes.TradeDirection side)
            : base(side)
        {
        }

        /// <summary>
        /// Runs under SyncRoot. An order with no size left returns false, so nothing fires;
        /// otherwise, for example, orders of 100 then 50 at 10.5 give a total of 150.
        /// </summary>
        protected override bool privateAddOrder(DataModel.BaseOrder order)
        {
            if (order.SizeLeft > 0)
            {
                if (_publicOrders.ContainsKey(order.Price))
                {
                    _publicOrders[order.Price] = _publicOrders[order.Price] + order.SizeLeft;
                    return true;
                }
                else
                {
                    _publicOrders.Add(order.Price, order.SizeLeft);
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// Takes an order's old size back out: from 150 at 10.5, removing 50 leaves 100, and
        /// removing 150 drops the price. An unknown price or a zero size returns false.
        /// </summary>
        protected override bool privateRemoveOrder(DataModel.BaseOrder order)
        {

            if (order.SizeLeft > 0)
            {
                if (_publicOrders.ContainsKey(order.Price))
                {
                    // ok, there is already a public order at this price
                    if (GeneralFunctionLibrary.MathsHelper.DecimalsEqual(_publicOrders[order.Price], order.SizeLeft))
                    {
                        // this order brings our public size to 0 for this price so remove it
                        _publicOrders.Remove(order.Price);
                        return true;
                    }
                    else
                    {
                        // otherwise subtract this order from our public size
                        _publicOrders[order.Price] = _publicOrders[order.Price] - order.SizeLeft;
                        return true;
                    }
                }

            }

            return false;
        }

        protected override void FireUpdate(DataModel.BaseOrder order)
        {
            TwoParamsDelegate<decimal, decimal> update = PublicOrderUpdate;
            if (update != null)
            {
                decimal size = 0;

                lock (SyncRoot)
                {
                    // A price that has left the book reports size 0.
                    _publicOrders.TryGetValue(order.Price, out size);
                }

                update(order.Price, size);
            }
            base.FireUpdate(order);
        }

        protected override void Clear()
        {
            lock (SyncRoot)
            {
                _publicOrders.Clear();
            }
        }

        protected override object SyncRoot
        {
            get { return _publicOrders; }
        }

        public IDictionary<decimal, decimal> PublicOrders
        {
            get
            {
                // Returns a copy, so callers can enumerate it while the book keeps changing.
                lock (SyncRoot) return new Dictionary<decimal, decimal>(_publicOrders);
            }
        }

        public decimal PublicSize(decimal Price)
        {
            lock (SyncRoot)
            {
                decimal size = 0;
                if (_publicOrders.TryGetValue(Price, out size))
                {
                    return size;
                }
                return 0;
            }
        }

        protected override void DebugOut()
        {
            foreach (KeyValuePair<decimal, decimal> kvp in _publicOrders)
            {
            }
        }
    }
}
