namespace CALRIRIX.Business.OrderManager
{
    /// <summary>
    /// String constants for cap check messages and their results.
    /// </summary>
    public static class CapCheckConstants
    {
        /// <summary>
        /// Message type code for a cap check.
        /// </summary>
        public const string MESSAGETYPE_CAPCHECK = "UCAP";

        /// <summary>
        /// The tag to uniquely identify a CapCheck
        /// </summary>
        public const string CAP_CHECK_TAG = "CapCheck";

        /// <summary>
        /// The result of the output of CAPCHECK PASSED
        /// </summary>
        public const string PASSED = "PASSED";

        /// <summary>
        /// The description of the output on CAPCHECK failure
        /// </summary>
        public const string DESC = "DESC";

        /// <summary>
        /// A general error
        /// </summary>
        public const string ERROR = "ERROR";
    }
}
