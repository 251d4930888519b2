/*
 * Presents a group of OTC L2 orders as one order type. The constructor scans the orders: the first
 * sets the group's type, time in force, limit and stop. Any later order that differs clears that
 * value to null or NaN. The common limit and stop, or NaN, are then written into the group type.
 * Setting LimitPrice or StopPrice on the group pushes the value down to each order whose type
 * accepts it.
 */
using CALRIRIX.Business.OrderManager.Orders;
using CALRIRIX.Business.OrderManager.TimeInForces;
using CALRIRIX.Business.TradeBook;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using System;

namespace CALRIRIX.Business.OrderManager
{
    public class MultipleOrderType : OrderType, IOrderType_LimitPrice, IValidatable, IOrderType_StopPrice
    {
        private MultipleOrder _order;
        /// <summary>
        /// NaN means either that no order has a limit or that the orders disagree.
        /// </summary>
        private double _limit = double.NaN;
        private double _stop = double.NaN;
        /// <summary>
        /// Null once two orders have different type IDs; otherwise built from the first order's
        /// type through Clone.
        /// </summary>
        private OrderType _groupType = null;

        public MultipleOrderType(MultipleOrder order)
            : base(null)
        {
            _order = order;

            // Each flag is set when its value turns out to differ between orders; once all four
            // are set, the scan stops early.
            bool b_limitDifferent = false;
            bool b_stopDifferent = false;
            bool b_Tif = false;
            bool b_type = false;

            bool limitFirst = true;
            bool stopFirst = true;
            bool timeInForceFirst = true;
            bool typeChecking = true;

            foreach (L2Order_OTC o in order.Orders)
            {
                if (typeChecking)
                {
                    typeChecking = false;
                    _groupType = Clone(o.Type, o.Instrument);
                }
                else
                {
                    // Once cleared, the null stays, so one mismatch anywhere leaves the group
                    // without a type.
                    if (_groupType == null || _groupType.ID != o.Type.ID)
                    {
                        _groupType = null;
                        b_type = true;
                    }
                }

                if (timeInForceFirst)
                {
                    timeInForceFirst = false;
                    _TIF = ClassFactory.CreateInstance(o.Type.TimeInForce.TimeInForceID) as TimeInForce;
                }
                else
                {
                    if (_TIF == null || _TIF.TimeInForceID != o.Type.TimeInForce.TimeInForceID)
                    {
                        _TIF = null;
                        b_Tif = true;
                    }
                }

                // Orders whose type has no limit are skipped here, so limits of 10, 10 and an
                // order type without a limit give 10, while 10, 10, 12 give NaN.
                if (o.Type is IOrderType_LimitPrice limitType)
                {
                    if (limitFirst)
                    {
                        _limit = limitType.LimitPrice;
                        limitFirst = false;
                    }
                    else
                    {
                        if (_limit != limitType.LimitPrice)
                        {
                            _limit = double.NaN;
                            b_limitDifferent = true;
                        }
                    }
                }

                if (o.Type is IOrderType_StopPrice stopType)
                {
                    if (stopFirst)
                    {
                        _stop = stopType.StopPrice;
                        stopFirst = false;
                    }
                    else
                    {
                        if (_stop != stopType.StopPrice)
                        {
                            _stop = double.NaN;
                            b_stopDifferent = true;
                        }
                    }
                }

                // Nothing can change once every value is mixed, so the remaining orders need not
                // be read.
                if (b_limitDifferent && b_Tif && b_type && b_stopDifferent)
                    break;
            }

            // Writes the common stop and limit into the group type, or NaN when they are mixed.
            if (_groupType is IOrderType_StopPrice stopPrice)
            {
                stopPrice.StopPrice = _stop;
            }

            if(_groupType is IOrderType_LimitPrice limitPrice)
            {
                limitPrice.LimitPrice = _limit;
            }
        }

        public string GroupID
        {
            get { return GroupType != null ? GroupType.ID : string.Empty; }
        }

        public OrderType GroupType
        {
            get { return _groupType; }
        }

        public double LimitPrice
        {
            get
            {
                return _limit;
            }
            set
            {
                // The orders are touched only when the value differs from the stored one; types
                // without a limit price keep theirs.
                if (_limit != value)
                {
                    foreach (L2Order_OTC otc in _order.Orders)
                    {
                        IOrderType_LimitPrice t_limit = otc.Type as IOrderType_LimitPrice;
                        if (t_limit != null)
                        {
                            t_limit.LimitPrice = value;
                        }
                    }
                }
                _limit = value;
            }
        }

        public double StopPrice
        {
            get
            {
                return _stop;
            }
            set
            {
                if (_stop != value)
                {
                    foreach (L2Order_OTC otc in _order.Orders)
                    {
                        IOrderType_StopPrice t_stop = otc.Type as IOrderType_StopPrice;
                        if (t_stop != null)
                        {
                            t_stop.StopPrice = value;
                        }
                    }
                }
                _stop = value;
            }
        }

        /// <summary>
        /// Indexes the first order, so the group must hold at least one.
        /// </summary>
        public OrderType OrderTypeOfFirst
        {
            get
            {
                return _order.Orders[0].Type;
            }
        }

        internal override string DisplayName
        {
            get
            {
                // Resolves to the fixed string "MultipleOrderType", which also serves as
                // OrderTypeID.
                return "" + Type;
            }
        }

        internal override string OrderTypeID
        {
            get { return DisplayName; }
        }

        public static string Type
        {
            get { return "MultipleOrderType"; }
        }
    }
}
