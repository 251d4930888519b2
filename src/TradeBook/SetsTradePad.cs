/*
 * Tracks, for one trade direction, which public order keys are live, using an order's
 * IcebergPublicCode when it has one and its OrderId otherwise. TradePadHandler applies adds,
 * updates and deletes from the shared TradePad under the lock on the key dictionary. FireUpdate
 * then reports the key and whether it is still present. Callers read copies or membership checks
 * taken under that same lock.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary.Delegates;

namespace CALRIRIX.Business.TradeBook
{
    public class SetsTradePad : TradePadHandler
    {
        public event TwoParamsDelegate<string, bool> PublicOrderUpdate;

        /// <summary>
        /// Used as a set: each value equals its key.
        /// </summary>
        private Dictionary<string, string> _publicOrders = new Dictionary<string, string>();

        public SetsTradePad(CALRIRIX.GeneralFunctionLibrary.EnumTypes.TradeDirection side)
            : base(side)
        {
        }

        /// <summary>
        /// This is the list of all Public Orders we know of.
        /// </summary>
        public List<string> PublicOrders
        {
            get
            {
                // A snapshot of the keys at this moment, not a live view.
                lock (SyncRoot) return new List<string>(_publicOrders.Keys);
            }
        }

        public bool IsPublicOrder(string strPublicOrderID)
        {

            lock (SyncRoot)
            {
                return _publicOrders.ContainsKey(strPublicOrderID);
            }
        }

        protected override bool privateAddOrder(DataModel.BaseOrder order)
        {
            if (order.SizeLeft > 0)
            {
                String orderKey = Key(order);
                // Orders that share a public code collapse to one entry, so a later add with the
                // same key returns false and fires nothing.
                if (!_publicOrders.ContainsKey(orderKey))
                {
                    _publicOrders.Add(orderKey, orderKey);
                    return true;
                }
            }

            return false;
        }

        protected override bool privateRemoveOrder(DataModel.BaseOrder order)
        {
            if (order.SizeLeft > 0)
            {
                String orderKey = Key(order);
                // Returns true only when the key was present; orders with no size left are ignored
                // here, as in privateAddOrder.
                if (_publicOrders.Remove(orderKey))
                {
                    return true;
                }
            }

            return false;
        }

        protected override object SyncRoot
        {
            get { return _publicOrders; }
        }

        protected override void DebugOut()
        {
            foreach (KeyValuePair<string, string> kvp in _publicOrders)
            {
            }
        }

        protected override void Clear()
        {
            lock (SyncRoot)
            {
                _publicOrders.Clear();
            }
        }

        protected override void FireUpdate(DataModel.BaseOrder order)
        {
            TwoParamsDelegate<string, bool> update = PublicOrderUpdate;
            if (update != null)
            {
                bool isPublic = false;
                String orderKey = Key(order);

                lock (SyncRoot)
                {
                    // isPublic stays false when the change removed the key, for example after a
                    // delete.
                    if (_publicOrders.ContainsKey(orderKey))
                    {
                        isPublic = true;
                    }
                }

                update(orderKey, isPublic);
            }
        }

        private string Key(DataModel.BaseOrder order)
        {
            return order.IcebergPublicCode.Length > 0 ? order.IcebergPublicCode : order.OrderId;
        }
    }
}
