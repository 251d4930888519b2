namespace CALRIRIX.Business.Algos.Enumerations
{
    /// <summary>
    /// Describes the urgency level for the Neutral Urgency Algo
    /// </summary>
    public enum AlgorithmicUrgencyLevelType
    {
        /// <summary>
        /// Implicit values from 0, unlike AlgorithmicRiskAversionType, which starts at 1.
        /// </summary>
        Low,
        LowMedium,
        Medium,
        MediumHigh,
        High
    }
}
