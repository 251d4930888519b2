namespace CALRIRIX.Business.Positions.Calculators
{
    /// <summary>
    /// Calculates Weighted average
    /// </summary>
    public interface IWeightedAverageCalculator
    {
        /// <summary>
        /// Add weight and size
        /// </summary>
        /// <param name="weight">
        /// For example, size* opening price
        /// </param>
        /// <param name="direction">
        /// direction 
        /// </param>
        void Add(decimal weight, decimal size, string direction);
        /// <summary>
        /// The weighted average of the weights added so far.
        /// </summary>
        decimal Value { get; }

        string Direction { get; set; }
        /// <summary>
        /// Set when added entries do not all share the same direction.
        /// </summary>
        bool IsDifferentDirection { get; set; }

        /// <summary>
        /// Declared here so callers can format the value through the interface. The other overload
        /// takes the number of digits.
        /// </summary>
        string ToString();
        string ToString(int digits);
    }
}
