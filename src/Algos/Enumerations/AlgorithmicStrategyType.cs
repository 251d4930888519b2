namespace CALRIRIX.Business.Algos.Enumerations
{
    /// <summary>
    /// Algorithmic strategy type.
    /// </summary>
    public enum AlgorithmicStrategyType
    {
        /// <summary>
        /// Unknown algorithmic strategy type.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// UBS-VWAP
        /// </summary>
        UbsVwap = 1,

        /// <summary>
        /// UBS-TWAP
        /// </summary>
        UbsTwap = 2,

        /// <summary>
        /// UBS-Volume In Line
        /// </summary>
        UbsVolumeInLine = 3,

        /// <summary>
        /// MS-VWAP
        /// </summary>
        MsVwap = 4,

        /// <summary>
        /// MS-TWAP
        /// </summary>
        MsTwap = 5,

        /// <summary>
        /// TargetPOV
        /// </summary>
        MsTargetPov = 6,

        /// <summary>
        /// UBS-Swoop
        /// </summary>
        UbsSwoop = 7,

        /// <summary>
        /// UBS-Tap
        /// </summary>
        UbsTap = 8,

        /// <summary>
        /// Neutral VWAP
        /// </summary>
        NeutralVwap = 9,

        /// <summary>
        /// Neutral TAP
        /// </summary>
        NeutralTap = 10,

        /// <summary>
        /// Neutral TWAP
        /// </summary>
        NeutralTwap = 11,

        /// <summary>
        /// Neutral Volume In-line
        /// </summary>
        NeutralVolumeInLine = 12,

        /// <summary>
        /// Neutral Urgency
        /// </summary>
        NeutralUrgency = 13,
    }
}
