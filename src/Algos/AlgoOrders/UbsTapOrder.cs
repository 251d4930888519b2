/*
 * Maps UBS TAP parameters between AlgorithmicTrade and the generated UBS TAPType, where most
 * values are wrapper objects whose Text is a string array with the value in its first element. The
 * first choice slot, Item, holds either an InclMarketOpenType or a StartTimeType; the second,
 * Item1, holds an InclMarketCloseType or an EndTimeType. Times are written with TZTimeStampFormat
 * and read back with that format first and TZTimeStampFormat2 as a fallback.
 * PopulateGeneratedModel fills the TAPType the constructor stores in GeneratedModel.Item, while
 * UbsAlgorithmicOrder calls the static GetTradeModel during XML parsing.
 */
using System.Globalization;
using System.Xml.Schema;
using CALRIRIX.Business.Algos.AlgoOrders.Ubs;
using CALRIRIX.Business.Algos.Enumerations;
using CALRIRIX.Business.Algos.StrategyService;
using CALRIRIX.Business.Algos.Trade;
using System;

namespace CALRIRIX.Business.Algos.AlgoOrders
{
    public class UbsTapOrder : UbsAlgorithmicOrder
    {
        #region Data Members
        /// <summary>
        /// Static and shared by every UbsTapOrder; this class never assigns it.
        /// </summary>
        public static XmlSchema Schema { get; set; }
        #endregion // Data Members

        #region Constructor
        public UbsTapOrder(IAlgorithmicStrategyService strategyService)
        {
            if (strategyService == null) throw new ArgumentNullException(nameof(strategyService));
            // The base constructor has already created the AlgoOrder, so only its Item needs
            // setting.
            Strategy = strategyService.GetStrategyByType(AlgorithmicStrategyType.UbsTap);
            GeneratedModel.Item = new TAPType();
        }
        #endregion // Constructor

