/*
 * Holds the outcome of a cancel request: its FIX message, order ID, success flag and reason.
 */
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.TradeBook
{
    public class CancelResponseArgs
    {

        public FixMessage FixMessage { get; internal set; }
        public string OrderID;
        public bool Success { get; internal set; }
        public string Reason { get; internal set; }
    }
}
