/*
 * Converts between an AlgorithmicTrade and the generated VolumeInlineType model for the UBS Volume
 * Inline strategy. Construction resolves the strategy and puts an empty VolumeInlineType in
 * GeneratedModel.Item. PopulateGeneratedModel writes trade values onto it. The static
 * GetTradeModel reverses the mapping for a received model, logging values it cannot parse. Start
 * and end are each either a market open/close flag or an explicit timestamp.
 */
using System;
using System.Globalization;
using CALRIRIX.Business.Algos.AlgoOrders.Ubs;
using CALRIRIX.Business.Algos.Trade;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using System.Xml.Schema;
using CALRIRIX.Business.Algos.Enumerations;

namespace CALRIRIX.Business.Algos.AlgoOrders
{
    public class UbsVolumeInLineOrder : UbsAlgorithmicOrder
    {
        #region Static Properties

        /// <summary>
        /// Static, so the value is shared across all instances and inherited by the amend subclass.
        /// The other order classes keep their own separate fields.
        /// </summary>
        private static XmlSchema _schema;
        public static XmlSchema Schema
        {
            get { return _schema; }
            set { _schema = value; }
        }

        #endregion Static Properties

        #region Constructors

        /// <summary>
        /// Rejects a null service with ArgumentNullException. The VolumeInlineType set here is the
        /// object PopulateGeneratedModel later casts and fills.
        /// </summary>
        public UbsVolumeInLineOrder(CALRIRIX.Business.Algos.StrategyService.IAlgorithmicStrategyService strategyService) 
        {
            if (strategyService == null) throw new ArgumentNullException(nameof(strategyService));
            Strategy = strategyService.GetStrategyByType(AlgorithmicStrategyType.UbsVolumeInLine);
            GeneratedModel.Item = new VolumeInlineType();
        }

        #endregion Constructors

        /// <summary>
        /// Fills the model in place and only writes values the trade has; a null never clears a
        /// property already set on the model.
        /// </summary>
        public override void PopulateGeneratedModel(AlgorithmicTrade algorithmicTrade)
        {
            var order = (VolumeInlineType)GeneratedModel.Item;

            // percentage volume
            if (algorithmicTrade.PercentageVolume != null)
            {
                // Invariant formatting gives "7.5" for 7.5m under any thread culture, matching the
                // invariant parse in GetTradeModel.
                var maxPctVolume = new MaxPctVolumeType {Text = new[] {algorithmicTrade.PercentageVolume.Value.ToString(CultureInfo.InvariantCulture)}};
                order.MaxPctVolume = maxPctVolume;
            }

            // start time
            if (algorithmicTrade.IsIncludeOpen)
            {
                // Choosing the open flag leaves no StartTimeType, so any explicit StartTime is not
                // sent. Value can only be true in this branch.
                var start = new InclMarketOpenType { Value = algorithmicTrade.IsIncludeOpen };

                order.Item = start;
            }
            else
            {
                // Assigned even without a StartTime, in which case Text stays null.
                var startTime = new StartTimeType();
                if (algorithmicTrade.StartTime != null)
                {
                    startTime.Text = new[] { algorithmicTrade.StartTime.Value.ToString(TZTimeStampFormat) };
                }

                order.Item = startTime;
            }

            // end time
            if (algorithmicTrade.IsIncludeClose)
            {
                // Item1 takes either this flag or an EndTimeType, never both.
                var end = new InclMarketCloseType { Value = algorithmicTrade.IsIncludeClose };

                order.Item1 = end;
            }
            else
            {
                var endTime = new EndTimeType();
                if (algorithmicTrade.EndTime != null)
                {
                    endTime.Text = new[] { algorithmicTrade.EndTime.Value.ToString(TZTimeStampFormat) };
                }

                order.Item1 = endTime;
            }

            // execution price
            if (algorithmicTrade.CompletionPrice != null)
            {
                var completionPrice = new CompletionPriceType {Value = algorithmicTrade.CompletionPrice.Value};
                order.CompletionPrice = completionPrice;
            }

            GeneratedModel.Item = order;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null model. Every other problem is either logged or
        /// left at the trade's default, so the method returns a trade even from partly unreadable
        /// input.
        /// </summary>
        public static AlgorithmicTrade GetTradeModel(VolumeInlineType model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            var trade = new AlgorithmicTrade();
            trade.Strategy = AlgorithmicStrategyType.UbsVolumeInLine;

            // execution price
            if (model.CompletionPrice != null)
            {
                trade.CompletionPrice = model.CompletionPrice.Value;
            }

            // participation rate
            if (model.MaxPctVolume != null && model.MaxPctVolume.Text != null && model.MaxPctVolume.Text.Length > 0)
            {
                decimal pctVol;
                // Only the first entry of Text is considered; extra entries are ignored.
                if (decimal.TryParse(model.MaxPctVolume.Text[0], NumberStyles.Number, CultureInfo.InvariantCulture, out pctVol))
                {
                    trade.PercentageVolume = pctVol;
                }
                else
                {
                    Logger.LogError("Unable to parse MaxPctVolume");
                }
            }

            // start time
            var start = model.Item as InclMarketOpenType;
            if (start != null)
            {
                trade.IsIncludeOpen = start.Value;
            }
            // At most one of this cast and the open-flag cast above can be non-null.
            var startTime = model.Item as StartTimeType;
            if (startTime != null && startTime.Text != null && startTime.Text.Length > 0)
            {
                DateTime date;
                // Tries TZTimeStampFormat, the format PopulateGeneratedModel writes, and then
                // TZTimeStampFormat2. A string matching neither is logged and leaves StartTime
                // unset.
                if (DateTime.TryParseExact(startTime.Text[0], TZTimeStampFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    trade.StartTime = date;
                }
                else if (DateTime.TryParseExact(startTime.Text[0], TZTimeStampFormat2, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    trade.StartTime = date;
                }
                else
                {
                    Logger.LogError("Unable to parse StartTime");
                }
            }

            // end time
            var end = model.Item1 as InclMarketCloseType;
            if (end != null)
            {
                trade.IsIncludeClose = end.Value;
            }
            var endTime = model.Item1 as EndTimeType;
            if (endTime != null && endTime.Text != null && endTime.Text.Length > 0)
            {
                DateTime date;
                // Same two-format order as the start time.
                if (DateTime.TryParseExact(endTime.Text[0], TZTimeStampFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    trade.EndTime = date;
                }
                else if (DateTime.TryParseExact(endTime.Text[0], TZTimeStampFormat2, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    trade.EndTime = date;
                }
                else
                {
                    Logger.LogError("Unable to parse EndTime");
                }
            }

            return trade;
        }
    }
}
