/*
 * Translates neutral volume-in-line parameters between AlgorithmicTrade and the generated
 * VolumeInLineType in both directions. The percentage is written to and read from TargetPctVolume,
 * where the other neutral strategies use MaxPctVolume, but it shares the single PercentageVolume
 * field on AlgorithmicTrade. The constructor installs a VolumeInLineType in GeneratedModel.Item,
 * which PopulateGeneratedModel then fills. The static GetTradeModel is reached from the neutral
 * base class after deserialization.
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
    public class NeutralVolumeInLineOrder : NeutralAlgorithmicOrder
    {
        #region Data Members
        /// <summary>
        /// Held per class rather than per instance; nothing here assigns it.
        /// </summary>
        public static XmlSchema Schema { get; set; }
        #endregion // Data Members

        #region Constructor
        public NeutralVolumeInLineOrder(IAlgorithmicStrategyService strategyService)
        {
            if (strategyService == null) throw new ArgumentNullException(nameof(strategyService));
            // Resolves the neutral volume-in-line strategy description before the parameter model
            // is created.
            Strategy = strategyService.GetStrategyByType(AlgorithmicStrategyType.NeutralVolumeInLine);
            GeneratedModel.Item = new VolumeInLineType();
        }
        #endregion // Constructor

        #region Override Methods
        public override void PopulateGeneratedModel(AlgorithmicTrade algorithmicTrade)
        {
            VolumeInLineType volumeInLine = (VolumeInLineType)GeneratedModel.Item;

            // Setting the Specified flag from HasValue means a cleared CompletionPrice also stops
            // the element from being serialized, even if an earlier call set a value.
            volumeInLine.CompletionPriceSpecified = algorithmicTrade.CompletionPrice.HasValue;
            if (algorithmicTrade.CompletionPrice.HasValue)
            {
                volumeInLine.CompletionPrice = algorithmicTrade.CompletionPrice.Value;
            }

            if (algorithmicTrade.PercentageVolume.HasValue)
            {
                // A null PercentageVolume leaves TargetPctVolume holding whatever it had before,
                // since the model instance is reused across calls.
                volumeInLine.TargetPctVolume = algorithmicTrade.PercentageVolume.Value.ToString(CultureInfo.InvariantCulture);
            }

            if (algorithmicTrade.IsIncludeOpen)
            {
                volumeInLine.OrderStartCriteria = new OrderStartCriteriaType();
                volumeInLine.OrderStartCriteria.Item = algorithmicTrade.IsIncludeOpen;
            }
            else
            {
                // With open inclusion off, Item becomes the start DateTime, or stays null when no
                // start time is given.
                volumeInLine.OrderStartCriteria = new OrderStartCriteriaType();
                if (algorithmicTrade.StartTime.HasValue)
                {
                    volumeInLine.OrderStartCriteria.Item = algorithmicTrade.StartTime.Value;
                }
            }

            volumeInLine.OrderEndCriteria = new OrderEndCriteriaType();
            // Same precedence as the start side: a true include flag is stored as the bool and
            // EndTime is ignored.
            if (algorithmicTrade.IsIncludeClose)
            {
                volumeInLine.OrderEndCriteria.Item = algorithmicTrade.IsIncludeClose;
            }
            else
            {
                if (algorithmicTrade.EndTime.HasValue)
                {
                    volumeInLine.OrderEndCriteria.Item = algorithmicTrade.EndTime.Value;
                }
            }

            GeneratedModel.Item = volumeInLine;
        }

        public static AlgorithmicTrade GetTradeModel(VolumeInLineType model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            AlgorithmicTrade strategy = new AlgorithmicTrade();
            strategy.Strategy = AlgorithmicStrategyType.NeutralVolumeInLine;

            if (model.CompletionPriceSpecified)
            {
                strategy.CompletionPrice = model.CompletionPrice;
            }

            // Only non-empty text is parsed; a value such as "20" yields 20m, and an unparsable
            // value is logged while PercentageVolume stays unset.
            if (null != model.TargetPctVolume && null != model.TargetPctVolume && model.TargetPctVolume.Length > 0)
            {
                if (decimal.TryParse(model.TargetPctVolume, NumberStyles.Number, CultureInfo.InvariantCulture, out var result))
                {
                    strategy.PercentageVolume = result;
                }
                else
                {
                    Logger.LogError("Unable to parse MaxPctVolume");
                }
            }

            if (model.OrderStartCriteria != null)
            {
                // Type checks on the boxed Item decide the field: bool sets open inclusion and
                // DateTime sets the start time; a null Item matches neither.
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
