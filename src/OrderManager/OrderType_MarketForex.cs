/*
 * Describes a forex market order. With no price to hold, it relies on the base for message fields
 * and checks. It shares the display name "Market" with the plain market type and differs from it
 * only in its ID.
 */
using System.Diagnostics;
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business.OrderManager
{
    /// <summary>
    /// Forex market order: FIX OrdType "C" (Forex - Market), no price.
    /// </summary>
    [DebuggerDisplay("{DisplayName}")]
    public class OrderType_MarketForex : OrderType_Order, IValidatable
    {
        public OrderType_MarketForex(InstrumentDefinitionClass def) : base(def) { }

        #region static members
        internal override string DisplayName { get { return "Market"; } }
        internal override string OrderTypeID { get { return Type; } }
        #endregion

        public static string Type
        {
            get { return "C"; }
        }

        public static OrderType CreateInstance(object[] o)
        {
            // An empty array throws. An element of another type gives a null definition.
            return new OrderType_MarketForex(o[0] as InstrumentDefinitionClass);
        }

        public static OrderType IsOrderType(IOrder orgOrder)
        {
            return OrderType.BasicOrderTypeFromOrder(orgOrder);
        }
    }
}
