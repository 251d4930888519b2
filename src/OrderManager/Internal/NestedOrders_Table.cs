/*
 * Keeps a locked map from order-type id to NestedOrder_Descriptor, built from incoming exchange
 * orders, and answers lookups over it. UpdateOrders is the only path that adds or removes entries.
 * It passes each order to the descriptor for its type, creates a descriptor for an unseen type,
 * drops one that reports itself deleted, and raises OrderTableUpdated when anything changed. The
 * table subscribes to each descriptor it holds. It relays that descriptor's order-type update as
 * OrderTableUpdated and its time-in-force update as OrderItemUpdated with the type's id. Most read
 * members take the same lock, and the ones that return lists build a fresh list while holding it.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.GeneralFunctionLibrary;
using System.Diagnostics;

namespace CALRIRIX.Business.OrderManager.Internal
{
    [DebuggerDisplay("{_orders.Count}")]
    public class NestedOrders_Table
    {
        /// <summary>
        /// Raised after UpdateOrders changes the table, after Clear, and when a held descriptor
        /// raises its order-type update.
        /// </summary>
        public event EventHandler<System.EventArgs<NestedOrders_Table>> OrderTableUpdated;
        /// <summary>
        /// Carries the order-type id of a held descriptor that raised its time-in-force update.
        /// </summary>
        public event EventHandler<System.EventArgs<string>> OrderItemUpdated;

        /// <summary>
        /// Builds a new list of the non-algorithmic order types as id and display-name pairs under
        /// the lock, so callers can enumerate it while the table keeps changing.
        /// </summary>
        internal IEnumerable<DisplayItem<string, string>> OrderTypes
        {
            get
            {
                IList<DisplayItem<string, string>> tempList;

                lock (_orders)
                {
                    tempList = new List<DisplayItem<string, string>>();
                    foreach (NestedOrder_Descriptor desc in _orders.Values)
                    {
                        if (desc.IsAlgorithmicOrder)
                            continue;

                        tempList.Add(new DisplayItem<string, string>(desc.OrderTypeID, desc.DisplayName));
                    }
                }

                return tempList;
            }
        }

        /// <summary>
        /// Same as OrderTypes but keeps only the algorithmic order types, so the two properties
        /// split the entries by IsAlgorithmicOrder.
        /// </summary>
        internal IEnumerable<DisplayItem<string, string>> AlgorithmicOrderTypes
        {
            get
            {
                IList<DisplayItem<string, string>> tempList = new List<DisplayItem<string, string>>();

                lock (_orders)
                {
                    foreach (NestedOrder_Descriptor desc in _orders.Values)
                    {
                        if (!desc.IsAlgorithmicOrder)
                            continue;

                        tempList.Add(new DisplayItem<string, string>(desc.OrderTypeID, desc.DisplayName));
                    }
                }

                return tempList;
            }
        }

        /// <summary>
        /// Picks the order type with the smallest Position, or null when the table is empty.
        /// </summary>
        internal string DefaultOrderType
        {
            get
            {
                int lowestPosition = int.MaxValue;
                string bestOrderTypeID = null;

                lock (_orders)
                {
                    foreach(NestedOrder_Descriptor desc in _orders.Values)
                    {
                        // The first descriptor seeds the search, so any Position can win, even
                        // int.MaxValue.
                        if (bestOrderTypeID == null)
                        {
                            bestOrderTypeID = desc.OrderTypeID;
                            lowestPosition = desc.Position;
                            continue;
                        }

                        // Strict less-than keeps the earlier descriptor on a tie: positions 3, 1,
                        // 1 in enumeration order give the first type at position 1.
                        if (desc.Position < lowestPosition)
                        {
                            lowestPosition = desc.Position;
                            bestOrderTypeID = desc.OrderTypeID;
                        }
                    }
                }

                return bestOrderTypeID;
            }
        }

        /// <summary>
        /// Orders with no GlobalOrder are ignored, because the table is keyed by
        /// GlobalOrder.OrderType.OrderTypeID.
        /// </summary>
        public void UpdateOrders(ExchangeOrder_Descriptor order)
        {
            if (order == null)
                return;

            if (order.GlobalOrder == null)
                return;

            bool bUpdated = false;

            lock (_orders)
            {
                if (_orders.ContainsKey(order.GlobalOrder.OrderType.OrderTypeID))
                {
                    NestedOrder_Descriptor desc = _orders[order.GlobalOrder.OrderType.OrderTypeID];

                    // An existing descriptor decides for itself whether the order changed it, and
                    // its answer becomes the table's change flag.
                    bUpdated = desc.UpdateOrders(order);

                    // Handlers are detached before the entry is removed, so a dropped descriptor
                    // no longer raises events into this table; the removal counts as a change.
                    if (desc.Deleted)
                    {
                        desc.UpdateOrderTypeEvent -= new EventHandler<System.EventArgs<NestedOrder_Descriptor>>(NestedOrderUpdateEvent);
                        desc.UpdateTIFEvent -= new EventHandler<System.EventArgs<NestedOrder_Descriptor>>(NestedOrderTifUpdateEvent);

                        _orders.Remove(order.GlobalOrder.OrderType.OrderTypeID);
                        bUpdated = true;
                    }
                }
                else if(!order.Deleted)
                {
                    // A deleted order for a type not yet in the table adds nothing and raises no
                    // event.
                    NestedOrder_Descriptor desc = new NestedOrder_Descriptor(order);
                    _orders.Add(desc.OrderTypeID, desc);

                    desc.UpdateOrderTypeEvent += new EventHandler<System.EventArgs<NestedOrder_Descriptor>>(NestedOrderUpdateEvent);
                    desc.UpdateTIFEvent += new EventHandler<System.EventArgs<NestedOrder_Descriptor>>(NestedOrderTifUpdateEvent);

                    bUpdated = true;
                }
            }

            // The event goes out through FireEventAsync after the lock has been released.
            if (bUpdated)
            {
                EventHelper.FireEventAsync(OrderTableUpdated, this);
            }
        }

        private void NestedOrderUpdateEvent(object sender, System.EventArgs<NestedOrder_Descriptor> e)
        {
            NestedOrder_Descriptor desc = e.Value;

            //descriptor has already been added to the current list so
            //no need to add it here.

            EventHelper.FireEvent(OrderTableUpdated, this);
        }

        /// <summary>
        /// Turns a descriptor's time-in-force update into OrderItemUpdated, carrying only that
        /// descriptor's OrderTypeID.
        /// </summary>
        private void NestedOrderTifUpdateEvent(object sender, System.EventArgs<NestedOrder_Descriptor> e)
        {
            NestedOrder_Descriptor desc = e.Value;

            EventHelper.FireEvent(OrderItemUpdated, desc.OrderTypeID);
        }

        /// <summary>
        /// Scans the values for a matching OrderTypeID instead of using the key lookup; an unknown
        /// or null orderType falls through to the empty string.
        /// </summary>
        internal string DefaultTimeInForce(string orderType)
        {
            lock (_orders)
            {
                foreach (NestedOrder_Descriptor desc in _orders.Values)
                {
                    if (desc.OrderTypeID == orderType)
                    {
                        return desc.DefaultTimeInForce;
                    }
                }
            }

            return ""; //there exists an environment where empty tifs are allowed.
        }

        /// <summary>
        /// The null check comes first because Dictionary.ContainsKey throws on a null key. A null
        /// or unknown id gives null; otherwise the descriptor's TimeInForceExpiresSameDay value is
        /// returned.
        /// </summary>
        internal IEnumerable<DisplayItem<string, string>> TimeInForceExpiresSameDay(string strOrderTypeID)
        {
            if (strOrderTypeID == null)
                return null;

            lock(_orders)
            {
                if (_orders.ContainsKey(strOrderTypeID))
                {
                    return _orders[strOrderTypeID].TimeInForceExpiresSameDay;
                }
            }

            return null;
        }

        /// <summary>
        /// Same lookup as TimeInForceExpiresSameDay, but it returns the descriptor's TimeInForce
        /// value.
        /// </summary>
        internal IEnumerable<DisplayItem<string, string>> TimeInForce(string strOrderTypeID)
        {
            if (strOrderTypeID == null)
                return null;

            lock (_orders)
            {
                if (_orders.ContainsKey(strOrderTypeID))
                {
                    return _orders[strOrderTypeID].TimeInForce;
                }
            }

            return null;
        }

        /// <summary>
        /// Empties the map under the lock, then raises OrderTableUpdated through FireEvent rather
        /// than FireEventAsync.
        /// </summary>
        internal void Clear()
        {
            lock (_orders)
            {
                _orders.Clear();
            }

            EventHelper.FireEvent(OrderTableUpdated, this);
        }

        /// <summary>
        /// Returns null when no entry has this id.
        /// </summary>
        public NestedOrder_Descriptor GetOrderType(string id)
        {
            NestedOrder_Descriptor order = null;

            if (_orders.ContainsKey(id))
            {
                order = _orders[id];
            }

            return order;
        }

        /// <summary>
        /// Returns true at the first algorithmic descriptor; the unbraced lock covers the whole
        /// foreach.
        /// </summary>
        public bool GetSupportsAlgorithmicTrading()
        {
            lock (_orders)
            foreach(NestedOrder_Descriptor order in _orders.Values)
            {
                if (order.IsAlgorithmicOrder)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Adds one name per algorithmic descriptor in enumeration order, so descriptors that share
        /// a GroupName produce repeated entries.
        /// </summary>
        public List<string> GetAlgorithmicGroupNames()
        {
            List<string> groupNames = new List<string>();

            lock (_orders)
            foreach(NestedOrder_Descriptor order in _orders.Values)
            { 
                if (!order.IsAlgorithmicOrder)
                    continue;

                groupNames.Add(order.GroupName);
            }

            return groupNames;
        }

        /// <summary>
        /// Keyed by order-type id; it is also the lock object for every locked member.
        /// </summary>
        private readonly Dictionary<string, NestedOrder_Descriptor> _orders = new Dictionary<string, NestedOrder_Descriptor>();
    }//end class NestedOrders_Table
}
