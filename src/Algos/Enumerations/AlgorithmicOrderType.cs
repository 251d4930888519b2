namespace CALRIRIX.Business.Algos.Enumerations
{
    /// <summary>
    /// Order Type derived from the Algorithmic Strategy Configuration object.
    /// </summary>
    public enum AlgorithmicOrderType
    {
        /// <summary>
        /// Algorithmic strategy limit order type.
        /// </summary>
        Limit,

        /// <summary>
        /// Algorithmic strategy market order type.
        /// </summary>
        Market
    }
}
