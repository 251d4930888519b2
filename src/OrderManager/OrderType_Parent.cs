/*
 * Marks an order as a parent order. Its FIX message is built by the shared order chain and then
 * has OrdType (tag 40) removed. Its order type ID is its Type string, "PAR". It never has a time
 * in force: the getter returns null and assignments are discarded.
 */
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    public class OrderType_Parent : OrderType_Order
    {

        #region ---------- static members ----------

        internal override string DisplayName { get { return "Parent Order"; } }
        /// <summary>
        /// Same value as the static Type, so the ID and the registered type string always agree.
        /// </summary>
        internal override string OrderTypeID { get { return Type; } }

        #endregion ---------- static members ----------
        #region ---------- constructors ----------

        public OrderType_Parent(InstrumentDefinitionClass def) : base(def) { }

        #endregion ---------- constructors ----------

        #region ---------- message processing -----------

        internal override void ProcessFixMessage(ref FixMessage Msg, InstrumentDefinitionClass Def)
        {
            // The base chain runs first, so removing tag 40 afterwards drops whatever value the
            // chain wrote there.
            base.ProcessFixMessage(ref Msg, Def);

            // tag 40 ord type cannot be used with parent order
            Msg.Remove(FixTag.OrdType);
        }

        #endregion ---------- message processing -----------

        public static string Type
        {
            get { return "PAR"; }
        }

        public static OrderType CreateInstance(object[] o)
        {
            return new OrderType_Parent(o[0] as InstrumentDefinitionClass);
        }

        #region ---------- time in force ----------

        // Parent orders have no TIF
        public override TimeInForce TimeInForce
        {
            // Always null, so code reading TimeInForce on a parent order must handle null.
            get
            {
                return null;
            }
            // Assignments are silently discarded, so the getter keeps returning null.
            set
            {
                // ignore time in force.
                // do nothing.
            }
        }

        #endregion ---------- time in force ----------

    }
}
