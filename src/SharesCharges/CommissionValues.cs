namespace CALRIRIX.Business.SharesCharges
{
    /// <summary>
    /// The commission the server quotes for a share trade (reply "Utc").
    /// </summary>
    public class CommissionValues
    {
        public string Account { get; set; }

        public string Symbol { get; set; }

        /// <summary>
        /// The currency the commission is in.
        /// </summary>
        public string Currency { get; set; }

        public decimal Commission { get; set; }

        /// <summary>
        /// FIX CommType: "1" per unit, "2" percent, "3" absolute amount.
        /// </summary>
        public string CommissionType { get; set; }
    }
}
