/*
 * Describes an order for the closing auction. With no price, it adds no message fields or checks
 * and relies on the base for both. Matching is left to OrderType.BasicOrderTypeFromOrder.
 */
using System.Diagnostics;
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business.OrderManager
{
    /// <summary>
    /// Order for the closing auction: FIX OrdType "5" (market on close), no price.
    /// </summary>
    [DebuggerDisplay("{DisplayName}")]
    public class OrderType_OnClose : OrderType_Order, IValidatable
    {
        public OrderType_OnClose(InstrumentDefinitionClass def) : base(def) { }

        #region static members
        internal override string DisplayName { get { return "On Close"; } }
        internal override string OrderTypeID { get { return Type; } }
        #endregion

        public static string Type
        {
            get { return "5"; }
        }

        public static OrderType CreateInstance(object[] o)
        {
            // An empty array throws. An element of another type gives a null definition rather
            // than an error.
            return new OrderType_OnClose(o[0] as InstrumentDefinitionClass);
        }

        public static OrderType IsOrderType(IOrder orgOrder)
        {
            return OrderType.BasicOrderTypeFromOrder(orgOrder);
        }
    }
}
