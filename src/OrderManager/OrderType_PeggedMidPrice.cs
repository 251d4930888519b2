/*
 * Pegs an order to the mid price, using execution instruction "M". IsOrderType accepts a BaseOrder
 * with OrdType "P", ExecInst "M", an empty PegScope and no iceberg. It builds an instance with no
 * instrument and fills the limit and offset through ProcessOrder. Sending and validation are
 * inherited from OrderType_Pegged, which writes "M" as tag 18.
 */
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Business.TradeBook.DataModel;

namespace CALRIRIX.Business.OrderManager
{
    public class OrderType_PeggedMidPrice : OrderType_Pegged
    {
        #region ---------- static members ----------

        internal override string DisplayName { get { return "Pegged To Mid"; } }

        #endregion ---------- static members ----------

        #region ---------- constructor ----------

        public OrderType_PeggedMidPrice(InstrumentDefinitionClass def) : base(def) { }

        #endregion ---------- constructor ----------

        public static string Type
        {
            get { return "PM"; }
        }

        public static OrderType CreateInstance(object[] o)
        {
            return new OrderType_PeggedMidPrice(o[0] as InstrumentDefinitionClass);
        }

        public static OrderType IsOrderType(IOrder orgOrder)
        {
            BaseOrder o = orgOrder as BaseOrder;
            if (o != null)
            {
                // ExecInst "M" is what separates this type from the market ("P") and primary ("R")
                // pegs. A non-empty or null scope, or an iceberg order, is not claimed here.
                if ((o.OrderTypeAsString == "P")
                    && (o.ExecInst == "M")
                    && (o.PegScope == "")
                    && (!o.IsIceberg))
                {
                    // No instrument is attached; ProcessOrder copies a non-zero price as the
                    // limit, and always copies the peg difference.
                    OrderType ot = new OrderType_PeggedMidPrice(null);
                    if (ot != null)
                        ot.ProcessOrder(orgOrder);
                    return ot;
                }
            }
            return null;
        }

        /// <summary>
        /// Written as tag 18 by the pegged base. It must stay in step with the "M" tested in
        /// IsOrderType.
        /// </summary>
        public override string ExecInstance { get { return "M"; } }
    }
}
