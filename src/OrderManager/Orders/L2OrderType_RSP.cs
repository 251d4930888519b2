/*
 * Defines an order type displayed as "RSP" whose id is the static Type value and whose validation
 * accepts every order.
 */
namespace CALRIRIX.Business.OrderManager.Orders
{
    public class L2OrderType_RSP : OrderType
    {
        public L2OrderType_RSP(InstrumentDefinitionClass def) : base(def)
        {

        }

        internal override string DisplayName
        {
            get { return "RSP"; }
        }

        internal override string OrderTypeID
        {
            get { return Type; }
        }

        /// <summary>
        /// Static, so callers can compare ids against this type without building one from an
        /// instrument definition.
        /// </summary>
        public static string Type
        {
            get { return "D"; }
        }

        protected override bool Validate()
        {
            return true;
        }
    }
}
