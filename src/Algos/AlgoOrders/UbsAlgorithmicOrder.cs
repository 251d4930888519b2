/*
 * Turns serialized XML parameters for a UBS algorithmic strategy into an AlgorithmicTrade. The XML
 * is deserialized into an AlgoOrder, and the strategy type selects the static GetTradeModel of the
 * matching UBS order class. The protected constructor creates GeneratedModel so that each derived
 * constructor can set its own parameter type as Item.
 */
using CALRIRIX.Business.Algos.AlgoOrders.Ubs;
using CALRIRIX.Business.Algos.Enumerations;
using CALRIRIX.Business.Algos.Trade;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.Algos.AlgoOrders
{
    public abstract class UbsAlgorithmicOrder : L2AlgoOrder<AlgoOrder>
    {
        #region Constants
        /// <summary>
        /// UBS percentage-volume bounds; the maximum is 50, where the neutral base class allows
        /// 100.
        /// </summary>
        public const int MaximumPercentageVolume = 50;
        public const int MinimumPercentageVolume = 1;
        #endregion // Constants

        #region Constructor
        protected UbsAlgorithmicOrder()
        {
            GeneratedModel = new AlgoOrder();
        }
        #endregion // Constructor

        #region Static Methods
        public static AlgorithmicTrade GetAlgorithmicTrade(string xmlData, AlgorithmicStrategyType algorithmicStrategyType)
        {
            AlgorithmicTrade algorithmicTrade = null;

            AlgoOrder algoOrder = DeserializeAlgoModel(xmlData, algorithmicStrategyType);

            // A null deserialization result is logged as critical and returns null. An Item of the
            // wrong type reaches GetTradeModel as null through the as cast, which
            // UbsTapOrder.GetTradeModel rejects with ArgumentNullException.
            if (algoOrder != null)
            {
                switch (algorithmicStrategyType)
                {
                    case AlgorithmicStrategyType.UbsVwap:
                        algorithmicTrade = UbsVolumeWeightedAveragePriceOrder.GetTradeModel(algoOrder.Item as VWAPType);
                        break;
                    case AlgorithmicStrategyType.UbsTwap:
                        algorithmicTrade = UbsTimeWeightedAveragePriceOrder.GetTradeModel(algoOrder.Item as TWAPType);
                        break;
                    case AlgorithmicStrategyType.UbsVolumeInLine:
                        algorithmicTrade = UbsVolumeInLineOrder.GetTradeModel(algoOrder.Item as VolumeInlineType);
                        break;
                    case AlgorithmicStrategyType.UbsSwoop:
                        algorithmicTrade = UbsSwoopOrder.GetTradeModel(algoOrder.Item as SwoopType);
                        break;
                    case AlgorithmicStrategyType.UbsTap:
                        algorithmicTrade = UbsTapOrder.GetTradeModel(algoOrder.Item as TAPType);
                        break;
                    // Any other strategy type, including the neutral ones, returns null without
                    // logging.
                    default:
                        break;
                }
            }
            else
            {
                Logger.LogCritical("Unable to parse UBS Algo params");
            }

            return algorithmicTrade;
        }
        #endregion // Static Methods
    }
}
