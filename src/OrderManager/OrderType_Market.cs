/*
 * Describes a market order. With no price to hold, it adds no message fields and no checks of its
 * own and relies on the base for both. Matching is left to OrderType.BasicOrderTypeFromOrder.
 */
using System.Diagnostics;
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business.OrderManager
{
    /// <summary>
    /// Market order: FIX OrdType "1", no price.
    /// </summary>
    [DebuggerDisplay("{DisplayName}")]
    public class OrderType_Market : OrderType_Order, IValidatable
    {
        public OrderType_Market(InstrumentDefinitionClass def) : base(def) { }

        #region static members
        internal override string DisplayName { get { return "Market"; } }
        internal override string OrderTypeID { get { return Type; } }
        #endregion

        public static string Type
        {
            get { return OrderType.Market; }
        }

        public static OrderType CreateInstance(object[] o)
        {
            // An empty array throws. An element of another type gives a null definition rather
            // than an error.
            return new OrderType_Market(o[0] as InstrumentDefinitionClass);
        }

        public static OrderType IsOrderType(IOrder orgOrder)
        {
            return OrderType.BasicOrderTypeFromOrder(orgOrder);
        }
    }
}
