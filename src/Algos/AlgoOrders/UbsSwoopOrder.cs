/*
 * Converts between an AlgorithmicTrade and the generated SwoopType model for the UBS Swoop
 * strategy, in both directions. The constructor resolves the strategy and puts an empty SwoopType
 * in GeneratedModel.Item. PopulateGeneratedModel then fills that same instance, so it needs the
 * constructor to have run and Item to still hold a SwoopType. The static GetTradeModel reads a
 * received SwoopType into a new AlgorithmicTrade, logging and skipping values it cannot parse.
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
    public class UbsSwoopOrder : UbsAlgorithmicOrder
    {
        #region Static Properties

        /// <summary>
        /// Backing store for Schema. It is static, so all UbsSwoopOrder instances share one value,
        /// and it is separate from the schema fields the other order classes declare.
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
        /// A null service throws ArgumentNullException before any lookup. Seeding Item here is what
        /// lets the cast in PopulateGeneratedModel succeed.
        /// </summary>
        public UbsSwoopOrder(CALRIRIX.Business.Algos.StrategyService.IAlgorithmicStrategyService strategyService) 
        {
            if (strategyService == null) throw new ArgumentNullException(nameof(strategyService));
            Strategy = strategyService.GetStrategyByType(AlgorithmicStrategyType.UbsSwoop);
            GeneratedModel.Item = new SwoopType();
        }

        #endregion Constructors

        /// <summary>
        /// Writes trade values onto the existing SwoopType in place. Each optional value is written
        /// only when present, so a null leaves whatever that model property already held.
        /// </summary>
        public override void PopulateGeneratedModel(AlgorithmicTrade algorithmicTrade)
        {
            var order = (SwoopType)GeneratedModel.Item;

            // percentage volume
            if (algorithmicTrade.PercentageVolume != null)
            {
                // Invariant culture keeps '.' as the decimal point whatever the thread culture:
                // 12.5m becomes "12.5", which GetTradeModel parses back to 12.5.
                var maxPctVolume = new MaxPctVolumeType {Text = new[] {algorithmicTrade.PercentageVolume.Value.ToString(CultureInfo.InvariantCulture)}};
                order.MaxPctVolume = maxPctVolume;
            }

            // start time
            if (algorithmicTrade.IsIncludeOpen)
            {
                // Item holds either this open flag or an explicit start time. In this branch Value
                // is always true, and any StartTime on the trade is not sent.
                var start = new InclMarketOpenType { Value = algorithmicTrade.IsIncludeOpen };

                order.Item = start;
            }
            else
            {
                // A StartTimeType is set even when StartTime is null; its Text then stays null.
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
                // Same choice as the start: the close flag takes the place of any explicit
                // EndTime.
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

            // risk aversion
            if (algorithmicTrade.RiskAversion != null)
            {
                // The enum goes out as its integer, so a member with value 2 becomes "2".
                // Enum.Parse in GetTradeModel accepts that numeric text.
                var riskAversion = new RiskAversionType {Text = new[] {((int) algorithmicTrade.RiskAversion.Value).ToString()}};
                order.RiskAversion = riskAversion;
            }

            GeneratedModel.Item = order;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null model. Absent elements leave the trade's
        /// defaults. Parse failures are logged rather than thrown, except for risk aversion.
        /// </summary>
        public static AlgorithmicTrade GetTradeModel(SwoopType model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            var trade = new AlgorithmicTrade();
            trade.Strategy = AlgorithmicStrategyType.UbsSwoop;

            // execution price
            if (model.CompletionPrice != null)
            {
                trade.CompletionPrice = model.CompletionPrice.Value;
            }

            // participation rate
            if (model.MaxPctVolume != null && model.MaxPctVolume.Text != null && model.MaxPctVolume.Text.Length > 0)
            {
                decimal pctVol;
                // Only the first text entry is read. NumberStyles.Number with invariant culture
                // allows a sign and a '.' decimal point.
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
            // At most one of the two casts matches, because Item holds either the open flag or a
            // start time.
            var startTime = model.Item as StartTimeType;
            if (startTime != null && startTime.Text != null && startTime.Text.Length > 0)
            {
                DateTime date;
                // Tries TZTimeStampFormat, the format PopulateGeneratedModel writes, then
                // TZTimeStampFormat2. If neither matches, StartTime is left unset and an error is
                // logged.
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

            var riskAversion = model.RiskAversion;
            if (riskAversion != null)
            {
                // Text with zero or several entries is skipped silently. A single entry naming no
                // enum member or value makes Enum.Parse throw, so the whole conversion fails,
                // unlike the logged failures above.
                if (riskAversion.Text != null && riskAversion.Text.Length == 1)
                {
                    trade.RiskAversion = (AlgorithmicRiskAversionType)Enum.Parse(typeof(AlgorithmicRiskAversionType), riskAversion.Text[0]);
                }
            }

            return trade;
        }
    }
}
