/*
 * Time-in-force kind whose type and FIX value both read the static TifId, so the two always match;
 * it keeps the default same-day expiry.
 */
namespace CALRIRIX.Business.OrderManager
{
    public class TimeInForceTypeDayPlus : TimeInForceType
    {
        public static string TifId = "X";

        protected override string TypeCore
        {
            get { return TifId; }
        }

        protected override string TimeInForceIDCore
        {
            get { return TifId; }
        }
    }
}
