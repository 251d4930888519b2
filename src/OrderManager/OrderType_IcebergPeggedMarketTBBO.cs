/*
 * Two variants of the market-pegged iceberg order that differ only in peg scope: "1" for the TBBO
 * class and "3" for the EBBO class. Each matches a Pegged BaseOrder with ExecInst "P", IsIceberg
 * and its own PegScope. Each writes MaxFloor and PeggingScope, then hands over to
 * OrderType_IcebergPeggedMarket, which checks and writes the tranche again before the pegged
 * fields. Tranche size, validation and ExecInstance all come from that parent.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business.OrderManager
{
    public class OrderType_IcebergPeggedMarketTBBO : OrderType_IcebergPeggedMarket
    {
        public OrderType_IcebergPeggedMarketTBBO(InstrumentDefinitionClass def)
            : base(def)
        {
        }

        /// <summary>
        /// Hides the parent's Type; OrderType.ID reflects on the runtime class, so instances report
        /// "IPP1", not "IPP".
        /// </summary>
        public static String Type
        {
            get
            {
                return "IPP1";
            }
        }
        internal override String DisplayName
        {
            get
            {
                return "Iceberg Pegged To Market(TBBO)";
            }
        }
        public static OrderType CreateInstance(object[] o)
        {
            return new OrderType_IcebergPeggedMarketTBBO(o[0] as InstrumentDefinitionClass);
        }

        internal override void ProcessFixMessage(ref GeneralFunctionLibrary.Fix.FixMessage Msg, InstrumentDefinitionClass Def)
        {
            // Checked here so the throw happens before any tag is written; the parent override
            // repeats the check.
            if (TranchSize.IsMinValue())
                throw new InvalidOperationException("Tranch Size not set");

            // Written with the current culture; the parent then sets MaxFloor again with invariant
            // culture.
            Msg.Set(GeneralFunctionLibrary.Fix.FixTag.MaxFloor, TranchSize.ToString());
            Msg.Set(GeneralFunctionLibrary.Fix.FixTag.PeggingScope, _peggedScope);
            base.ProcessFixMessage(ref Msg, Def);
        }
        public static OrderType IsOrderType(IOrder orgOrder)
        {
            var order = orgOrder as CALRIRIX.Business.TradeBook.DataModel.BaseOrder;
            if (order == null)
                return null;

            // Scope "1" never passes the parent's empty-scope test, so an order maps to at most
            // one of the market-pegged iceberg classes.
            if (order.OrderTypeAsString == OrderType.Pegged && order.ExecInst == "P" && order.PegScope == _peggedScope && order.IsIceberg)
            {
                var temp = new OrderType_IcebergPeggedMarketTBBO(null);
                if (temp != null) temp.ProcessOrder(orgOrder);
                return temp;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Static, so shared by all instances; it is read both when matching orders and when
        /// writing PeggingScope.
        /// </summary>
        private static string _peggedScope = "1";
    }

    public class OrderType_IcebergPeggedMarketEBBO : OrderType_IcebergPeggedMarket
    {
        public OrderType_IcebergPeggedMarketEBBO(InstrumentDefinitionClass def)
            : base(def)
        {
        }

        /// <summary>
        /// Reported by OrderType.ID for EBBO instances in place of the parent's "IPP".
        /// </summary>
        public static String Type
        {
            get
            {
                return "IPP3";
            }
        }
        internal override String DisplayName
        {
            get
            {
                return "Iceberg Pegged To Market(EBBO)";
            }
        }
        public static OrderType CreateInstance(object[] o)
        {
            return new OrderType_IcebergPeggedMarketEBBO(o[0] as InstrumentDefinitionClass);
        }

        internal override void ProcessFixMessage(ref GeneralFunctionLibrary.Fix.FixMessage Msg, InstrumentDefinitionClass Def)
        {
            if (TranchSize.IsMinValue())
                throw new InvalidOperationException("Tranch Size not set");

            Msg.Set(GeneralFunctionLibrary.Fix.FixTag.MaxFloor, TranchSize.ToString());
            Msg.Set(GeneralFunctionLibrary.Fix.FixTag.PeggingScope, _peggedScope);
            base.ProcessFixMessage(ref Msg, Def);
        }
        public static OrderType IsOrderType(IOrder orgOrder)
        {
            var order = orgOrder as CALRIRIX.Business.TradeBook.DataModel.BaseOrder;
            if (order == null)
                return null;

            // Same test as the TBBO class but with scope "3", so an order with scope "1" never
            // matches here.
            if (order.OrderTypeAsString == OrderType.Pegged && order.ExecInst == "P" && order.PegScope == _peggedScope && order.IsIceberg)
            {
                var temp = new OrderType_IcebergPeggedMarketEBBO(null);
                if (temp != null) temp.ProcessOrder(orgOrder);
                return temp;
            }
            else
            {
                return null;
            }
        }
        private static string _peggedScope = "3";
    }
}
