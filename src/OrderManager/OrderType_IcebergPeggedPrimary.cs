/*
 * Iceberg order pegged to the primary. On top of the pegged base it carries a tranche size, which
 * is sent as MaxFloor. Trade book orders are recognised by order type "P", ExecInst "R", an empty
 * peg scope and the iceberg flag, and their MaxFloorSize becomes the tranche size.
 */
using DataModel = CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    public class OrderType_IcebergPeggedPrimary : OrderType_Pegged, IOrderType_TranchQty, IValidatable
    {
        internal override string DisplayName
        {
            get
            {
                return "Iceberg Pegged To Primary";
            }
        }
        /// <summary>
        /// These arguments build decimal.MinValue (all 96 bits set, negative sign, scale zero),
        /// which serves as the not-set marker that ProcessFixMessage rejects.
        /// </summary>
        private decimal _tranchSize = new decimal(-1, -1, -1, true, 0);

        public OrderType_IcebergPeggedPrimary(InstrumentDefinitionClass def)
            : base(def)
        {
        }

        static public string Type { get { return "IPR"; } }

        new public static OrderType CreateInstance(object[] o)
        {
            OrderType t = new OrderType_IcebergPeggedPrimary(o[0] as InstrumentDefinitionClass);
            return t;
        }

        internal override void ProcessFixMessage(ref FixMessage Msg, InstrumentDefinitionClass Def)
        {
            // Guards against sending before a tranche size was ever assigned.
            if (TranchSize.IsMinValue())
            {
                throw new System.InvalidOperationException("Tranch Size not set");
            }

            // The tranche size goes out as the shown quantity before the pegged base adds its own
            // tags.
            Msg.Set(FixTag.MaxFloor, TranchSize.ToString());

            base.ProcessFixMessage(ref Msg, Def);
        }

        new public static OrderType IsOrderType(IOrder orgOrder)
        {
            DataModel.BaseOrder order = orgOrder as DataModel.BaseOrder;
            // An empty PegScope is required, so pegged orders with any scope set are not matched
            // here.
            if ((order != null) && (order.OrderTypeAsString == "P") && (order.ExecInst == "R") &&
                (order.PegScope == "") && (order.IsIceberg))
            {
                OrderType t = new OrderType_IcebergPeggedPrimary(null);
                if (t != null)
                {
                    t.ProcessOrder(orgOrder);
                }
                return t;
            }

            return null;

        }

        internal override void ProcessOrder(IOrder orgOrder)
        {
            if (orgOrder is DataModel.BaseOrder)
            {
                DataModel.BaseOrder order = orgOrder as DataModel.BaseOrder;
                TranchSize = order.MaxFloorSize;
            }
            base.ProcessOrder(orgOrder);
        }

        /// <summary>
        /// The same code that IsOrderType requires of ExecInst, so built and recognised orders
        /// agree.
        /// </summary>
        public override string ExecInstance
        {
            get
            {
                return "R";
            }
        }

        public decimal TranchSize
        {
            get { return _tranchSize; }
            set
            {
                // Only a change fires FireValidationChanged.
                if (_tranchSize != value)
                {
                    _tranchSize = value;
                    FireValidationChanged();
                }
            }
        }

        protected override bool Validate()
        {
            // Uses IsL2Valid, a separate test from the not-set check in ProcessFixMessage.
            if (!TranchSize.IsL2Valid())
            {
                _validationError = "Invalid Tranche Size";
                return false;
            }
            return base.Validate();
        }
    }
}
