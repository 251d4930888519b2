/*
 * Converts neutral TWAP parameters between AlgorithmicTrade and the generated TWAPType.
 * PopulateGeneratedModel writes into the TWAPType that the constructor placed in
 * GeneratedModel.Item. The static GetTradeModel reads a TWAPType back into a new AlgorithmicTrade
 * and is called by the neutral base class during XML parsing. Unlike the TAP variant, it carries
 * no urgency level. Start and end criteria hold either a bool include flag or a DateTime, and the
 * include flag takes precedence when writing.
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
    public class NeutralTimeWeightedAveragePriceOrder : NeutralAlgorithmicOrder
    {
        #region Data Members
        /// <summary>
        /// Static, so one schema is shared across every instance of this order type.
        /// </summary>
        public static XmlSchema Schema { get; set; }
        #endregion // Data Members

        #region Constructor
        public NeutralTimeWeightedAveragePriceOrder(IAlgorithmicStrategyService strategyService)
        {
            if (strategyService == null) throw new ArgumentNullException(nameof(strategyService));
            // The strategy descriptor comes from the injected service; a null service fails fast
            // before any model is touched.
            Strategy = strategyService.GetStrategyByType(AlgorithmicStrategyType.NeutralTwap);
            GeneratedModel.Item = new TWAPType();
        }
        #endregion // Constructor

        #region Override Methods
        public override void PopulateGeneratedModel(AlgorithmicTrade algorithmicTrade)
        {
            // Casts the Item set in the constructor; if something else has replaced Item, the cast
            // throws InvalidCastException. Fields are overwritten only when the trade supplies
            // them.
            TWAPType vwap = (TWAPType)GeneratedModel.Item;

            vwap.CompletionPriceSpecified = algorithmicTrade.CompletionPrice.HasValue;
            if (algorithmicTrade.CompletionPrice.HasValue)
            {
                vwap.CompletionPrice = algorithmicTrade.CompletionPrice.Value;
            }

            if (algorithmicTrade.PercentageVolume.HasValue)
            {
                // Invariant culture keeps the decimal point stable, so 7.5 is written as "7.5"
                // whatever the machine locale.
                vwap.MaxPctVolume = algorithmicTrade.PercentageVolume.Value.ToString(CultureInfo.InvariantCulture);
            }

            if (algorithmicTrade.IsIncludeOpen)
            {
                vwap.OrderStartCriteria = new OrderStartCriteriaType();
                vwap.OrderStartCriteria.Item = algorithmicTrade.IsIncludeOpen;
            }
            else
            {
                vwap.OrderStartCriteria = new OrderStartCriteriaType();
                if (algorithmicTrade.StartTime.HasValue)
                {
                    vwap.OrderStartCriteria.Item = algorithmicTrade.StartTime.Value;
                }
            }

            // Always replaced with a fresh object, so an end time from an earlier call does not
            // survive when IsIncludeClose is true.
            vwap.OrderEndCriteria = new OrderEndCriteriaType();
            if (algorithmicTrade.IsIncludeClose)
            {
                vwap.OrderEndCriteria.Item = algorithmicTrade.IsIncludeClose;
            }
            else
            {
                if (algorithmicTrade.EndTime.HasValue)
                {
                    vwap.OrderEndCriteria.Item = algorithmicTrade.EndTime.Value;
                }
            }

            GeneratedModel.Item = vwap;
        }

        public static AlgorithmicTrade GetTradeModel(TWAPType model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            AlgorithmicTrade strategy = new AlgorithmicTrade();
            strategy.Strategy = AlgorithmicStrategyType.NeutralTwap;

            // CompletionPrice is copied only when the Specified flag says the element was present;
            // otherwise it stays null.
            if (model.CompletionPriceSpecified)
            {
                strategy.CompletionPrice = model.CompletionPrice;
            }

            if (null != model.MaxPctVolume && null != model.MaxPctVolume && model.MaxPctVolume.Length > 0)
            {
                // NumberStyles.Number accepts a sign, thousands separators and a decimal point, so
                // "1,000.5" parses to 1000.5m. A failed parse is logged and leaves
                // PercentageVolume null.
                if (decimal.TryParse(model.MaxPctVolume, NumberStyles.Number, CultureInfo.InvariantCulture, out var result))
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
                if (model.OrderStartCriteria.Item is bool)
                {
                    strategy.IsIncludeOpen = (bool)model.OrderStartCriteria.Item;
                }
                else if (model.OrderStartCriteria.Item is DateTime)
                {
                    strategy.StartTime = (DateTime)model.OrderStartCriteria.Item;
                }
            }

            // An end criteria holding neither a bool nor a DateTime leaves IsIncludeClose and
            // EndTime as the new AlgorithmicTrade initialized them.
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
