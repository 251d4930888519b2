/*
 * Maps neutral TAP parameters in both directions. PopulateGeneratedModel copies an
 * AlgorithmicTrade into the TAPType held in GeneratedModel.Item, and the static GetTradeModel
 * builds a new AlgorithmicTrade from a TAPType. The start and end criteria each carry a single
 * Item, which is either a bool for include open or close, or a DateTime for an explicit time.
 * Percentage volume travels as an invariant-culture string, and urgency is cast between the two
 * enums by numeric value, so their underlying values must keep matching.
 */
using System.Globalization;
using System.Xml.Schema;
using CALRIRIX.Business.Algos.Enumerations;
using CALRIRIX.Business.Algos.AlgoOrders.NeutralAlgos;
using CALRIRIX.Business.Algos.StrategyService;
using CALRIRIX.Business.Algos.Trade;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using System;

namespace CALRIRIX.Business.Algos.AlgoOrders
{
    public class NeutralTAPOrder : NeutralAlgorithmicOrder
    {
        #region Data Members
        /// <summary>
        /// Shared by all instances of this class and not assigned here.
        /// </summary>
        public static XmlSchema Schema { get; set; }
        #endregion // Data Members

        #region Constructor
        public NeutralTAPOrder(IAlgorithmicStrategyService strategyService)
        {
            if (strategyService == null) throw new ArgumentNullException(nameof(strategyService));
            // GeneratedModel already exists from the base constructor; setting Item to a TAPType
            // is what the cast in PopulateGeneratedModel depends on.
            Strategy = strategyService.GetStrategyByType(AlgorithmicStrategyType.NeutralTap);
            GeneratedModel.Item = new TAPType();
        }
        #endregion // Constructor

        #region Override Methods
        public override void PopulateGeneratedModel(AlgorithmicTrade algorithmicTrade)
        {
            // Updates the existing TAPType in place, so any field this method skips keeps its
            // earlier value; for example, a null PercentageVolume leaves a previous MaxPctVolume
            // unchanged.
            TAPType tap = (TAPType)GeneratedModel.Item;

            // The Specified flag follows the XmlSerializer convention of emitting a value-type
            // element only when its flag is true, so a missing CompletionPrice is omitted rather
            // than written as zero.
            tap.CompletionPriceSpecified = algorithmicTrade.CompletionPrice.HasValue;
            if (algorithmicTrade.CompletionPrice.HasValue)
            {
                tap.CompletionPrice = algorithmicTrade.CompletionPrice.Value;
            }

            if (algorithmicTrade.PercentageVolume.HasValue)
            {
                tap.MaxPctVolume = algorithmicTrade.PercentageVolume.Value.ToString(CultureInfo.InvariantCulture);
            }

            tap.UrgencyLevel = (UrgencyLevelType)algorithmicTrade.UrgencyLevel;

            // A true IsIncludeOpen wins over StartTime. When the flag is false and StartTime is
            // null, the criteria object is still written, with a null Item.
            if (algorithmicTrade.IsIncludeOpen)
            {
                tap.OrderStartCriteria = new OrderStartCriteriaType();
                tap.OrderStartCriteria.Item = algorithmicTrade.IsIncludeOpen;
            }
            else
            {
                tap.OrderStartCriteria = new OrderStartCriteriaType();
                if (algorithmicTrade.StartTime.HasValue)
                {
                    tap.OrderStartCriteria.Item = algorithmicTrade.StartTime.Value;
                }
            }

            tap.OrderEndCriteria = new OrderEndCriteriaType();
            if (algorithmicTrade.IsIncludeClose)
            {
                tap.OrderEndCriteria.Item = algorithmicTrade.IsIncludeClose;
            }
            else
            {
                if (algorithmicTrade.EndTime.HasValue)
                {
                    tap.OrderEndCriteria.Item = algorithmicTrade.EndTime.Value;
                }
            }

            GeneratedModel.Item = tap;
        }

        public static AlgorithmicTrade GetTradeModel(TAPType model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            AlgorithmicTrade strategy = new AlgorithmicTrade();
            strategy.Strategy = AlgorithmicStrategyType.NeutralTap;

            if (model.CompletionPriceSpecified)
            {
                strategy.CompletionPrice = model.CompletionPrice;
            }

            // Missing or empty text leaves PercentageVolume null. Text such as "12.5" parses to
            // 12.5m, and unparsable text is logged and also left null.
            if (null != model.MaxPctVolume && null != model.MaxPctVolume && model.MaxPctVolume.Length > 0) 
            {
                if (decimal.TryParse(model.MaxPctVolume, NumberStyles.Number, CultureInfo.InvariantCulture, out var result))
                {
                    strategy.PercentageVolume = result;
                }
                else
                {
                    Logger.LogError("Unable to parse MaxPctVolume");
                }
            }

            strategy.UrgencyLevel = (AlgorithmicUrgencyLevelType)model.UrgencyLevel;

            // A bool Item sets IsIncludeOpen and a DateTime Item sets StartTime; any other Item,
            // including null, leaves both at their defaults.
            if (model.OrderStartCriteria != null)
            {
                if (model.OrderStartCriteria.Item is bool)
                {
                    strategy.IsIncludeOpen = (bool)model.OrderStartCriteria.Item;
                }
                else if (model.OrderStartCriteria.Item is DateTime)
                {
                    strategy.StartTime = (DateTime)model.OrderStartCriteria.Item;
                }
            }

            if (model.OrderEndCriteria != null)
            {
                if (model.OrderEndCriteria.Item is bool)
                {
                    strategy.IsIncludeClose = (bool)model.OrderEndCriteria.Item;
                }
                else if (model.OrderEndCriteria.Item is DateTime)
                {
                    strategy.EndTime = (DateTime)model.OrderEndCriteria.Item;
                }
            }

            return strategy;
        }
        #endregion // Override Methods
    }
}
