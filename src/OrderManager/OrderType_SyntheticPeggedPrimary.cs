/*
 * Pegged order type with its own type ID and a fixed exec instruction value. IsOrderType
 * recognizes an order as this type when its order type string and its ExecInst both equal Type,
 * PegScope is empty, and the order is not an iceberg. It then builds an instance with no
 * instrument definition and passes the order to ProcessOrder. ProcessFixMessage lets the pegged
 * base class build the message, then strips the ExecInst tag.
 */
using System;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    public class OrderType_SyntheticPeggedPrimary : OrderType_Pegged
    {
        public OrderType_SyntheticPeggedPrimary(InstrumentDefinitionClass instrumentDefinition)
            : base(instrumentDefinition)
        {
        }

        internal override string DisplayName
        {
            get
            {
                return "Peg to Primary (Northbank)";
            }
        }

        public static string Type
        {
            get
            {
                return "AOS:PPR";
            }
        }

        internal override string OrderTypeID
        {
            get
            {
                return Type;
            }
        }

        public override string ExecInstance
        {
            get
            {
                return "R";
            }
        }

        /// <summary>
        /// Factory that takes the instrument definition from the first array element. A value of
        /// another type becomes null, and an empty array throws.
        /// </summary>
        public static OrderType CreateInstance(object[] objects)
        {
            return new OrderType_SyntheticPeggedPrimary(objects[0] as InstrumentDefinitionClass);
        }

        public static OrderType IsOrderType(IOrder originalOrder)
        {
            BaseOrder newOrder = originalOrder as BaseOrder;

            // A null PegScope does not equal string.Empty, so such orders are not recognized.
            if ((newOrder != null) && (newOrder.OrderTypeAsString == Type) && (newOrder.ExecInst == Type) && (newOrder.PegScope == string.Empty) && (!newOrder.IsIceberg))
            {
                OrderType orderType = new OrderType_SyntheticPeggedPrimary(null);
                orderType.ProcessOrder(originalOrder);
                return orderType;
            }

            return null;
        }

        internal override void ProcessFixMessage(ref FixMessage fixMessage, InstrumentDefinitionClass instrumentDefinition)
        {
            base.ProcessFixMessage(ref fixMessage, instrumentDefinition);
            // Runs after the base call, so any ExecInst the base set is dropped from the outgoing
            // message.
            fixMessage.TryRemove(FixTag.ExecInst);
        }
    }
}
