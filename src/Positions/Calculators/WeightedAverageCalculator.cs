/*
 * Accumulates a weight-times-size sum and a total weight, and Value divides the first by the
 * second. For example, Add(2, 10) then Add(1, 40) gives 60 over 3, which is 20.
 */
namespace CALRIRIX.Business.Positions.Calculators
{
    public sealed class WeightedAverageCalculator : IWeightedAverageCalculator
    {
        private decimal _sumOfProducts = 0;
        private decimal _totalWeight = 0;

        public void Add(decimal weight, decimal size, string direction)
        {
            this._sumOfProducts += weight * size;
            this._totalWeight += weight;

            // Each call overwrites Direction, so it holds the last value passed.
            // IsDifferentDirection is set only from outside.
            this.Direction = direction;
        }

        /// <summary>
        /// With no weight added, or weights summing to zero, Value returns 0 instead of dividing by
        /// zero.
        /// </summary>
        public decimal Value => this._totalWeight == 0 ? 0 : this._sumOfProducts / this._totalWeight;

        public string Direction { get; set; }
        public bool IsDifferentDirection { get; set; }

        public override string ToString()
        {
            // A zero value or a flagged direction mismatch both give an empty string. Otherwise up
            // to four decimals print with en-GB formatting, for example 20.125.
            if (this.Value == 0 || IsDifferentDirection)
                return string.Empty;

            return this.Value.ToString("0.####", System.Globalization.CultureInfo.GetCultureInfo("en-GB").NumberFormat);
        }

        public string ToString(int digits)
        {
            if (this.Value == 0 || IsDifferentDirection)
                return string.Empty;

            return this.Value.ToString($"F{digits}", System.Globalization.CultureInfo.GetCultureInfo("en-GB").NumberFormat);
        }
    }
}
