/*
 * Maps between the internal AlgorithmicTrade and the target-percent-of-volume XML model in both
 * directions. The constructor places an empty TARGETPOVType in GeneratedModel.Item,
 * PopulateGeneratedModel fills that same instance from a trade, and the static GetTradeModel
 * rebuilds a trade from a deserialized model. Start and end are each written as either an
 * include-market flag or a timestamp, never both. Parse failures on the way back are logged and
 * leave the trade field unset instead of throwing.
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
    public class MsTargetPovOrder : MsAlgorithmicOrder
    {
        #region Static property
        /// <summary>
        /// Static, so one schema is shared by every instance of this class; the shown code only
        /// stores and returns it.
        /// </summary>
        private static XmlSchema _schema;
        public static XmlSchema Schema
        {
            get { return _schema; }
            set { _schema = value; }
        }
        #endregion

        /// <summary>
        /// A null service throws ArgumentNullException before anything is set.
        /// PopulateGeneratedModel later casts the empty TARGETPOVType stored in Item here, so that
        /// cast holds only while nothing replaces Item with another type.
        /// </summary>
        public MsTargetPovOrder(IAlgorithmicStrategyService strategyService)
        {
            if (strategyService == null) throw new ArgumentNullException("strategyService");

            Strategy = strategyService.GetStrategyByType(AlgorithmicStrategyType.MsTargetPov);

            GeneratedModel.Item = new TARGETPOVType();
        }

        /// <summary>
        /// Edits the model held in GeneratedModel.Item in place. A null PercentageVolume or
        /// CompletionPrice leaves any earlier value on the model untouched, while the start and end
        /// criteria are rebuilt on every call.
        /// </summary>
        public override void PopulateGeneratedModel(AlgorithmicTrade algorithmicTrade)
        {
            var model = (TARGETPOVType)GeneratedModel.Item;

            if (algorithmicTrade.PercentageVolume != null)
            {
                // Written with the invariant culture, so 12.5m becomes "12.5" whatever the machine
                // locale, which is what the invariant parse in GetTradeModel expects.
                var pctVolume = new MaxPctVolumeType
                {
                    Text = new string[] { algorithmicTrade.PercentageVolume.Value.ToString(CultureInfo.InvariantCulture) }
                };

                model.MaxPctVolume = pctVolume;
            }

            // Comparing the nullable flag with true sends both false and null to the timestamp
            // branch.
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
                // With no StartTime the criteria object is still created, but its Item stays null.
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

            // Same choice as for the start: a true include-close flag wins and EndTime is then
            // ignored.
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
        /// Inverse of PopulateGeneratedModel: throws on a null model, otherwise returns a trade
        /// tagged MsTargetPov with each field copied only when present and parseable.
        /// </summary>
        public static AlgorithmicTrade GetTradeModel(TARGETPOVType model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            var trade = new AlgorithmicTrade();
            trade.Strategy = AlgorithmicStrategyType.MsTargetPov;

            if (model.CompletionPrice != null)
            {
                trade.CompletionPrice = model.CompletionPrice.Value;
            }

            // Only the first string of Text is read; a missing or empty array leaves
            // PercentageVolume null without logging.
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

            // Item holds one start form, so at most one of this cast and the StartTimeType cast
            // below yields a value; a null OrderStartCriteria gives null for both.
            var startIncMarketOpen = model.OrderStartCriteria != null ? model.OrderStartCriteria.Item as InclMarketOpenType : null;

            if (startIncMarketOpen != null)
            {
                trade.IsIncludeOpen = startIncMarketOpen.Value;
            }

            var startTime = model.OrderStartCriteria != null ? model.OrderStartCriteria.Item as StartTimeType : null;

            if (startTime != null && startTime.Text.Length != 0)
            {
                DateTime time;

                // TZTimeStampFormat, the format PopulateGeneratedModel writes, is tried first and
                // TZTimeStampFormat2 second; only when both fail is an error logged and StartTime
                // left null.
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

            var endIncMarketClose = model.OrderEndCriteria != null ? model.OrderEndCriteria.Item as InclMarketCloseType : null;

            if (endIncMarketClose != null)
            {
                trade.IsIncludeClose = endIncMarketClose.Value;
            }

            // End criteria are read like the start criteria, with the same two formats in the same
            // order.
            var endTime = model.OrderEndCriteria != null ? model.OrderEndCriteria.Item as EndTimeType : null;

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
