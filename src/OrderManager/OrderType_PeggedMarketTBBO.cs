/*
 * Variant of the market-pegged order that also sends PegScope "1". The same static scope value is
 * used both when sending and when recognising incoming orders. IsOrderType requires OrdType "P",
 * ExecInst "P", PegScope "1" and no iceberg. Execution instruction "P" and the pegged message
 * building are inherited unchanged.
 */
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    public class OrderType_PeggedMarketTBBO : OrderType_PeggedMarket
    {
        /// <summary>
        /// Shared by sending and matching, so a change here changes both the outgoing tag and what
        /// is recognised.
        /// </summary>
        private static string _peggedScope = "1";

        internal override string DisplayName { get { return "Pegged To Market(TBBO)"; } }

        public OrderType_PeggedMarketTBBO(InstrumentDefinitionClass def) : base(def) { }

        internal override void ProcessFixMessage(ref FixMessage Msg, InstrumentDefinitionClass Def)
        {
            // Adds the scope first; the inherited chain then writes the remaining pegged and
            // routing tags.
            Msg.Set(FixTag.PegScope, _peggedScope);
            base.ProcessFixMessage(ref Msg, Def);
        }

        public static string Type
        {
            // Separate key from "PP" and "PP3", so each scope variant is created independently.
            get { return "PP1"; }
        }

        public static OrderType CreateInstance(object[] o)
        {
            return new OrderType_PeggedMarketTBBO(o[0] as InstrumentDefinitionClass);
        }

        public static OrderType IsOrderType(IOrder orgOrder)
        {
            var order = orgOrder as CALRIRIX.Business.TradeBook.DataModel.BaseOrder;
            if (order != null)
            {
                // Identical to the EBBO test except for scope "1". An empty scope belongs to the
                // plain market-pegged type.
                if (order.OrderTypeAsString == "P" && order.ExecInst == "P" && order.PegScope == _peggedScope && !order.IsIceberg)
                {
                    OrderType pm = new OrderType_PeggedMarketTBBO(null);
                    if (pm != null)
                        pm.ProcessOrder(orgOrder);
                    return pm;
                }
            }
            return null;
        }
    }
}
