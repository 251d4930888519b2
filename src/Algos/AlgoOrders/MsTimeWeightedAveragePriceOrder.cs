/*
 * Converts an AlgorithmicTrade to the TWAP XML model and back. The constructor fetches the MsTwap
 * strategy and stores an empty TWAPType in GeneratedModel.Item; PopulateGeneratedModel writes the
 * trade's fields into that instance, and the static GetTradeModel reads a deserialized TWAPType
 * into a new trade. For both start and end the model holds either an include-market flag or a
 * timestamp, chosen by the trade's flag. Values that fail to parse are logged and skipped.
 */
using System;
using CALRIRIX.Business.Algos.AlgoOrders.MilaLio;
using CALRIRIX.Business.Algos.Enumerations;
using CALRIRIX.Business.Algos.StrategyService;
using CALRIRIX.Business.Algos.Trade;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using System.Globalization;
using System.Xml.Schema;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.Algos.AlgoOrders
{
    public class MsTimeWeightedAveragePriceOrder : MsAlgorithmicOrder
    {
        #region Static property
        /// <summary>
        /// One schema per class, shared by all instances; only stored and returned in the shown
        /// code.
        /// </summary>
        private static XmlSchema _schema;
        public static XmlSchema Schema
        {
            get { return _schema; }
            set { _schema = value; }
        }
        #endregion

        /// <summary>
        /// Rejects a null service with ArgumentNullException. The TWAPType stored in Item is the
        /// object PopulateGeneratedModel casts and fills later.
        /// </summary>
        public MsTimeWeightedAveragePriceOrder(IAlgorithmicStrategyService strategyService)
        {
            if (strategyService == null) throw new ArgumentNullException("strategyService");

            Strategy = strategyService.GetStrategyByType(AlgorithmicStrategyType.MsTwap);

            GeneratedModel.Item = new TWAPType();
        }

        /// <summary>
        /// Works on the model already in GeneratedModel.Item rather than a new one. Optional fields
        /// that are null on the trade leave the model's previous values in place; start and end
        /// criteria are replaced each call.
        /// </summary>
        public override void PopulateGeneratedModel(AlgorithmicTrade algorithmicTrade)
        {
            var model = (TWAPType)GeneratedModel.Item;

            if (algorithmicTrade.PercentageVolume != null)
            {
                // Invariant formatting keeps the decimal separator a dot, for example 7.25m gives
                // "7.25", so GetTradeModel can parse it back.
                var pctVolume = new MaxPctVolumeType
                {
                    Text = new string[] { algorithmicTrade.PercentageVolume.Value.ToString(CultureInfo.InvariantCulture) }
                };

                model.MaxPctVolume = pctVolume;
            }

            // A null or false IsIncludeOpen both fall to the else branch, since only true matches.
            if (algorithmicTrade.IsIncludeOpen == true)
            {
                var includeMarketOpen = new InclMarketOpenType
                {
                    Value = algorithmicTrade.IsIncludeOpen
                };

                model.OrderStartCriteria = new OrderStartCriteria();
                model.OrderStartCriteria.Item = includeMarketOpen;
            }
            else
            {
                // When StartTime is null the new criteria object keeps a null Item.
                StartTimeType startTime = null;

                if (algorithmicTrade.StartTime != null)
                {
                    startTime = new StartTimeType
                    {
                        Text = new string[] { algorithmicTrade.StartTime.Value.ToString(TZTimeStampFormat) }
                    };
                }

                model.OrderStartCriteria = new OrderStartCriteria();
                model.OrderStartCriteria.Item = startTime;
            }

            // A true IsIncludeClose takes precedence and EndTime is not written at all.
            if (algorithmicTrade.IsIncludeClose == true)
            {
                var includeMarketClose = new InclMarketCloseType
                {
                    Value = algorithmicTrade.IsIncludeClose
                };

                model.OrderEndCriteria = new OrderEndCriteria();
                model.OrderEndCriteria.Item = includeMarketClose;
            }
            else
            {
                EndTimeType endTime = null;

                if (algorithmicTrade.EndTime != null)
                {
                    endTime = new EndTimeType
                    {
                        Text = new string[] { algorithmicTrade.EndTime.Value.ToString(TZTimeStampFormat) }
                    };
                }

                model.OrderEndCriteria = new OrderEndCriteria();
                model.OrderEndCriteria.Item = endTime;
            }

            if (algorithmicTrade.CompletionPrice != null)
            {
                var completionPrice = new CompletionPriceType();
                completionPrice.Value = algorithmicTrade.CompletionPrice.Value;

                model.CompletionPrice = completionPrice;
            }

            GeneratedModel.Item = model;
        }

        /// <summary>
        /// Rebuilds a trade tagged MsTwap from the model; a null model throws
        /// ArgumentNullException, and missing or unparseable fields stay unset on the returned
        /// trade.
        /// </summary>
        public static AlgorithmicTrade GetTradeModel(TWAPType model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            var trade = new AlgorithmicTrade();
            trade.Strategy = AlgorithmicStrategyType.MsTwap;

            if (model.CompletionPrice != null)
            {
                trade.CompletionPrice = model.CompletionPrice.Value;
            }

            // Reads only Text[0]; a null or empty Text array skips the field silently, while an
            // unparseable string is logged.
            if (model.MaxPctVolume != null && model.MaxPctVolume.Text != null && model.MaxPctVolume.Text.Length != 0)
            {
                decimal value;

                if (decimal.TryParse(model.MaxPctVolume.Text[0], NumberStyles.Number, CultureInfo.InvariantCulture, out value))
                {
                    trade.PercentageVolume = value;
                }
                else
                {
                    Logger.LogError("Unable to parse MaxPctVolume");
                }
            }

            // Item carries a single start form, so at most one of this cast and the StartTimeType
            // cast below succeeds.
            var startIncMarketOpen = model.OrderStartCriteria.Item as InclMarketOpenType;

            if (startIncMarketOpen != null)
            {
                trade.IsIncludeOpen = startIncMarketOpen.Value;
            }

            var startTime = model.OrderStartCriteria.Item as StartTimeType;

            if (startTime != null && startTime.Text.Length != 0)
            {
                DateTime time;

                // Tries TZTimeStampFormat, which PopulateGeneratedModel uses when writing, then
                // TZTimeStampFormat2; an error is logged only if neither matches.
                if (DateTime.TryParseExact(startTime.Text[0], TZTimeStampFormat, CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out time))
                {
                    trade.StartTime = time;
                }
                else
                {
                    // try second format
                    if (DateTime.TryParseExact(startTime.Text[0], TZTimeStampFormat2, CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out time))
                    {
                        trade.StartTime = time;
                    }
                    else
                    {
                        Logger.LogError("Unable to parse StartTime");
                    }
                }
            }

            // The end side mirrors the start side: flag first, then a timestamp parsed with the
            // same two formats.
            var endIncMarketClose = model.OrderEndCriteria.Item as InclMarketCloseType;

            if (endIncMarketClose != null)
            {
                trade.IsIncludeClose = endIncMarketClose.Value;
            }

            var endTime = model.OrderEndCriteria.Item as EndTimeType;

            if (endTime != null && endTime.Text.Length != 0)
            {
                DateTime time;

                if (DateTime.TryParseExact(endTime.Text[0], TZTimeStampFormat, CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out time))
                {
                    trade.EndTime = time;
                }
                else
                {
                    // try second format
                    if (DateTime.TryParseExact(endTime.Text[0], TZTimeStampFormat2, CultureInfo.InvariantCulture,
                        DateTimeStyles.None, out time))
                    {
                        trade.EndTime = time;
                    }
                    else
                    {
                        Logger.LogError("Unable to parse EndTime");
                    }
                }
            }

            return trade;
        }
    }
}
