namespace CALRIRIX.Business.Algos.Enumerations
{
    /// <summary>
    /// Describes the level of risk aversion for the UBS VWAP Algo
    /// </summary>
    public enum AlgorithmicRiskAversionType
    {
        /// <summary>
        /// Starts at 1, so default(AlgorithmicRiskAversionType) is 0, which is not a member.
        /// </summary>
        Low = 1,
        LowMedium = 2,
        Medium = 3,
        MediumHigh = 4,
        High = 5
    }
}
