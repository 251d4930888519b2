/*
 * Pegged order type for icebergs pegged to the market, recognised from a Pegged BaseOrder with
 * ExecInst "P", an empty PegScope and IsIceberg. It keeps a tranche size taken from MaxFloorSize
 * and writes it as MaxFloor before the base pegged fields. Validation fails when IsL2Valid rejects
 * that size.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business.OrderManager
{
    public class OrderType_IcebergPeggedMarket : OrderType_Pegged, IOrderType_TranchQty
    {
        public OrderType_IcebergPeggedMarket(InstrumentDefinitionClass def)
            : base(def)
        {
        }

        public static String Type
        {
            get
            {
                return "IPP";
            }
        }
        internal override String DisplayName
        {
            get
            {
                return "Iceberg Pegged To Market";
            }
        }

        /// <summary>
        /// Factory entry point: the first array element is the instrument, and anything that is not
        /// an InstrumentDefinitionClass becomes null.
        /// </summary>
        public static OrderType CreateInstance(object[] o)
        {
            return new OrderType_IcebergPeggedMarket(o[0] as InstrumentDefinitionClass);
        }

        internal override void ProcessFixMessage(ref GeneralFunctionLibrary.Fix.FixMessage Msg, InstrumentDefinitionClass Def)
        {
            // decimal.MinValue marks a tranche size that was never set; sending without one throws
            // rather than writing the sentinel.
            if (TranchSize.IsMinValue())
                throw new InvalidOperationException("Tranch Size not set");

            // Invariant culture keeps the decimal point, so 1500.5 is written as "1500.5" under
            // any UI locale.
            Msg.Set(GeneralFunctionLibrary.Fix.FixTag.MaxFloor, TranchSize.ToString(System.Globalization.CultureInfo.InvariantCulture));
            base.ProcessFixMessage(ref Msg, Def);
        }

        internal override void ProcessOrder(IOrder orgOrder)
        {
            if (orgOrder is CALRIRIX.Business.TradeBook.DataModel.BaseOrder)
            {
                CALRIRIX.Business.TradeBook.DataModel.BaseOrder order = orgOrder as CALRIRIX.Business.TradeBook.DataModel.BaseOrder;
                TranchSize = order.MaxFloorSize;
            }
            base.ProcessOrder(orgOrder);
        }
        public static OrderType IsOrderType(IOrder orgOrder)
        {
            var order = orgOrder as CALRIRIX.Business.TradeBook.DataModel.BaseOrder;
            if (order == null)
                return null;

            // A null PegScope fails the empty-string test, so only an explicitly empty scope
            // selects this class; scopes "1" and "3" go to the TBBO and EBBO subclasses.
            if (order.OrderTypeAsString == OrderType.Pegged && order.ExecInst == "P" && order.PegScope == "" && order.IsIceberg)
            {
                var temp = new OrderType_IcebergPeggedMarket(null);
                if (temp != null) temp.ProcessOrder(orgOrder);
                return temp;
            }
            else
            {
                return null;
            }
        }

        public override string ExecInstance => "P";


        /// <summary>
        /// decimal.MinValue means not set; the setter raises ValidationChanged only on a real
        /// change.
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
        /// A rejected tranche size fails without running the base checks; otherwise the pegged
        /// checks decide.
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
