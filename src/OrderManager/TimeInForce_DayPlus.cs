/*
 * Selectable "Day (All Sessions)" time in force whose codes come from TimeInForceTypeDayPlus.
 * CreateInstance ignores its argument. IsTimeInForce does not check the order's code itself; it
 * returns whatever time in force ClassFactory maps the order's time-in-force string to.
 */
using System.Diagnostics;
using CALRIRIX.Business.TradeBook.DataModel;

namespace CALRIRIX.Business.OrderManager
{
    [DebuggerDisplay("{DisplayName}")]
    public class TimeInForce_DayPlus : TimeInForce<TimeInForceTypeDayPlus>
    {
        internal override string DisplayName
        {
            get { return "Day (All Sessions)"; }
        }

        public static TimeInForce CreateInstance(object[] o)
        {
            return new TimeInForce_DayPlus();
        }

        public static TimeInForce IsTimeInForce(IOrder orgOrder)
        {
            return BasicTimeInForceFromOrder(orgOrder);
        }
    }
}
