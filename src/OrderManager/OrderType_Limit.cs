/*
 * Prepares a plain limit order. ProcessOrder takes the limit price from a BaseOrder, or callers
 * set it directly. Validate fails while the price is NaN, and ProcessFixMessage writes it as Price
 * before the base adds its fields. Recognising an order of this type is left to
 * OrderType.BasicOrderTypeFromOrder. The setter raises FireValidationChanged only when the value
 * changes.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    /// <summary>
    /// Limit order: FIX OrdType "2" with the limit in Price (tag 44).
    /// </summary>
    [DebuggerDisplay("{DisplayName} : {LimitPrice}")]
    public class OrderType_Limit : OrderType_Order, IOrderType_LimitPrice, IValidatable
    {
        /// <summary>
        /// NaN means unset. It makes ProcessFixMessage throw and Validate fail.
        /// </summary>
        private double _LimitPrice = double.NaN;

        public OrderType_Limit(InstrumentDefinitionClass def) : base(def) { }

        #region static members
        internal override string DisplayName { get { return "Limit"; } }
        internal override string OrderTypeID { get { return Type; } }
        #endregion

        #region message processing
        internal override void ProcessFixMessage(ref FixMessage Msg, InstrumentDefinitionClass Def)
        {
            // The guard comes before the tag, so an unset price never reaches the message.
            if (double.IsNaN(LimitPrice))
            {
                throw new InvalidOperationException("Limit Price not set");
            }
            // tag 44
            Msg.Set(FixTag.Price, LimitPrice.ToString(CultureInfo.InvariantCulture));
            base.ProcessFixMessage(ref Msg, Def);
        }
        internal override void ProcessOrder(IOrder orgOrder)
        {
            // An order that is not a BaseOrder leaves the price at NaN, and only the base step
            // runs.
            if (orgOrder is BaseOrder)
            {
                BaseOrder o = (BaseOrder)orgOrder;
                LimitPrice = (double)o.Price;
            }
            base.ProcessOrder(orgOrder);
        }
        #endregion

        public static string Type
        {
            get { return OrderType.Limit; }
        }

        public static OrderType CreateInstance(object[] o)
        {
            // An empty array throws. An element of another type gives a null definition rather
            // than an error.
            return new OrderType_Limit(o[0] as InstrumentDefinitionClass);
        }

        public static OrderType IsOrderType(IOrder orgOrder)
        {
            return OrderType.BasicOrderTypeFromOrder(orgOrder);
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
                // NaN never equals itself, so setting NaN over NaN still fires the event.
                if (_LimitPrice != value)
                {
                    _LimitPrice = value;
                    FireValidationChanged();
                }
            }
        }

        /// <summary>
        /// Only the NaN test is added. Any other rule comes from base.Validate, which runs only
        /// when the price is set.
        /// </summary>
        protected override bool Validate()
        {
            if (double.IsNaN(LimitPrice))
            {
                _validationError = "Invalid Limit Price";
                return false;
            }
            return base.Validate();
        }
        #endregion validation
    }
}
