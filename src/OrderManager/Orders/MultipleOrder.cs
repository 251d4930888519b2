/*
 * Presents a group of OTC orders as one order. Init indexes the children by deal ID, takes their
 * shared quantity and distances (with NaN or decimal.MinValue where they differ) and subscribes to
 * each child's updates. Setting a value pushes it to the children, and placing or deleting runs on
 * each child in turn. Child updates are sorted into accepted and rejected sets, then
 * FireBaseOrderUpdateEvent is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.Business.OrderManager.OrderTypes;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using BaseOrder = CALRIRIX.Business.TradeBook.DataModel.BaseOrder;
using Order = CALRIRIX.Business.TradeBook.DataModel.Order;

namespace CALRIRIX.Business.OrderManager.Orders
{
    public class MultipleOrder : L2Order_OTC, IOrder
    {
        /// <summary>
        /// One manager, obtained with unitTest false when the type is first used, is shared by all
        /// groups and handed to the base constructor.
        /// </summary>
        private static L2OrderManager _orderManager = L2OrderManager.GetInstance(unitTest: false);
        /// <summary>
        /// Each call of PlaceOrderWithOptionalOrderId or DeleteOrder starts tracking from empty.
        /// </summary>
        private Dictionary<string, L2Order> _acceptedOrders = new Dictionary<string, L2Order>();
        private Dictionary<string, L2Order> _rejectedOrders = new Dictionary<string, L2Order>();
        /// <summary>
        /// Keyed by each child's BaseOrder.DealID; if children share a deal ID, only the last one
        /// is kept.
        /// </summary>
        private readonly Dictionary<string, L2Order_OTC> _orders = new Dictionary<string, L2Order_OTC>();

        /// <summary>
        /// NaN here, like decimal.MinValue for the quantity, marks that the children hold different
        /// values.
        /// </summary>
        private double _limitDistance = double.NaN;
        private decimal _Quantity = decimal.MinValue;
        private double _stopDistance = double.NaN;
        private double _trailingStep = double.NaN;

        /// <summary>
        /// The first child supplies the base order, so an empty list throws before Init runs.
        /// </summary>
        public MultipleOrder(List<L2Order_OTC> orders, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService) : base(_orderManager, orders[0].BaseOrder, userManager, instrumentDefinitionService)
        {
            this.Init(orders);
        }

        private void Init(List<L2Order_OTC> orders)
        {
            // The first order's values are the group's values until another order differs.
            _Quantity = orders[0].Quantity;
            _limitDistance = orders[0].LimitDistance;
            _stopDistance = orders[0].StopDistance;
            _trailingStep = orders[0].TrailingStep;
            foreach (var order in orders)
            {
                this._orders[order.BaseOrder.DealID] = order;

                // Once a field holds its marker it stays there, because later comparisons against
                // NaN or MinValue are unequal. For example, quantities 5, 5, 7 leave MinValue.
                if (order.Quantity != _Quantity)
                {
                    _Quantity = decimal.MinValue;
                }

                if (order.LimitDistance != _limitDistance)
                {
                    _limitDistance = Double.NaN;
                }

                if (order.StopDistance != _stopDistance)
                {
                    _stopDistance = Double.NaN;
                }

                if (order.TrailingStep != _trailingStep)
                {
                    _trailingStep = Double.NaN;
                }

                order.BaseOrderUpdateEvent += new SingleParamDelegate<L2Order>(SomeOrderUpdated);
            }
            
            // Set after the children and shared values are in place; the type object receives this
            // group.
            this.Type = new MultipleOrderType(this);
        }


        public bool SmartRouted => false;

        /// <summary>
        /// Each read returns a new list copied from the dictionary.
        /// </summary>
        public List< L2Order> AcceptedOrders
        {
            get
            {
                var list = new List<L2Order>();
                list.AddRange(_acceptedOrders.Values);
                return list;
            }
        }

        public List<L2Order > RejectedOrders
        {
            get
            {
                var list = new List<L2Order>();
                list.AddRange(_rejectedOrders.Values);
                return list;
            }
        }

        public List<L2Order_OTC> Orders
        {
            get
            {
                var list = new List<L2Order_OTC>();
                list.AddRange(_orders.Values);
                return list;
            }
        }

        /// <summary>
        /// Zero is ignored. A new value goes to every child and replaces the marker, so after 5, 5,
        /// 7, setting 6 makes the group and all children 6.
        /// </summary>
        public override decimal Quantity
        {
            get { return _Quantity; }
            set
            {
                if (_Quantity != value && value != 0.0M)
                {
                    foreach (var order in _orders.Values)
                    {
                        order.Quantity = value;
                    }

                    _Quantity = value;
                }
            }
        }

        /// <summary>
        /// When the children differ, the stored NaN never equals the new value, so every set, NaN
        /// included, is pushed to all children.
        /// </summary>
        public override double LimitDistance
        {
            get { return _limitDistance; }
            set
            {
                if (_limitDistance != value)
                {
                    foreach (var order in _orders.Values)
                    {
                        order.LimitDistance = value;
                    }
                    _limitDistance = value;
                }
            }
        }

        public override double StopDistance
        {
            get { return _stopDistance; }
            set
            {
                // NaN is stored for the group but, unlike the other distances, never pushed to the
                // children.
                if (_stopDistance != value)
                {
                    if (!Double.IsNaN(value))
                    {
                        foreach (var order in _orders.Values)
                        {
                            order.StopDistance = value;
                        }
                    }
                    _stopDistance = (value);
                }
            }
        }

        public override double TrailingStep
        {
            get { return _trailingStep; }
            set
            {
                if (_trailingStep != value)
                {
                    foreach (var order in _orders.Values)
                    {
                        order.TrailingStep = value;
                    }
                    _trailingStep = value;
                }
            }
        }

        /// <summary>
        /// Read from the instrument of whichever child the dictionary yields first, or null when
        /// there are no children.
        /// </summary>
        public override double? LimitedRiskPremiumFactor
        {
            get
            {
                double? factor = null;

                foreach (var order in _orders.Values)
                {
                    factor = order.Instrument.LRPremiumFactor;
                    break;
                }

                return factor;
            }
        }

        /// <summary>
        /// Each child update is filed under the child's LastOrder.DealID by its classified state. A
        /// Sent state files nothing, and an entry stays in a set when a later update classifies the
        /// child differently. The group update fires whatever the state.
        /// </summary>
        private void SomeOrderUpdated(L2Order order)
        {
            var state = this.GetOrderState(order);
            switch (state)
            {
                case OrderState.Accepted:
                    _acceptedOrders[order.LastOrder.DealID] = order;
                    break;
                case OrderState.Rejected:
                    _rejectedOrders[order.LastOrder.DealID] = order;
                    break;
            }
            FireBaseOrderUpdateEvent();
        }

        /// <summary>
        /// Falls back to Sent when the base order is not a BaseOrder or no listed code matches.
        /// With currentOrderStatus 0 the StatusCode decides: 9 gives Rejected and 4 stays Sent.
        /// currentOrderStatus 8 gives Rejected whatever the StatusCode.
        /// </summary>
        private OrderState GetOrderState(L2Order order)
        {
            var myBaseOrder = order.BaseOrder as BaseOrder;
            var state = OrderState.Sent;
            if (myBaseOrder != null)
            {
                switch (myBaseOrder.currentOrderStatus)
                {
                    case "0":
                        switch (myBaseOrder.StatusCode)
                        {
                            case "0":
                            case "D":
                            case "5":
                            case "B":
                            case "U0":
                            case "U8":
                            case "1":
                            case "2":
                            case "U2":
                            case "C":
                            case "3":
                            case "7":
                                state = OrderState.Accepted;
                                break;
                            case "8":
                            case "9":
                                state = OrderState.Rejected;
                                break;
                        }
                        break;
                    case "8":
                        state = OrderState.Rejected;
                        break;
                }
            }
            return state;
        }

        protected override void UpdateMarketPrices()
        {
            foreach (var order in _orders.Values)
            {
                order.MarketPrices = base.MarketPrices;
            }
        }

        /// <summary>
        /// Checks run in order, and the first failure returns false. They are: trailing stop with
        /// controlled risk, controlled risk without a premium factor, and an unknown side. Then a
        /// non-parent order needs a valid type, and a parent needs a parent status of 0, 1 or 5 and
        /// a ParentQuantity other than decimal.MinValue.
        /// </summary>
        protected override bool Validate()
        {
            if (TrailingStop && ControlledRisk)
                return false;

            if (ControlledRisk)
            {
                if (LimitedRiskPremiumFactor == null)
                    return false;
            }

            if (Side.Direction == TradeDirection.Unknown)
                return false;
            
            if (!Parent)
            {
                if(Type == null)
                    return false;

                return Type.IsValid;
            }
            else
            {
                if(ParentOrder != null)
                {
                    var baseOrder = ParentOrder as Order;
                    if(baseOrder.StatusCode != "0" && baseOrder.StatusCode != "1" && baseOrder.StatusCode != "5")
                    {
                        return false;
                    }
                }

                if (ParentQuantity == decimal.MinValue)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Both tracking sets are emptied first so they collect only this round's replies. Each
        /// child gets the group's ControlledRisk before it is placed without an order ID. The
        /// returned deal ID is the last child's, or null when there are no children.
        /// </summary>
        public override string PlaceOrderWithOptionalOrderId(string orderId = null)
        {
            string tempDealID = null;
            _acceptedOrders = new Dictionary<string, L2Order>();
            _rejectedOrders = new Dictionary<string, L2Order>();
            foreach (var order in _orders.Values)
            {
            
               order.ControlledRisk = ControlledRisk;
              
                tempDealID = order.PlaceOrderWithOptionalOrderId();
            }
            return tempDealID;
            
        }

        /// <summary>
        /// Empties the tracking sets, then deletes each child. Returns the last child's result, or
        /// null when there are no children.
        /// </summary>
        public override string DeleteOrder()
        {
            string tempDealID = null;
            _acceptedOrders = new Dictionary<string, L2Order>();
            _rejectedOrders = new Dictionary<string, L2Order>();
            foreach (var order in _orders.Values)
            {
                tempDealID = order.DeleteOrder();
            }
            return tempDealID;

        }

        /// <summary>
        /// Fixed text for the group; the real deal IDs belong to the children.
        /// </summary>
        public string DealID
        {
            get { return "Multiple"; }
        }

        /// <summary>
        /// Handlers added through IOrder are dropped, so group updates reach listeners only through
        /// FireBaseOrderUpdateEvent, called from SomeOrderUpdated.
        /// </summary>
        event TwoParamsDelegate<IOrder,IOrder> IOrder.OrderUpdateEvent
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Account, Name and StopType come from the base class, which was built on the first
        /// child's base order.
        /// </summary>
        public string Account
        {
            get { return base.AccountAsString(); }
        }

        public string Name
        {
            get { return base.Symbol; }
        }

        public string StopType
        {
            get { return base.GetStopType(); }
        }
    }
}
