/*
 * Iceberg order pegged to the mid price, matched from a Pegged BaseOrder with ExecInst "M", an
 * empty PegScope and IsIceberg. It derives directly from OrderType_Pegged, so it keeps its own
 * tranche size rather than sharing the market-pegged class's. It fills that size from
 * MaxFloorSize, writes it as MaxFloor ahead of the pegged fields, and fails validation when
 * IsL2Valid rejects it.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business.OrderManager
{
    public class OrderType_IcebergPeggedMidPrice : OrderType_Pegged, IOrderType_TranchQty
    {
        public OrderType_IcebergPeggedMidPrice(InstrumentDefinitionClass def)
            : base(def)
        {
        }

        public static String Type
        {
            get
            {
                return "IPM";
            }
        }
        internal override String DisplayName
        {
            get
            {
                return "Iceberg Pegged To Mid";
            }
        }

        /// <summary>
        /// o[0] must exist; an element that is not an instrument is passed on as null.
        /// </summary>
        public static OrderType CreateInstance(object[] o)
        {
            return new OrderType_IcebergPeggedMidPrice(o[0] as InstrumentDefinitionClass);
        }

        internal override void ProcessFixMessage(ref GeneralFunctionLibrary.Fix.FixMessage Msg, InstrumentDefinitionClass Def)
        {
            // Sending with the unset sentinel decimal.MinValue throws before MaxFloor is written.
            if (TranchSize.IsMinValue())
                throw new InvalidOperationException("Tranch Size not set");

            Msg.Set(GeneralFunctionLibrary.Fix.FixTag.MaxFloor, TranchSize.ToString());
            base.ProcessFixMessage(ref Msg, Def);
        }
        public static OrderType IsOrderType(IOrder orgOrder)
        {
            var order = orgOrder as CALRIRIX.Business.TradeBook.DataModel.BaseOrder;
            if (order == null)
                return null;

            // ExecInst "M" separates this class from the market-pegged iceberg, which needs "P"; a
            // null PegScope fails the empty-string test.
            if (order.OrderTypeAsString == OrderType.Pegged && order.ExecInst == "M" && order.PegScope == "" && order.IsIceberg)
            {
                var temp = new OrderType_IcebergPeggedMidPrice(null);
                if (temp != null) temp.ProcessOrder(orgOrder);
                return temp;
            }
            else
            {
                return null;
            }
        }

        internal override void ProcessOrder(IOrder orgOrder)
        {
            if (orgOrder is CALRIRIX.Business.TradeBook.DataModel.BaseOrder)
            {
                CALRIRIX.Business.TradeBook.DataModel.BaseOrder order = orgOrder as CALRIRIX.Business.TradeBook.DataModel.BaseOrder;
                // Non-BaseOrder input leaves the tranche size unchanged before base processing.
                TranchSize = order.MaxFloorSize;
            }
            base.ProcessOrder(orgOrder);
        }


        public override string ExecInstance => "M";

        /// <summary>
        /// decimal.MinValue stands for not set; changes raise ValidationChanged.
        /// </summary>
        private decimal _tranchSize = decimal.MinValue;
        public decimal TranchSize
        {
            get
            {
                return _tranchSize;
            }
            set
            {
                if (_tranchSize != value)
                {
                    _tranchSize = value;
                    FireValidationChanged();
                }
            }
        }

        /// <summary>
        /// An invalid tranche size returns false with its own message before the pegged checks run.
        /// </summary>
        protected override bool Validate()
        {
            if (!this.TranchSize.IsL2Valid())
            {
                _validationError = "Invalid Tranche Size";
                return false;
            }
            return base.Validate();
        }
    }
}
