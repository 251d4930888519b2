/*
 * Gathers, for one order type, the time-in-force descriptors seen across exchange orders of that
 * type, and picks a default time in force from the order with the lowest position. The constructor
 * seeds it from one exchange order. UpdateOrders then adds or removes each later order's time in
 * force. Each distinct time in force, plus at most one null entry, counts once toward a reference
 * count that decides Deleted. It also listens to its order-type descriptor and to each stored
 * time-in-force descriptor, re-raising their changes as UpdateOrderTypeEvent and UpdateTIFEvent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CALRIRIX.Business.OrderManager.Internal;
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business.OrderManager
{
    [DebuggerDisplay("{DisplayName}")]
    public class NestedOrder_Descriptor
    {
        readonly GlobalOrder_Descriptor _globalOrderDescriptor;
        readonly OrderTypeID_Descriptor _orderTypeIdDescriptor;
        /// <summary>
        /// Keyed by the descriptor's TIF string, so two descriptors with the same TIF count as one
        /// entry and only the first is stored and listened to.
        /// </summary>
        readonly Dictionary<string, TimeInForce_Descriptor> _timeInForceDescriptors = new Dictionary<string, TimeInForce_Descriptor>();
        /// <summary>
        /// Time in force of the order that set _position. It is null when that order had none, or
        /// when the stored default is removed and no other entry remains.
        /// </summary>
        TimeInForce_Descriptor _defaultTimeInForceDescriptor;
        /// <summary>
        /// Set once at least one order with no time in force has been added; it adds one to
        /// _orderRefCount in total, not one per such order.
        /// </summary>
        bool _nullTifOrder = false;
        /// <summary>
        /// Number of distinct entries: one per key in _timeInForceDescriptors, plus one while
        /// _nullTifOrder is set. Deleted becomes true when it reaches zero.
        /// </summary>
        int _orderRefCount = 0;
        /// <summary>
        /// Lowest position seen. It starts at int.MaxValue so that any real order position compares
        /// lower in UpdateOrders.
        /// </summary>
        int _position = int.MaxValue;

        internal NestedOrder_Descriptor(ExchangeOrder_Descriptor exchangeOrderDescriptor)
        {
            // With no exchange order or no global order, every field stays unset: OrderTypeID and
            // DisplayName return null and Deleted returns true.
            if (exchangeOrderDescriptor == null) return;
            if (exchangeOrderDescriptor.GlobalOrder == null) return;

            _globalOrderDescriptor = exchangeOrderDescriptor.GlobalOrder;
            _orderTypeIdDescriptor = exchangeOrderDescriptor.GlobalOrder.OrderType;

            if (_orderTypeIdDescriptor != null)
            {
                _orderTypeIdDescriptor.UpdateEvent += OrderTypeIdDescriptorOnUpdateEvent;
            }

            // Counts the first order, so a descriptor built with an order type starts with
            // _orderRefCount at 1 and is not Deleted unless the order type itself is deleted.
            AddTimeInForce(exchangeOrderDescriptor.GlobalOrder.TIF);

            _position = exchangeOrderDescriptor.Position;
            // The default is taken unconditionally here; UpdateOrders replaces it only for a lower
            // position.
            _defaultTimeInForceDescriptor = exchangeOrderDescriptor.GlobalOrder.TIF;
        }

        internal string OrderTypeID
        {
            get
            {
                if (_orderTypeIdDescriptor != null)
                {
                    return _orderTypeIdDescriptor.OrderTypeID;
                }

                return null;
            }
        }

        internal string DisplayName
        {
            get
            {
                if (_orderTypeIdDescriptor != null)
                {
                    return _orderTypeIdDescriptor.DisplayName;
                }

                return null;
            }
        }

        /// <summary>
        /// True when there is no order type, when the order type is marked deleted, or when every
        /// counted time-in-force entry has been removed.
        /// </summary>
        internal bool Deleted
        {
            get
            {
                if (_orderTypeIdDescriptor == null) return true;
                if (_orderTypeIdDescriptor.Deleted) return true;

                return (_orderRefCount == 0);
            }
        }

        internal int Position
        {
            get { return _position; }
        }

        internal string DefaultTimeInForce
        {
            get
            {
                if (_defaultTimeInForceDescriptor != null)
                {
                    return _defaultTimeInForceDescriptor.TIF;
                }

                return null;
            }
        }

        /// <summary>
        /// Builds a fresh snapshot under the lock, so callers can enumerate it while other threads
        /// change the dictionary. Only entries whose ExpiresSameDay is true are included.
        /// </summary>
        internal IList<DisplayItem<string, string>> TimeInForceExpiresSameDay
        {
            get
            {
                IList<DisplayItem<string, string>> ret = null;
                
                lock (_timeInForceDescriptors)
                {
                    ret = new List<DisplayItem<string, string>>();

                    foreach (TimeInForce_Descriptor tifDescriptor in _timeInForceDescriptors.Values)
                    {
                        if (tifDescriptor.ExpiresSameDay)
                        {
                            ret.Add(new DisplayItem<string, string>(tifDescriptor.TIF, tifDescriptor.DisplayName));
                        }
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// Same snapshot as TimeInForceExpiresSameDay but without the filter; each item pairs TIF
        /// with DisplayName, and the null time-in-force entry never appears.
        /// </summary>
        internal IList<DisplayItem<string, string>> TimeInForce
        {
            get
            {
                IList<DisplayItem<string, string>> ret = null;
                
                lock (_timeInForceDescriptors)
                {
                    ret = new List<DisplayItem<string, string>>();

                    foreach (TimeInForce_Descriptor tifDescriptor in _timeInForceDescriptors.Values)
                    {
                        ret.Add(new DisplayItem<string, string>(tifDescriptor.TIF, tifDescriptor.DisplayName));
                    }
                }

                return ret;
            }
        }

        internal event EventHandler<EventArgs<NestedOrder_Descriptor>> UpdateOrderTypeEvent;
        internal event EventHandler<EventArgs<NestedOrder_Descriptor>> UpdateTIFEvent;

        private void OrderTypeIdDescriptorOnUpdateEvent(object sender, EventArgs<OrderTypeID_Descriptor> e)
        {
            OrderTypeID_Descriptor descriptor = e.Value;
            // Ignores events from any descriptor other than the stored order-type descriptor.
            if (_orderTypeIdDescriptor == null || descriptor != _orderTypeIdDescriptor) return;

            if (UpdateOrderTypeEvent != null)
            {
                UpdateOrderTypeEvent(this, new EventArgs<NestedOrder_Descriptor>(this));
            }
        }

        /// <summary>
        /// Reacts only to deletion. A stored time in force marked Deleted is removed and
        /// UpdateTIFEvent is raised; other updates, and events for TIF codes not stored, are
        /// ignored. The event is raised after the lock is released.
        /// </summary>
        private void TimeInForceDescriptorOnUpdateEvent(object sender, EventArgs<TimeInForce_Descriptor> e)
        {
            TimeInForce_Descriptor updatedTimeInForceDescriptor = e.Value;
            if (updatedTimeInForceDescriptor == null) return;

            bool change = false;

            lock (_timeInForceDescriptors)
            {
                if (_timeInForceDescriptors.ContainsKey(updatedTimeInForceDescriptor.TIF))
                {
                    if (updatedTimeInForceDescriptor.Deleted)
                    {
                        change = RemoveTimeInForce(updatedTimeInForceDescriptor);
                    }
                }
            }

            if (change)
            {
                if (UpdateTIFEvent != null) UpdateTIFEvent(this, new EventArgs<NestedOrder_Descriptor>(this));
            }
        }

        /// <summary>
        /// Applies one exchange order of this order type. A deleted order removes its time-in-force
        /// entry; otherwise the entry is added, and if the order's position is lower than any seen
        /// so far, that order supplies the default. Returns true, and raises UpdateTIFEvent, when
        /// anything changed. Example: with _position at 3, an order at position 1 with TIF "A" sets
        /// _position to 1 and the default to A, even if A was already stored.
        /// </summary>
        internal bool UpdateOrders(ExchangeOrder_Descriptor order)
        {
            if (order == null) return false;
            if (order.GlobalOrder == null) return false;
            // Orders of another order type are rejected by comparing order type IDs.
            if (order.GlobalOrder.OrderType.OrderTypeID != OrderTypeID) return false;

            bool change = false;

            lock (_timeInForceDescriptors)
            {
                // Removal leaves _position unchanged, so a later order must have a position lower
                // than the removed one to replace the default.
                if (order.Deleted)
                {
                    change = RemoveTimeInForce(order.GlobalOrder.TIF);
                }
                else
                {
                    change = AddTimeInForce(order.GlobalOrder.TIF);

                    if (_position > order.Position)
                    {
                        _position = order.Position;
                        _defaultTimeInForceDescriptor = order.GlobalOrder.TIF;

                        change = true;
                    }
                }
            }

            if (change)
            {
                EventHelper.FireEvent(UpdateTIFEvent, this);
            }

            return change;
        }

        /// <summary>
        /// Does no locking itself; UpdateOrders calls it under the dictionary lock. Returns true
        /// only when a new entry was counted, so a second null or an already stored TIF code
        /// changes nothing.
        /// </summary>
        bool AddTimeInForce(TimeInForce_Descriptor timeInForceDescriptor)
        {
            if (timeInForceDescriptor == null)
            {
                if (!_nullTifOrder)
                {
                    _nullTifOrder = true;
                    _orderRefCount++;
                    return true;
                }
            }
            else
            {
                if (!_timeInForceDescriptors.ContainsKey(timeInForceDescriptor.TIF))
                {
                    _timeInForceDescriptors.Add(timeInForceDescriptor.TIF, timeInForceDescriptor);
                    // Subscribes so that a later deletion of this descriptor removes it through
                    // TimeInForceDescriptorOnUpdateEvent.
                    timeInForceDescriptor.UpdateEvent += TimeInForceDescriptorOnUpdateEvent;
                    _orderRefCount++;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reverse of AddTimeInForce. It looks up the entry by TIF code, unsubscribes the stored
        /// descriptor (which may be a different instance with the same code) and decrements the
        /// count. Returns false when nothing was stored for that code.
        /// </summary>
        bool RemoveTimeInForce(TimeInForce_Descriptor timeInForceDescriptor)
        {
            if (timeInForceDescriptor == null)
            {
                if (_nullTifOrder)
                {
                    _nullTifOrder = false;
                    _orderRefCount--;

                    return true;
                }
            }
            else
            {
                if (_timeInForceDescriptors.ContainsKey(timeInForceDescriptor.TIF))
                {
                    _timeInForceDescriptors[timeInForceDescriptor.TIF].UpdateEvent -= TimeInForceDescriptorOnUpdateEvent;
                    _timeInForceDescriptors.Remove(timeInForceDescriptor.TIF);
                    _orderRefCount--;

                    // A new default is chosen only when the removed descriptor equals the current
                    // default. The replacement is the first remaining dictionary entry, or null if
                    // none remain.
                    if (_defaultTimeInForceDescriptor == timeInForceDescriptor)
                    {
                        _defaultTimeInForceDescriptor = null;

                        foreach (TimeInForce_Descriptor descriptor in _timeInForceDescriptors.Values)
                        {
                            _defaultTimeInForceDescriptor = descriptor;
                            break;
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when the global order carries a non-empty group name.
        /// </summary>
        public bool IsAlgorithmicOrder
        {
            get { return !String.IsNullOrEmpty(_globalOrderDescriptor.GroupName); }
        }

        public string GroupName
        {
            get { return _globalOrderDescriptor.GroupName.ToUpper(); }
        }

        /// <summary>
        /// Null for an unknown ID; reads without taking the lock.
        /// </summary>
        public TimeInForce_Descriptor GetTimeInForce(string id)
        {
            TimeInForce_Descriptor descriptor;
            _timeInForceDescriptors.TryGetValue(id, out descriptor);
            return descriptor;
        }
    }
}
