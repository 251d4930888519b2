/*
 * Adds a limit check to the OTC order type. LimitPrice is another name for the inherited Price, so
 * setting either one changes the same value. ProcessFixMessage and Validate only put a NaN test in
 * front of the base versions. An instance is built from either a position or an OTC instrument
 * definition. IsOrderType recognises both OTC BaseOrders with the limit code and working orders
 * whose type is "UL".
 */
using System;
using System.Diagnostics;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    /// <summary>
    /// OTC limit. The limit price is the shared OTC price, so it is scaled the same way when sent.
    /// </summary>
    [DebuggerDisplay("{DisplayName} : {LimitPrice}")]
    public class OrderType_LimitOTC : OrderType_OTC, IOrderType_LimitPrice, IValidatable
    {
        #region constructors
        public OrderType_LimitOTC(PositionDefinition pos) : base(pos) { }
        public OrderType_LimitOTC(InstrumentDefinitionOTC def) : base(def) { }
        #endregion

        #region static members
        internal override string DisplayName { get { return "Limit"; } }

        /// <summary>
        /// The OrdType is fixed at "2", while the lookup code Type is "OL".
        /// </summary>
        internal override string OrderTypeID { get { return "2"; } }
        #endregion

        #region message processing
        internal override void ProcessFixMessage(ref FixMessage Msg, InstrumentDefinitionClass Def)
        {
            // The check runs before the base writes anything, so an unset limit throws with an
            // empty contribution from this type.
            if (double.IsNaN(LimitPrice))
            {
                throw new InvalidOperationException("Limit Price not set");
            }
            // The base writes the price (tag 44).
            base.ProcessFixMessage(ref Msg, Def);
        }
        #endregion

        public static string Type
        {
            get { return "OL"; }
        }

        public static OrderType CreateInstance(object[] o)
        {
            // A PositionDefinition is tested first. Any other element type, or a null element,
            // gives null instead of an instance.
            if (o[0] is PositionDefinition)
            {
                return new OrderType_LimitOTC(o[0] as PositionDefinition);
            }
            if (o[0] is InstrumentDefinitionOTC)
            {
                return new OrderType_LimitOTC(o[0] as InstrumentDefinitionOTC);
            }
            return null;
        }

        public static OrderType IsOrderType(IOrder orgOrder)
        {
            BaseOrder o = orgOrder as BaseOrder;
            if (o != null)
            {
                if ((o.IsOTC) &&
                    (o.OrderTypeAsString == "2"))
                {
                    // The cast chooses the InstrumentDefinitionOTC constructor, since a bare null
                    // would fit both constructors. ProcessOrder then fills the instance from the
                    // order.
                    OrderType ot = new OrderType_LimitOTC((InstrumentDefinitionOTC)null);
                    ot.ProcessOrder(orgOrder);
                    return ot;
                }
            }

            // Can also passed in openOrders
            WorkingOrderDefinition osl;
            // The working order is handed to the PositionDefinition constructor as it is, and
            // ProcessOrder is not called on this path.
            if ((osl = orgOrder as WorkingOrderDefinition) != null)
            {
                // "UL" is the limit order type code on working orders.
                if (osl.OrderType == "UL")
                {
                    return new OrderType_LimitOTC((PositionDefinition)osl);
                }
            }
            return null;
        }

        #region validation
        public double LimitPrice
        {
            get
            {
                // There is no field of its own. The value lives in the base's Price, so change
                // notification is whatever that setter does.
                return Price;
            }
            set
            {
                Price = value;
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
