/*
 * Holds the neutral urgency algo parameters, an urgency level and a percent breach, in an
 * UrgencyType inside GeneratedModel.Item. Callers set the strategy with SetStrategy and the
 * parameters either directly with SetUrgency or from a trade with PopulateGeneratedModel;
 * GetFixMessage then sets TargetMarketIDqualifier on the base message. GetAlgorithmicTrade and
 * GetTradeModel go the other way, from XML to a trade, and two static helpers convert urgency
 * levels to and from display strings.
 */
using CALRIRIX.Business.Algos.AlgoOrders.NeutralAlgos;
using CALRIRIX.Business.Algos.Enumerations;
using CALRIRIX.Business.Algos.StrategyService;
using CALRIRIX.Business.Algos.Trade;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using System.Xml.Schema;

namespace CALRIRIX.Business.Algos.AlgoOrders
{
    public class NeutralUrgencyOrder : L2AlgoOrder<AlgoOrderType>
    {
        #region Static property
        private static XmlSchema _schema;
        public static XmlSchema Schema
        {
            get { return _schema; }
            set { _schema = value; }
        }
        #endregion

        private const string FUTURES_ALGO_TAG = "BRATEVIK";
        /// <summary>
        /// Creates the model wrapper here, so PopulateGeneratedModel can cast Item to UrgencyType
        /// right away.
        /// </summary>
        public NeutralUrgencyOrder()
        {
            GeneratedModel = new AlgoOrderType();
            GeneratedModel.Item = new UrgencyType();
        }

        /// <summary>
        /// The strategy is not looked up in the constructor, so it must be supplied here.
        /// </summary>
        public void SetStrategy(AlgorithmicStrategy strat)
        {
            Strategy = strat;
        }

        /// <summary>
        /// Replaces Item with a new UrgencyType instead of editing the existing one; the type stays
        /// the same, so later casts still work.
        /// </summary>
        public void SetUrgency(BreachUrgencyValueType urgencyLevel, string breach)
        {
            var model = new UrgencyType();
            model.UrgencyLevel = urgencyLevel;
            model.PercentBreach = breach;
            
            GeneratedModel.Item = model;
        }

        /// <summary>
        /// Returns null after a critical log when deserialization gives no model. If the model's
        /// Item is not an UrgencyType, the cast yields null and GetTradeModel throws
        /// ArgumentNullException.
        /// </summary>
        public static AlgorithmicTrade GetAlgorithmicTrade(string xmlData, AlgorithmicStrategyType algorithmicStrategyType)
        {
            AlgorithmicTrade algorithmicTrade = null;
            
            var model = DeserializeAlgoModel(xmlData, algorithmicStrategyType);
            
            if (model != null)
            {
                algorithmicTrade = GetTradeModel(model.Item as UrgencyType);
            }
            else
            {
                GeneralFunctionLibrary.Logger.Logger.LogCritical("Unable to parse Neutral Algo params");
            }
            
            return algorithmicTrade;
        }

        /// <summary>
        /// Unlike SetUrgency, overwrites both fields of the existing UrgencyType in place.
        /// </summary>
        public override void PopulateGeneratedModel(AlgorithmicTrade algorithmicTrade)
        {
            var model = (UrgencyType)GeneratedModel.Item;
            model.UrgencyLevel = algorithmicTrade.BreachUrgencyLevel;
            model.PercentBreach = algorithmicTrade.BreachPercent;
        }

        public override FixMessage GetFixMessage(string clientOrderId)
        {
            var message = base.GetFixMessage(clientOrderId);

            // Sets the TargetMarketIDqualifier tag on the base message to the class constant.
            message.Set(FixTag.TargetMarketIDqualifier, FUTURES_ALGO_TAG);

            return message;
        }

        /// <summary>
        /// Copies both urgency fields and tags the trade NeutralUrgency; a null model throws.
        /// </summary>
        public static AlgorithmicTrade GetTradeModel(UrgencyType model)
        {
            if (model == null)
            {
                throw new System.ArgumentNullException("model");
            }

            var trade = new AlgorithmicTrade();
            trade.BreachUrgencyLevel = model.UrgencyLevel;
            trade.BreachPercent = model.PercentBreach;
            trade.Strategy = AlgorithmicStrategyType.NeutralUrgency;

            return trade;
        }

        /// <summary>
        /// Exact, case-sensitive match: "High" gives HIGH and "Medium" gives MEDIUM, while "high",
        /// "Low", an empty string or null all give LOW.
        /// </summary>
        public static BreachUrgencyValueType ConvertStringToAlgoUrgency(string urgency)
        {
            BreachUrgencyValueType val = BreachUrgencyValueType.LOW;
            
            if (urgency == "High")
                val = BreachUrgencyValueType.HIGH;
            else if (urgency == "Medium")
                val = BreachUrgencyValueType.MEDIUM;
            
            return val;
        }

        /// <summary>
        /// Produces the strings ConvertStringToAlgoUrgency accepts, so each of the three levels
        /// round-trips; any other value gives "Not Set", which converts back to LOW.
        /// </summary>
        public static string ConvertUrgencyToString(BreachUrgencyValueType breachUrgencyLevel)
        {
            string val = string.Empty;
            
            switch (breachUrgencyLevel)
            {
                case BreachUrgencyValueType.LOW:
                    val = "Low";
                    break;

                case BreachUrgencyValueType.MEDIUM:
                    val = "Medium";
                    break;

                case BreachUrgencyValueType.HIGH:
                    val = "High";
                    break;

                default:
                    val = "Not Set";
                    break;
            }
            
            return val;
        }
    }
}
