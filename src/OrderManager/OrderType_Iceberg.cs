/*
 * Prepares an iceberg order. ProcessOrder reads the limit price and tranche size from a BaseOrder,
 * or callers set them directly. Validate checks both values. ProcessFixMessage writes them as
 * Price and MaxFloor, then the base adds its own fields. Both values start as sentinels (NaN and
 * decimal.MinValue), so an unset value can be told apart from zero. Each setter raises
 * FireValidationChanged only when the stored value changes.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    /// <summary>
    /// Iceberg limit: a limit order (FIX OrdType "2") that shows only the tranche size (MaxFloor,
    /// tag 111) of its total size in the market.
    /// </summary>
    [DebuggerDisplay("{DisplayName} : {LimitPrice}, {TranchSize}")]
    public class OrderType_Iceberg : OrderType_Order, IOrderType_LimitPrice, IOrderType_TranchQty, IValidatable
    {
        /// <summary>
        /// NaN marks a price that was never set. While it stays NaN, ProcessFixMessage throws and
        /// Validate fails.
        /// </summary>
        private double _LimitPrice = double.NaN;
        private decimal _tranchSize = decimal.MinValue;

        public OrderType_Iceberg(InstrumentDefinitionClass def) : base(def) { }

        #region static members
        internal override string DisplayName { get { return "Iceberg"; } }
        /// <summary>
        /// The ID is the plain limit code rather than Type ("ICE"). As IsOrderType shows, what
        /// separates an iceberg from a limit order is the tranche size.
        /// </summary>
        internal override string OrderTypeID { get { return OrderType.Limit; } }
        #endregion

        #region message processing
        /// <summary>
        /// Both guards run before any tag is set. A missing value therefore throws, and this
        /// override writes neither Price nor MaxFloor.
        /// </summary>
        internal override void ProcessFixMessage(ref FixMessage Msg, InstrumentDefinitionClass Def)
        {
            if (double.IsNaN(LimitPrice))
            {
                throw new InvalidOperationException("Limit Price not set");
            }
            // decimal.MinValue means the tranche was never set.
            if (TranchSize.IsMinValue())
            {
                throw new InvalidOperationException("Tranch Size not set");
            }
            // tag 44
            Msg.Set(FixTag.Price, LimitPrice.ToString(CultureInfo.InvariantCulture));
            // tag 111
            Msg.Set(FixTag.MaxFloor, TranchSize.ToString(CultureInfo.InvariantCulture));
            base.ProcessFixMessage(ref Msg, Def);
        }
        internal override void ProcessOrder(IOrder orgOrder)
        {
            // The price is converted to double. An order that is not a BaseOrder leaves both
            // values at their sentinels, and only the base step runs.
            if (orgOrder is BaseOrder)
            {
                BaseOrder o = (BaseOrder)orgOrder;
                LimitPrice = (double)o.Price;
                TranchSize = o.MaxFloorSize;
            }
            base.ProcessOrder(orgOrder);
        }
        #endregion

        public static string Type
        {
            get { return "ICE"; }
        }

        public static OrderType CreateInstance(object[] o)
        {
            return new OrderType_Iceberg(o[0] as InstrumentDefinitionClass);
        }

        /// <summary>
        /// Matches limit orders ("2") that carry a tranche size; returns null for anything else.
        /// </summary>
        public static OrderType IsOrderType(IOrder orgOrder)
        {
            BaseOrder o = orgOrder as BaseOrder;
            if (o != null && o.OrderTypeAsString == OrderType.Limit && o.IsIceberg)
            {
                // Built with no instrument definition. ProcessOrder then fills the price and
                // tranche from the order, so the returned instance already mirrors it.
                OrderType ot = new OrderType_Iceberg(null);
                ot.ProcessOrder(orgOrder);
                return ot;
            }
            return null;
        }

        #region validation
        public double LimitPrice
        {
            get
            {
                return _LimitPrice;
            }
            set
            {
                // NaN never equals itself, so assigning NaN while the field already holds NaN
                // still counts as a change and fires the event.
                if (_LimitPrice != value)
                {
                    _LimitPrice = value;
                    FireValidationChanged();
                }
            }
        }

        public decimal TranchSize
        {
            get
            {
                return _tranchSize;
            }
            set
            {
                if (_tranchSize != value)
                {
                    _tranchSize = value;
                    FireValidationChanged();
                }
            }
        }

        /// <summary>
        /// The checks run in order and stop at the first failure, leaving its message in
        /// _validationError. The base decides only when both pass. For example, a set price with a
        /// tranche that fails IsL2Valid gives "Invalid Tranche Size".
        /// </summary>
        protected override bool Validate()
        {
            if (double.IsNaN(LimitPrice))
            {
                _validationError = "Invalid Limit Price";
                return false;
            }
            if (!this.TranchSize.IsL2Valid())
            {
                _validationError = "Invalid Tranche Size";
                return false;
            }
            return base.Validate();
        }
        #endregion validation
    }
}
