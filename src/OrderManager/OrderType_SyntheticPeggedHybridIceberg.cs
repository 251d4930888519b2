/*
 * Describes the iceberg form of the hybrid peg order, layered on OrderType_IcebergPeggedPrimary
 * with its own type ID, "AOS:IHY". IsOrderType requires OrdType and ExecInst both equal to that
 * ID, an empty PegScope, and the iceberg flag set. It builds an instance with no instrument and
 * fills it through ProcessOrder. Sending defers entirely to the iceberg primary chain and then
 * removes tag 18 from the result.
 */
using CALRIRIX.Business.TradeBook.DataModel;

namespace CALRIRIX.Business.OrderManager
{
    public class OrderType_SyntheticPeggedHybridIceberg : OrderType_IcebergPeggedPrimary
    {
        public OrderType_SyntheticPeggedHybridIceberg(InstrumentDefinitionClass instrumentDefinition)
            : base(instrumentDefinition)
        {
        }

        #region Static Members

        internal override string DisplayName
        {
            get
            {
                return "Peg to Hybrid Iceberg (IG)";
            }
        }

        /// <summary>
        /// The Hybrid pegged iceberg id on the Vanilla FIX interface
        /// </summary>
        public static string Type
        {
            get
            {
                return "AOS:IHY";
            }
        }

        /// <summary>
        /// Sent as the order type ID in place of the one inherited from the iceberg primary class.
        /// </summary>
        internal override string OrderTypeID { get { return Type; } }

        #endregion

        /// <summary>
        /// Builds the order type from a supplied instrument definition.
        /// </summary>
        /// <param name="objects"></param>
        /// <returns></returns>
        public static OrderType CreateInstance(object[] objects)
        {
            // The instrument comes from the first argument; a non-instrument object yields a null
            // instrument.
            return new OrderType_SyntheticPeggedHybridIceberg(objects[0] as InstrumentDefinitionClass);
        }

        /// <summary>
        /// Builds the order type from a supplied order.
        /// </summary>
        /// <param name="originalOrder"></param>
        /// <returns></returns>
        public static OrderType IsOrderType(IOrder originalOrder)
        {
            var order = originalOrder as BaseOrder;
            if (order != null)
            {
                // Same test as OrderType_SyntheticPeggedHybrid except that IsIceberg must be true,
                // so the two types never claim the same order.
                if (order.OrderTypeAsString == Type && order.ExecInst == Type && order.PegScope == string.Empty && order.IsIceberg)
                {
                    var pm = new OrderType_SyntheticPeggedHybridIceberg(null);
                    // Fields are copied by the inherited ProcessOrder; no instrument is attached.
                    pm.ProcessOrder(originalOrder);
                    return pm;
                }
            }
            return null;
        }

        internal override void ProcessFixMessage(ref CALRIRIX.GeneralFunctionLibrary.Fix.FixMessage fixMessage, InstrumentDefinitionClass instrumentDefinition)
        {
            // Everything from the iceberg primary chain is written first.
            base.ProcessFixMessage(ref fixMessage, instrumentDefinition);
            // Runs after the base so that any tag 18 the chain wrote is dropped. TryRemove
            // tolerates the tag being absent.
            fixMessage.TryRemove(CALRIRIX.GeneralFunctionLibrary.Fix.FixTag.ExecInst);
        }
    }
}
