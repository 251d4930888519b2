using System.Collections.Generic;

namespace CALRIRIX.Business.SharesCharges
{
    /// <summary>
    /// The commission and the charges the server works out for a share trade (reply "Utc2").
    /// </summary>
    public class CommissionCharges
    {
        private readonly List<CommissionCharge> _charges = new List<CommissionCharge>();

        public string Account { get; set; }

        public string Symbol { get; set; }

        /// <summary>
        /// The currency the commission is in.
        /// </summary>
        public string Currency { get; set; }

        public decimal Commission { get; set; }

        public List<CommissionCharge> Charges
        {
            get { return _charges; }
        }
    }
}
