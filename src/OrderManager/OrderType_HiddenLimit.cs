/*
 * Hidden limit order type. It carries a limit price, writes it into outgoing FIX messages with
 * MaxFloor zero, takes it from a trade book order when recognised and stays invalid until the
 * price is set. Orders are matched by order type code "2" together with the hidden flag.
 */
using DataModel = CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using System.Diagnostics;
using System.Globalization;

namespace CALRIRIX.Business.OrderManager
{
    [DebuggerDisplay("{DisplayName}")]
    public class OrderType_HiddenLimit : OrderType_Order, IOrderType_LimitPrice, IValidatable, IOrderType_Hidden
    {
        /// <summary>
        /// NaN is the unset marker checked by both ProcessFixMessage and Validate.
        /// </summary>
        private double _LimitPrice = double.NaN;

        public OrderType_HiddenLimit(InstrumentDefinitionClass def)
            : base(def)
        {
        }

        internal override string DisplayName
        {
            get
            {
                return "Hidden Limit";
            }
        }

        internal override string OrderTypeID
        {
            get
            {
                return "2";
            }
        }

        internal override void ProcessFixMessage(ref FixMessage Msg, InstrumentDefinitionClass Def)
        {
            // Throws before Price or MaxFloor is set, so nothing is written for an unpriced order.
            if (double.IsNaN(LimitPrice))
            {
                throw new System.InvalidOperationException("Limit Price not set");
            }

            Msg.Set(FixTag.Price, LimitPrice.ToString(CultureInfo.InvariantCulture));
            // MaxFloor is the displayed quantity in FIX, so zero shows none of the order.
            Msg.Set(FixTag.MaxFloor, "0");

            base.ProcessFixMessage(ref Msg, Def);
        }

        internal override void ProcessOrder(IOrder orgOrder)
        {
            if (orgOrder is DataModel.BaseOrder)
            {
                DataModel.BaseOrder order = orgOrder as DataModel.BaseOrder;
                // The order's price is cast to double here; setting it fires the validation
                // change.
                this.LimitPrice = (double)order.Price;
            }
            base.ProcessOrder(orgOrder);
        }

        public static string Type
        {
            get
            {
                return "HID";
            }
        }

        new public static OrderType CreateInstance(object[] o)
        {
            OrderType t = new OrderType_HiddenLimit(o[0] as InstrumentDefinitionClass);
            return t;
        }

        new public static OrderType IsOrderType(IOrder orgOrder)
        {
            DataModel.BaseOrder order = orgOrder as DataModel.BaseOrder;
            if ((order != null) && (order.OrderTypeAsString == "2") && (order.IsHiddenOrder))
            {
                // Built without an instrument definition; the price comes from the order through
                // ProcessOrder.
                OrderType t = new OrderType_HiddenLimit(null);
                if (t != null)
                {
                    t.ProcessOrder(orgOrder);
                }
                return t;
            }

            return null;
        }

        public double LimitPrice
        {
            get { return _LimitPrice; }
            set
            {
                // Only a real change raises FireValidationChanged, so setting the same price twice
                // notifies once.
                if (_LimitPrice != value)
                {
                    _LimitPrice = value;
                    FireValidationChanged();
                }
            }
        }

        protected override bool Validate()
        {
            // Checked before the base rules, so a missing price is the error reported.
            if (double.IsNaN(LimitPrice))
                {
                    _validationError = "Invalid Limit Price";
                    return false;
                }
            return base.Validate();
        }
    }
}
