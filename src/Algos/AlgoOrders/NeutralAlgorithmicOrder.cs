/*
 * Turns serialized XML parameters for a neutral algorithmic strategy into an AlgorithmicTrade. The
 * XML is deserialized into an AlgoOrderType, and the strategy type then picks which subclass's
 * static GetTradeModel reads the typed Item. Each subclass constructor relies on this base
 * constructor having created GeneratedModel, and then puts its own parameter type into
 * GeneratedModel.Item.
 */
using CALRIRIX.Business.Algos.AlgoOrders.NeutralAlgos;
using CALRIRIX.Business.Algos.Enumerations;
using CALRIRIX.Business.Algos.Trade;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.Algos.AlgoOrders
{
    public abstract class NeutralAlgorithmicOrder : L2AlgoOrder<AlgoOrderType>
    {
        #region Constants
        /// <summary>
        /// Percentage-volume bounds for neutral strategies; the UBS base class uses a maximum of 50
        /// instead.
        /// </summary>
        public const int MaximumPercentageVolume = 100;
        public const int MinimumPercentageVolume = 1;
        #endregion // Constants

        #region Constructor
        protected NeutralAlgorithmicOrder()
        {
            // Created here so derived constructors can assign GeneratedModel.Item straight away.
            GeneratedModel = new AlgoOrderType();
        }
        #endregion // Constructor

        #region Static Methods
        public static AlgorithmicTrade GetAlgorithmicTrade(string xmlData, AlgorithmicStrategyType algorithmicStrategyType)
        {
            AlgorithmicTrade algorithmicTrade = null;

            AlgoOrderType algoOrder = DeserializeAlgoModel(xmlData, algorithmicStrategyType);

            // A null result from deserialization is logged as critical and returns null. When Item
            // is not the type a case expects, the as cast passes null, and that GetTradeModel
            // throws ArgumentNullException.
            if (algoOrder != null)
            {
                switch (algorithmicStrategyType)
                {
                    case AlgorithmicStrategyType.NeutralTap:
                        algorithmicTrade = NeutralTAPOrder.GetTradeModel(algoOrder.Item as TAPType);
                        break;                    
                    case AlgorithmicStrategyType.NeutralVwap:
                        algorithmicTrade = NeutralVolumeWeightedAveragePriceOrder.GetTradeModel(algoOrder.Item as VWAPType);
                        break;
                    case AlgorithmicStrategyType.NeutralVolumeInLine:
                        algorithmicTrade = NeutralVolumeInLineOrder.GetTradeModel(algoOrder.Item as VolumeInLineType);
                        break;
                    case AlgorithmicStrategyType.NeutralTwap:
                        algorithmicTrade = NeutralTimeWeightedAveragePriceOrder.GetTradeModel(algoOrder.Item as TWAPType);
                        break;
                    // Strategy types without a case here return null without logging.
                    default:
                        break;
                }
            }
            else
            {
                Logger.LogCritical("Unable to parse Neutral Algo params");
            }

            return algorithmicTrade;
        }
        #endregion // Static Methods

    }
}
