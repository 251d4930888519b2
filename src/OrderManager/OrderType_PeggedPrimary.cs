/*
 * Pegs an order to the primary price, using execution instruction "R". IsOrderType accepts a
 * BaseOrder with OrdType "P", ExecInst "R", an empty PegScope and no iceberg. It builds an
 * instance with no instrument and fills the limit and offset through ProcessOrder. The outgoing
 * message is built by OrderType_Pegged with "R" in tag 18.
 */
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Business.TradeBook.DataModel;

namespace CALRIRIX.Business.OrderManager
{
    public class OrderType_PeggedPrimary : OrderType_Pegged
    {
        #region ---------- static members ----------

        internal override string DisplayName { get { return "Pegged To Primary"; } }

        #endregion ---------- static members ----------

        #region ---------- constructor ----------

        public OrderType_PeggedPrimary(InstrumentDefinitionClass def) : base(def) { }

        #endregion ---------- constructor ----------

        public static string Type
        {
            get { return "PR"; }
        }

        public static OrderType CreateInstance(object[] o)
        {
            return new OrderType_PeggedPrimary(o[0] as InstrumentDefinitionClass);
        }

        public static OrderType IsOrderType(IOrder orgOrder)
        {
            BaseOrder o = orgOrder as BaseOrder;
            if (o != null)
            {
                // ExecInst "R" distinguishes this type from the "P" and "M" pegs. Iceberg orders
                // and any scope other than "" are left to other types.
                if ((o.OrderTypeAsString == "P")
                    && (o.ExecInst == "R")
                    && (o.PegScope == "")
                    && (!o.IsIceberg))
                {
                    // No instrument is attached; ProcessOrder copies a non-zero price as the
                    // limit, and always copies the peg difference.
                    OrderType ot = new OrderType_PeggedPrimary(null);
                    if (ot != null)
                        ot.ProcessOrder(orgOrder);
                    return ot;
                }
            }
            return null;
        }

        /// <summary>
        /// Sent as tag 18 and must match the "R" tested in IsOrderType, so that a sent order is
        /// recognised again.
        /// </summary>
        public override string ExecInstance { get { return "R"; } }

    }
}
