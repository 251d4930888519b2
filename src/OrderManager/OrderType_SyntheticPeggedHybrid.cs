/*
 * Describes a hybrid peg order that reuses the pegged order's price and offset handling but
 * carries its own type ID, "AOS:PHY". IsOrderType requires both OrdType and ExecInst to equal that
 * ID, an empty PegScope and no iceberg. It then builds an instance with no instrument and fills it
 * through ProcessOrder. Sending runs the full pegged chain and then strips tag 18, so the
 * inherited instruction "P" never leaves in the message.
 */
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    public class OrderType_SyntheticPeggedHybrid : OrderType_Pegged
    {
        #region Constructors

        public OrderType_SyntheticPeggedHybrid(InstrumentDefinitionClass instrumentDefinition)
            : base(instrumentDefinition)
        {
        }

        #endregion

        #region Static Members

        internal override string DisplayName
        {
            get
            {
                return "Peg to Hybrid (IG)";
            }
        }

        /// <summary>
        /// The Hybrid pegged id on the Vanilla FIX interface
        /// </summary>
        public static string Type
        {
            get
            {
                return "AOS:PHY";
            }
        }

        /// <summary>
        /// Overrides the "P" inherited from OrderType_Pegged, so this order type ID is sent
        /// instead.
        /// </summary>
        internal override string OrderTypeID { get { return Type; } }

        #endregion

        /// <summary>
        /// Required by the pegged base and written as tag 18 there, but removed again in
        /// ProcessFixMessage below.
        /// </summary>
        public override string ExecInstance { get { return "P"; } }

        /// <summary>
        /// Builds the order type from a supplied instrument definition.
        /// </summary>
        /// <param name="objects"></param>
        /// <returns></returns>
        public static OrderType CreateInstance(object[] objects)
        {
            return new OrderType_SyntheticPeggedHybrid(objects[0] as InstrumentDefinitionClass);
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
                // ExecInst is compared to the type ID "AOS:PHY", not to "P". Iceberg orders fall
                // to OrderType_SyntheticPeggedHybridIceberg.
                if (order.OrderTypeAsString == Type && order.ExecInst == Type && order.PegScope == string.Empty && !order.IsIceberg)
                {
                    var pm = new OrderType_SyntheticPeggedHybrid(null);
                    // Copies a non-zero price as the limit, and always copies the peg difference.
                    // The instrument stays null.
                    pm.ProcessOrder(originalOrder);
                    return pm;
                }
            }
            return null;
        }

        internal override void ProcessFixMessage(ref FixMessage fixMessage, InstrumentDefinitionClass instrumentDefinition)
        {
            // The base still throws if PegDifference is NaN, and writes the price, offset and tag
            // 18 before routing.
            base.ProcessFixMessage(ref fixMessage, instrumentDefinition);
            // Removal comes after the base call so that the pegged base's tag 18 is dropped.
            // TryRemove is used, so the call doesn't depend on the tag being present.
            fixMessage.TryRemove(FixTag.ExecInst);
        }
    }
}
