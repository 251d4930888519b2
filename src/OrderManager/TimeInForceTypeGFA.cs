/*
 * Time-in-force kind that uses "5" as both its type and its FIX value and keeps the default
 * same-day expiry.
 */
namespace CALRIRIX.Business.OrderManager
{
    public class TimeInForceTypeGFA : TimeInForceType
    {
        protected override string TimeInForceIDCore
        {
            get { return "5"; }
        }

        protected override string TypeCore
        {
            get { return "5"; }
        }
    }
}
