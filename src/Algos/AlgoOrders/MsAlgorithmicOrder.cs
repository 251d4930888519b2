/*
 * Common base for the MS strategy orders, all of which share the AlgoOrder model. The constructor
 * gives every instance an empty model, so serialization always has an object to write.
 * GetAlgorithmicTrade turns XML received for an order back into a trade. It deserializes through
 * the base class, then hands Item, cast with as to the type the strategy expects, to that
 * strategy's GetTradeModel.
 */
namespace CALRIRIX.Business.Algos.AlgoOrders
{
    using CALRIRIX.Business.Algos.Trade;
    using CALRIRIX.GeneralFunctionLibrary.Logger;
    using Enumerations;
    using CALRIRIX.Business.Algos.AlgoOrders.MilaLio;

    /// <summary>
    /// MilaLio strategies share one generated model, AlgoOrder, whose Item holds the
    /// strategy-specific parameters.
    /// </summary>
    public abstract class MsAlgorithmicOrder : L2AlgoOrder<AlgoOrder>
    {
        public const int MaximumPercentageVolume = 99;
        public const int MinimumPercentageVolume = 1;

        protected MsAlgorithmicOrder()
        {
            GeneratedModel = new AlgoOrder();
        }

        /// <summary>
        /// Generates a trade order from an MS order.
        /// </summary>
        /// <param name="xmlData">The <see cref="string"/>.</param>
        /// <param name="algorithmicStrategyType">The <see cref="AlgorithmicStrategyType"/>.</param>
        /// <returns>The <see cref="AlgorithmicTrade"/>.</returns>
        public static AlgorithmicTrade GetAlgorithmicTrade(string xmlData, AlgorithmicStrategyType algorithmicStrategyType)
        {
            AlgorithmicTrade algorithmicTrade = null;
            var order = DeserializeAlgoModel(xmlData, algorithmicStrategyType);
            if (order != null)
            {
                // Only VWAP, TWAP and target POV are handled; any other strategy type returns null
                // without a log entry, and an Item of the wrong type reaches GetTradeModel as
                // null.
                switch (algorithmicStrategyType)
                {
                    case AlgorithmicStrategyType.MsVwap:
                        algorithmicTrade = MsVolumeWeightedAveragePriceOrder.GetTradeModel(order.Item as VWAPType);
                        break;
                    case AlgorithmicStrategyType.MsTwap:
                        algorithmicTrade = MsTimeWeightedAveragePriceOrder.GetTradeModel(order.Item as TWAPType);
                        break;
                    case AlgorithmicStrategyType.MsTargetPov:
                        algorithmicTrade = MsTargetPovOrder.GetTradeModel(order.Item as TARGETPOVType);
                        break;
                }
            }
            else
            {
                Logger.LogCritical("Unable to parse MS Algo params");
            }
            return algorithmicTrade;
        }
    }
}
