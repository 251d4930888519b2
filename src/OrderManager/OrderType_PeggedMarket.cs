/*
 * Pegs an order to the market side with tag 18 "P" and no peg scope. IsOrderType claims a
 * BaseOrder only when OrdType and ExecInst are both "P", PegScope is exactly the empty string and
 * the order is not an iceberg. It then builds an instance with no instrument and copies the peg
 * offset and limit through ProcessOrder. The Type key is "PP"; the order type ID "P" comes from
 * OrderType_Pegged.
 */
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Business.TradeBook.DataModel;

namespace CALRIRIX.Business.OrderManager
{
    public class OrderType_PeggedMarket : OrderType_Pegged
    {
        #region ---------- static members ----------

        internal override string DisplayName { get { return "Pegged To Market"; } }

        #endregion ---------- static members ----------

        #region ---------- constructor ----------

        public OrderType_PeggedMarket(InstrumentDefinitionClass def) : base(def) { }

        #endregion ---------- constructor ----------

        public static string Type
        {
            get { return "PP"; }
        }

        public static OrderType CreateInstance(object[] o)
        {
            return new OrderType_PeggedMarket(o[0] as InstrumentDefinitionClass);
        }

        public static OrderType IsOrderType(IOrder orgOrder)
        {
            BaseOrder o = orgOrder as BaseOrder;
            if (o != null)
            {
                // PegScope must equal "" exactly; a null PegScope does not match. Orders with
                // scope "1" or "3" are left for the TBBO and EBBO subclasses.
                if ((o.OrderTypeAsString == "P")
                    && (o.ExecInst == "P")
                    && (o.PegScope == "")
                    && (!o.IsIceberg))
                {
                    // Built without an instrument; ProcessOrder then copies the limit price and
                    // peg difference from the order.
                    OrderType ot = new OrderType_PeggedMarket(null);
                    if (ot != null)
                        ot.ProcessOrder(orgOrder);
                    return ot;
                }
            }
            return null;
        }

        /// <summary>
        /// Written as tag 18 by OrderType_Pegged.ProcessFixMessage.
        /// </summary>
        public override string ExecInstance { get { return "P"; } }
    }
}
