/*
 * Describes a market-on-close order. With no price, it adds no message fields or checks and relies
 * on the base for both. Matching is left to OrderType.BasicOrderTypeFromOrder.
 */
using System.Diagnostics;
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business.OrderManager
{
    /// <summary>
    /// Market on close: FIX OrdType "A", no price.
    /// </summary>
    [DebuggerDisplay("{DisplayName}")]
    public class OrderType_MarketOnClose : OrderType_Order, IValidatable
    {
        public OrderType_MarketOnClose(InstrumentDefinitionClass def) : base(def) { }

        #region static members
        internal override string DisplayName { get { return "Market On Close"; } }
        internal override string OrderTypeID { get { return Type; } }
        #endregion

        public static string Type
        {
            get { return OrderType.CAIC_Market_On_Close; }
        }

        public static OrderType CreateInstance(object[] o)
        {
            // An empty array throws. An element of another type gives a null definition rather
            // than an error.
            return new OrderType_MarketOnClose(o[0] as InstrumentDefinitionClass);
        }

        public static OrderType IsOrderType(IOrder orgOrder)
        {
            return OrderType.BasicOrderTypeFromOrder(orgOrder);
        }
    }
}
