/*
 * Selectable "Good for Auction" time in force backed by TimeInForceTypeGFA. IsTimeInForce
 * delegates to BasicTimeInForceFromOrder, so depending on the order's time-in-force string it may
 * return another TimeInForce subclass or null.
 */
using System.Diagnostics;
using CALRIRIX.Business.TradeBook.DataModel;

namespace CALRIRIX.Business.OrderManager
{
    [DebuggerDisplay("{DisplayName}")]
    public class TimeInForce_GFA : TimeInForce<TimeInForceTypeGFA>
    {
        internal override string DisplayName
        {
            get { return "Good for Auction"; }
        }

        public static TimeInForce CreateInstance(object[] o)
        {
            return new TimeInForce_GFA();
        }

        public static TimeInForce IsTimeInForce(IOrder orgOrder)
        {
            return BasicTimeInForceFromOrder(orgOrder);
        }
    }
}
