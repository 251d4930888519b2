/*
 * Converts neutral VWAP parameters both ways between AlgorithmicTrade and the generated VWAPType.
 * The constructor fixes the strategy and puts a VWAPType into GeneratedModel.Item, and
 * PopulateGeneratedModel fills that instance from a trade. The static GetTradeModel, called by the
 * neutral base class after XML deserialization, builds a new trade from a VWAPType. Like TWAP it
 * has no urgency field, and the start and end criteria are each stored as either a bool include
 * flag or a DateTime.
 */
using System;
using System.Globalization;
using System.Xml.Schema;
using CALRIRIX.Business.Algos.Enumerations;
using CALRIRIX.Business.Algos.AlgoOrders.NeutralAlgos;
using CALRIRIX.Business.Algos.StrategyService;
using CALRIRIX.Business.Algos.Trade;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.Algos.AlgoOrders
{
    public class NeutralVolumeWeightedAveragePriceOrder : NeutralAlgorithmicOrder
    {
        #region Data Members
        /// <summary>
        /// One schema per order class, shared by all its instances.
        /// </summary>
        public static XmlSchema Schema { get; set; }
        #endregion // Data Members

        #region Constructor
        public NeutralVolumeWeightedAveragePriceOrder(IAlgorithmicStrategyService strategyService)
        {
            // Throws before touching the model when the service is missing.
            if (strategyService == null) throw new ArgumentNullException(nameof(strategyService));
            Strategy = strategyService.GetStrategyByType(AlgorithmicStrategyType.NeutralVwap);
            GeneratedModel.Item = new VWAPType();
        }
        #endregion // Constructor

        #region Override Methods
        public override void PopulateGeneratedModel(AlgorithmicTrade algorithmicTrade)
        {
            // The cast relies on the constructor having stored a VWAPType; calling this after Item
            // has been replaced with another type throws InvalidCastException.
            VWAPType vwap = (VWAPType)GeneratedModel.Item;

            vwap.CompletionPriceSpecified = algorithmicTrade.CompletionPrice.HasValue;
            if (algorithmicTrade.CompletionPrice.HasValue)
            {
                vwap.CompletionPrice = algorithmicTrade.CompletionPrice.Value;
            }

            if (algorithmicTrade.PercentageVolume.HasValue)
            {
                // The decimal is written with invariant culture, so a value like 33.3 round-trips
                // through the invariant parse in GetTradeModel.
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

            // A new end criteria is created on every call. Its Item is true, the end time, or null
            // when neither is set.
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

        public static AlgorithmicTrade GetTradeModel(VWAPType model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            AlgorithmicTrade strategy = new AlgorithmicTrade();
            strategy.Strategy = AlgorithmicStrategyType.NeutralVwap;

            if (model.CompletionPriceSpecified)
            {
                strategy.CompletionPrice = model.CompletionPrice;
            }

            // Parses only non-empty text, accepting forms like "15" or "15.25"; a failure is
            // logged and PercentageVolume is left unset.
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

            // Absent criteria leave IsIncludeOpen and StartTime as constructed; otherwise the
            // runtime type of Item picks which one is set.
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

            // Mirrors the start side for IsIncludeClose and EndTime; a DateTime is copied as is,
            // with no time-zone conversion.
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
