/*
 * Iceberg counterpart of the synthetic peg-to-primary type, built on
 * OrderType_IcebergPeggedPrimary and given its own type ID. IsOrderType applies the same checks as
 * the non-iceberg type but requires IsIceberg to be true. ProcessFixMessage lets the base build
 * the message, then removes the ExecInst tag.
 */
using System;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    public class OrderType_SyntheticPeggedPrimaryIceberg : OrderType_IcebergPeggedPrimary
    {
        public OrderType_SyntheticPeggedPrimaryIceberg(InstrumentDefinitionClass instrumentDefinition)
            : base(instrumentDefinition)
        {
        }

        internal override string DisplayName
        {
            get
            {
                return "Peg to Primary Iceberg (Northbank)";
            }
        }

        public static string Type
        {
            get
            {
                return "AOS:IPR";
            }
        }

        internal override string OrderTypeID
        {
            get
            {
                return Type;
            }
        }

        /// <summary>
        /// Same factory shape: the first array element becomes the instrument definition, or null
        /// if it is of another type.
        /// </summary>
        public static OrderType CreateInstance(object[] objects)
        {
            return new OrderType_SyntheticPeggedPrimaryIceberg(objects[0] as InstrumentDefinitionClass);
        }

        public static OrderType IsOrderType(IOrder originalOrder)
        {
            BaseOrder newOrder = originalOrder as BaseOrder;

            if ((newOrder != null) && (newOrder.OrderTypeAsString == Type) && (newOrder.ExecInst == Type) && (newOrder.PegScope == string.Empty) && (newOrder.IsIceberg))
            {
                // Built with no instrument definition; the recognized order is then passed to
                // ProcessOrder.
                OrderType orderType = new OrderType_SyntheticPeggedPrimaryIceberg(null);
                orderType.ProcessOrder(originalOrder);
                return orderType;
            }

            return null;
        }

        internal override void ProcessFixMessage(ref FixMessage fixMessage, InstrumentDefinitionClass instrumentDefinition)
        {
            base.ProcessFixMessage(ref fixMessage, instrumentDefinition);
            fixMessage.TryRemove(FixTag.ExecInst);
        }
    }
}
