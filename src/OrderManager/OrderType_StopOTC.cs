/*
 * Describes an OTC stop order whose stop price is the Price held by OrderType_OTC. It can be built
 * from a position, a working order with type "US", an OTC instrument, or an OTC BaseOrder with
 * OrdType "4". Sending writes the raw stop price as tag 99. OrderType_OTC then writes tag 44 as
 * Price divided by the scale factor, runs the shared order chain and overwrites TargetCompID with
 * a fixed value. The order type ID is "4", while the registration key is "OS".
 */
using System;
using System.Diagnostics;
using System.Globalization;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    [DebuggerDisplay("{DisplayName} : {StopPrice}")]
    public class OrderType_StopOTC : OrderType_OTC, IOrderType_StopPrice, IValidatable
    {
        #region constructors
        /// <summary>
        /// The OTC base constructor runs ProcessOrder on the position, parsing its Price text into
        /// the stop price. For working orders it also takes their time in force.
        /// </summary>
        public OrderType_StopOTC(PositionDefinition pos) : base(pos) { }
        public OrderType_StopOTC(InstrumentDefinitionOTC def) : base(def) { }
        #endregion

        #region static members
        internal override string DisplayName { get { return "Stop"; } }

        /// <summary>
        /// Differs from Type "OS". "4" is the OrdType matched in IsOrderType; "OS" is only the
        /// creation key.
        /// </summary>
        internal override string OrderTypeID { get { return "4"; } }
        #endregion

        #region message processing
        internal override void ProcessFixMessage(ref FixMessage Msg, InstrumentDefinitionClass Def)
        {
            if (double.IsNaN(StopPrice))
            {
                throw new InvalidOperationException("Stop Price not set");
            }
            // Sent unscaled, whereas the OTC base sends tag 44 divided by the scale factor.
            // Example: stop 2500 in equities form with ScaleFactor 100 gives tag 99 "2500" and tag
            // 44 "25". Outside equities form, the divisor is 1.0.
            Msg.Set(FixTag.StopPrice, StopPrice.ToString(CultureInfo.InvariantCulture));
            base.ProcessFixMessage(ref Msg, Def);
        }
        #endregion

        public static string Type
        {
            get { return "OS"; }
        }

        public static OrderType CreateInstance(object[] o)
        {
            // Chooses the constructor by the runtime type of the first argument. Anything else,
            // including null, yields null.
            if (o[0] is PositionDefinition)
            {
                return new OrderType_StopOTC(o[0] as PositionDefinition);
            }
            if (o[0] is InstrumentDefinitionOTC)
            {
                return new OrderType_StopOTC(o[0] as InstrumentDefinitionOTC);
            }
            return null;
        }

        public static OrderType IsOrderType(IOrder orgOrder)
        {
            BaseOrder o = orgOrder as BaseOrder;
            if (o != null)
            {
                // Both the OTC flag and OrdType "4" are required.
                if ((o.IsOTC) &&
                    (o.OrderTypeAsString == "4"))
                {
                    // The cast selects the instrument overload; a bare null would be ambiguous
                    // between the two reference-type constructors.
                    OrderType ot = new OrderType_StopOTC((InstrumentDefinitionOTC)null);
                    ot.ProcessOrder(orgOrder);
                    return ot;
                }
            }

            // Can also passed in openOrders
            WorkingOrderDefinition osl;
            if ((osl = orgOrder as WorkingOrderDefinition) != null)
            {
                // Working orders with type "US" are built through the position constructor, which
                // parses their price and applies their time in force.
                if (osl.OrderType == "US") //Stop location order type is US.
                {
                    return new OrderType_StopOTC((PositionDefinition)osl);
                }
            }
            return null;
        }

        #region validation
        public double StopPrice
        {
            get
            {
                // StopPrice and the OTC Price are the same value, so setting one sets the other.
                return Price;
            }
            set
            {
                Price = value;
                // Fires on every assignment, in addition to the event Price raises when the value
                // actually changes.
                FireValidationChanged();
            }
        }

        protected override bool Validate()
        {
            // A NaN stop price fails before the base checks run.
            if (double.IsNaN(StopPrice))
            {
                _validationError = "Invalid Stop Price";
                return false;
            }
            return base.Validate();
        }
        #endregion validation
    }
}
