/*
 * Describes an order type by its OrderTypeID, on top of the primary key, display name and deleted
 * flag that Base_Descriptor holds. Update copies a changed OrderTypeID from the other descriptor,
 * lets the base update its own fields, and reports whether either part changed.
 */
using System.Diagnostics;

namespace CALRIRIX.Business.OrderManager.Internal
{
    [DebuggerDisplay("{DisplayName}")]
    public class OrderTypeID_Descriptor : Base_Descriptor<OrderTypeID_Descriptor>
    {
        public OrderTypeID_Descriptor(string strPrimaryKey, string strDisplayName, string strOrderTypeID, bool bDeleted)
            : base(strPrimaryKey, strDisplayName, bDeleted)
        {
            _OrderTypeID = strOrderTypeID;
        }

        public string OrderTypeID
        {
            get { return _OrderTypeID; }
        }

        public override bool Update(OrderDescriptorEvent<OrderTypeID_Descriptor> other)
        {
            bool bUpdated = false;

            // The argument is typed as the event wrapper, so only an OrderTypeID_Descriptor can
            // change the id; any other value leaves it as it was.
            OrderTypeID_Descriptor otherDesc = other as OrderTypeID_Descriptor;
            if (otherDesc != null)
            {
                if (otherDesc.OrderTypeID != OrderTypeID)
                {
                    _OrderTypeID = otherDesc.OrderTypeID;
                    bUpdated = true;
                }
            }

            // FireUpdate is called here only when the id alone changed; when base.Update reports a
            // change, this method makes no call of its own.
            if (base.Update(other))
            {
                bUpdated = true;
            }
            else if (bUpdated)
            {
                FireUpdate();
            }

            return bUpdated;
        }

        private string _OrderTypeID;
    }
}
