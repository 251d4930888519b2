// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
namespace CALRIRIX.GeneralFunctionLibrary
{
    /// <summary>
    /// FIX OrdStatus (tag 39) values, plus the client-specific codes under Code.
    /// </summary>
    public static class OrderStatus
    {
        public const string Filled = "2";
        public const string DoneForDay = "3";
        public const string Canceled = "4";
        public const string Replaced = "5";
        public const string Stopped = "7";
        public const string Rejected = "8";
        public const string Suspended = "9";
        public const string Expired = "C";

        /// <summary>Status codes as the order servers send them.</summary>
        public static class Code
        {
            public const string PendingNew = "A";
            /// <summary>A new order that already has traded quantity (standard "2").</summary>
            public const string NewWithTradedQuantity = "2";
            /// <summary>Filled and booked.</summary>
            public const string Filled = "U2";
            /// <summary>Filled and booked by hand.</summary>
            public const string FilledManually = "U4";

            /// <summary>Codes reused with a client-side meaning.</summary>
            public static class Client
            {
                public const string OTCCancel = "4";
                public const string TimedOut = "8";
                public const string OTCRejectThreeDays = "C";
            }
        }
    }

    /// <summary>
    /// FIX TimeInForce (tag 59) values.
    /// </summary>
    public static class TimeInForce
    {
        public const string GoodTillCancel = "1";
        public const string GoodTillDate = "6";
    }
}
