namespace CALRIRIX.Business.Deposit
{
    /// <summary>
    /// The limited-risk premium of an instrument: what a guaranteed stop costs on top of the risk up
    /// to the stop. The factor is in points or a percentage of the price, as its unit says.
    /// </summary>
    public class LimitedRiskData
    {
        private readonly double? _premiumFactor;
        private readonly LimitedRiskPremiumFactorUnit _premiumFactorUnit;

        public LimitedRiskData(double? premiumFactor, LimitedRiskPremiumFactorUnit premiumFactorUnit)
        {
            _premiumFactor = premiumFactor;
            _premiumFactorUnit = premiumFactorUnit;
        }

        /// <summary>
        /// The premium for a size at a price: factor * size in points, factor% of price * size as a
        /// percentage; zero with no factor or no unit.
        /// </summary>
        public decimal GetPremium(decimal price, decimal size)
        {
            if (!_premiumFactor.HasValue)
                return decimal.Zero;

            decimal factor = (decimal)_premiumFactor.Value;
            switch (_premiumFactorUnit)
            {
                case LimitedRiskPremiumFactorUnit.Pts:
                    return factor * size;
                case LimitedRiskPremiumFactorUnit.Pct:
                    return factor / 100m * price * size;
                default:
                    return decimal.Zero;
            }
        }
    }
}
