/*
 * Variant of the market-pegged order that also sends PegScope "3". The class has default internal
 * access. The same static scope value drives both sending and recognition, so an order built here
 * and read back by IsOrderType round-trips. Matching requires OrdType "P", ExecInst "P", PegScope
 * "3" and no iceberg; the instruction "P" is inherited.
 */
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    class OrderType_PeggedMarketEBBO : OrderType_PeggedMarket
    {
        /// <summary>
        /// Shared by ProcessFixMessage and IsOrderType, so changing it changes both the tag sent
        /// and what is recognised.
        /// </summary>
        private static string _peggedScope = "3";

        internal override string DisplayName { get { return "Pegged To Market(EBBO)"; } }

        public OrderType_PeggedMarketEBBO(InstrumentDefinitionClass def) : base(def) { }

        internal override void ProcessFixMessage(ref FixMessage Msg, InstrumentDefinitionClass Def)
        {
            // Set before the base call; the pegged chain then adds the price, offset, instruction
            // and routing to the same message.
            Msg.Set(FixTag.PegScope, _peggedScope);
            base.ProcessFixMessage(ref Msg, Def);
        }

        public static string Type
        {
            // Distinct from the parent's "PP", so the two register under separate type keys.
            get { return "PP3"; }
        }

        public static OrderType CreateInstance(object[] o)
        {
            return new OrderType_PeggedMarketEBBO(o[0] as InstrumentDefinitionClass);
        }

        public static OrderType IsOrderType(IOrder orgOrder)
        {
            var order = orgOrder as CALRIRIX.Business.TradeBook.DataModel.BaseOrder;
            if (order != null)
            {
                // Same test as OrderType_PeggedMarket except that PegScope must equal "3". Scope
                // "" goes to the parent class, and scope "1" to the TBBO variant.
                if (order.OrderTypeAsString == "P" && order.ExecInst == "P" && order.PegScope == _peggedScope && !order.IsIceberg)
                {
                    OrderType pm = new OrderType_PeggedMarketEBBO(null);
                    if (pm != null)
                        pm.ProcessOrder(orgOrder);
                    return pm;
                }
            }
            return null;
        }
    }
}
