/*
 * Describes a time-in-force by its TIF string and by a TimeInForce object that
 * TimeInForces.ClassFactory builds from the primary key and that answers ExpiresSameDay. Update
 * takes a changed TIF from the other descriptor and rebuilds that object from the other
 * descriptor's primary key. It then lets Base_Descriptor update its fields and reports whether
 * anything changed.
 */
using System.Diagnostics;

namespace CALRIRIX.Business.OrderManager.Internal
{
    [DebuggerDisplay("{DisplayName}")]
    public class TimeInForce_Descriptor : Base_Descriptor<TimeInForce_Descriptor>
    {
        public TimeInForce_Descriptor(string strPrimaryKey, string strDisplayName, string strTIF, bool bDeleted)
            : base(strPrimaryKey, strDisplayName, bDeleted)
        {
            _TIF = strTIF;
            _tif = TimeInForces.ClassFactory.CreateInstance(strPrimaryKey) as TimeInForce;
        }

        public bool ExpiresSameDay
        {
            get { return _tif.ExpiresSameDay; }
        }

        public string TIF
        {
            get { return _TIF; }
        }

        public override bool Update(OrderDescriptorEvent<TimeInForce_Descriptor> other)
        {
            bool bUpdated = false;

            TimeInForce_Descriptor otherDesc = other as TimeInForce_Descriptor;
            if (otherDesc != null)
            {
                if (otherDesc.TIF != TIF)
                {
                    _TIF = otherDesc.TIF;

                    // The object is rebuilt only when the TIF string differs, so a new primary key
                    // with the same TIF keeps the old TimeInForce object.
                    _tif = TimeInForces.ClassFactory.CreateInstance(otherDesc.PrimaryKey) as TimeInForce;

                    bUpdated = true;
                }
            }

            // As in OrderTypeID_Descriptor, FireUpdate runs here only when the TIF alone changed
            // and the base reported no change.
            if (base.Update(other))
            {
                bUpdated = true;
            }
            else if(bUpdated)
            {
                FireUpdate();
            }

            return bUpdated;
        }

        private string _TIF;
        private TimeInForce _tif;
    }
}
