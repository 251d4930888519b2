namespace CALRIRIX.Business.SharesCharges
{
    /// <summary>
    /// One charge on a share trade (a FIX MiscFees entry), e.g. stamp duty or an exchange levy.
    /// </summary>
    public class CommissionCharge
    {
        /// <summary>
        /// FIX MiscFeeType, e.g. "2" tax, "4" exchange fees, "5" stamp.
        /// </summary>
        public string Type { get; set; }

        public decimal Amount { get; set; }

        public string Currency { get; set; }
    }
}