        #region Override Methods
        public override void PopulateGeneratedModel(AlgorithmicTrade algorithmicTrade)
        {
            TAPType tap = (TAPType)GeneratedModel.Item;

            // Each call allocates a new wrapper holding one string, such as "25" for 25m; with no
            // value, any earlier wrapper stays in place.
            if (algorithmicTrade.PercentageVolume.HasValue)
            {
                tap.MaxPctVolume = new MaxPctVolumeType();
                tap.MaxPctVolume.Text = new string[] { algorithmicTrade.PercentageVolume.Value.ToString(CultureInfo.InvariantCulture) };
            }

            // Only one of include-open and start time can occupy Item. A true flag discards any
            // StartTime, and when neither is set an empty StartTimeType with null Text is written.
            if (algorithmicTrade.IsIncludeOpen)
            {
                tap.Item = new InclMarketOpenType();
                ((InclMarketOpenType)tap.Item).Value = algorithmicTrade.IsIncludeOpen;
            }
            else
            {
                tap.Item = new StartTimeType();
                if (algorithmicTrade.StartTime.HasValue)
                {
                    ((StartTimeType)tap.Item).Text = new string[]{ algorithmicTrade.StartTime.Value.ToString(TZTimeStampFormat) };
                }
            }

            // Item1 follows the same rule for the close side.
            if (algorithmicTrade.IsIncludeClose)
            {
                tap.Item1 = new InclMarketCloseType();
                ((InclMarketCloseType)tap.Item1).Value = algorithmicTrade.IsIncludeClose;
            }
            else
            {
                tap.Item1 = new EndTimeType();
                if (algorithmicTrade.EndTime.HasValue)
                {
                    ((EndTimeType)tap.Item1).Text = new string[]{ algorithmicTrade.EndTime.Value.ToString(TZTimeStampFormat) };
                }
            }

            if (algorithmicTrade.RiskAversion.HasValue)
            {
                tap.RiskAversion = new RiskAversionType();
                // The enum is written as its numeric value; a member with value 2, for example,
                // becomes "2", which Enum.Parse in GetTradeModel reads back.
                tap.RiskAversion.Text = new string[]{ ((int)algorithmicTrade.RiskAversion.Value).ToString() };
            }

            if (algorithmicTrade.CompletionPrice.HasValue)
            {
                tap.CompletionPrice = new CompletionPriceType();
                tap.CompletionPrice.Value = algorithmicTrade.CompletionPrice.Value;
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
            strategy.Strategy = AlgorithmicStrategyType.UbsTap;

            // Only a Text array of exactly one element is read. Enum.Parse accepts a numeric
            // string even when no member has that value, and throws ArgumentException for text
            // that is neither a number nor a member name.
            if (model.RiskAversion != null)
            {
                if (model.RiskAversion.Text != null && model.RiskAversion.Text.Length == 1)
                {
                    strategy.RiskAversion = (AlgorithmicRiskAversionType)Enum.Parse(typeof(AlgorithmicRiskAversionType), model.RiskAversion.Text[0]);
                }
            }

            if (model.CompletionPrice != null)
            {
                strategy.CompletionPrice = model.CompletionPrice.Value;
            }

            // Only the first Text element is parsed; a failure is logged and PercentageVolume
            // stays unset.
            if (null != model.MaxPctVolume && null != model.MaxPctVolume.Text && model.MaxPctVolume.Text.Length != 0) 
            {
                if (decimal.TryParse(model.MaxPctVolume.Text[0], NumberStyles.Number, CultureInfo.InvariantCulture, out var result))
                {
                    strategy.PercentageVolume = result;
                }
                else
                {
                    CALRIRIX.GeneralFunctionLibrary.Logger.Logger.LogError("Unable to parse MaxPctVolume");
                }
            }

            // Item has a single runtime type, so at most one of the include-open and start-time
            // branches applies.
            InclMarketOpenType inclMarketOpen = model.Item as InclMarketOpenType;
            if (inclMarketOpen != null)
            {
                strategy.IsIncludeOpen = inclMarketOpen.Value;
            }

            StartTimeType startTimeType = model.Item as StartTimeType;
            if (null != startTimeType && null != startTimeType.Text && startTimeType.Text.Length != 0)
            {
                // DateTimeStyles.None applies no time-zone adjustment. When neither format
                // matches, the error is logged and StartTime stays null.
                if (DateTime.TryParseExact(startTimeType.Text[0], TZTimeStampFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
                {
                    strategy.StartTime = result;
                }
                else
                {
                    if (DateTime.TryParseExact(startTimeType.Text[0], TZTimeStampFormat2, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                    {
                        strategy.StartTime = result;
                    }
                    else
                    {
                        CALRIRIX.GeneralFunctionLibrary.Logger.Logger.LogError("Unable to parse StartTime");
                    }
                }
            }

            // Item1 is read the same way as Item: an include-close wrapper sets IsIncludeClose,
            // and an end-time wrapper with text sets EndTime.
            InclMarketCloseType inclMarketClose = model.Item1 as InclMarketCloseType;
            if (inclMarketClose != null)
            {
                strategy.IsIncludeClose = inclMarketClose.Value;
            }

            EndTimeType endTimeType = model.Item1 as EndTimeType;
            if (null != endTimeType && null != endTimeType.Text && endTimeType.Text.Length != 0)
            {
                // Same two-format attempt as for the start time, logging an error when both fail.
                if (DateTime.TryParseExact(endTimeType.Text[0], TZTimeStampFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
                {
                    strategy.EndTime = result;
                }
                else
                {
                    if (DateTime.TryParseExact(endTimeType.Text[0], TZTimeStampFormat2, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                    {
                        strategy.EndTime = result;
                    }
                    else
                    {
                        CALRIRIX.GeneralFunctionLibrary.Logger.Logger.LogError("Unable to parse EndTime");
                    }
                }
            }

            return strategy;
        }
        #endregion // Override Methods
    }
}
