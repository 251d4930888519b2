/*
 * Turns an exchange's algorithmic order types into AlgorithmicStrategy objects and classifies
 * strategy enum values by provider and behaviour. GetAlgorithmicStrategyType is the single mapping
 * from identifier text to enum value, and every list, lookup and the futures check go through it.
 * Instance methods read the exchange of the instrument cached from the aggregator. That cache is
 * refreshed on each InstrumentChanged event and cleared by Dispose. The static overloads take the
 * exchange explicitly and need no instance.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.Business.Algos.Enumerations;

using CALRIRIX.Business.Algos.EventAggregator;
using CALRIRIX.Business.Properties;

namespace CALRIRIX.Business.Algos.StrategyService
{
    public sealed class AlgorithmicStrategyService : IAlgorithmicStrategyService, IDisposable
    {
        private readonly IAlgorithmicEventAggregator _algorithmicEventAggregator;
        private InstrumentDefinitionClass _instrumentDefinition;

        public AlgorithmicStrategyService(IAlgorithmicEventAggregator algorithmicEventAggregator)
        {
            _algorithmicEventAggregator = algorithmicEventAggregator;
            _algorithmicEventAggregator.InstrumentChanged += AlgorithmicEventAggregatorOnInstrumentChanged;
            _instrumentDefinition = _algorithmicEventAggregator.Instrument;
        }

        /// <summary>
        /// Runs inside the aggregator's Instrument setter, on whatever thread assigned it, and
        /// copies the newly stored instrument.
        /// </summary>
        private void AlgorithmicEventAggregatorOnInstrumentChanged(object sender, EventArgs e)
        {
            _instrumentDefinition = _algorithmicEventAggregator.Instrument;
        }

        /// <summary>
        /// This is an iterator, so nothing runs until enumeration starts. The cached instrument is
        /// read at that moment, not at the call, and a null instrument, as after Dispose, throws
        /// then. Each order type's Data becomes the id and its Display becomes the name.
        /// </summary>
        public IEnumerable<AlgorithmicStrategy> GetStrategies()
        {
            var items = _instrumentDefinition.Exchange.GetAlgorithmicOrderTypes();
            foreach (var item in items)
            {
                var strategyId = item.Data;
                var strategyType = GetAlgorithmicStrategyType(strategyId);
                yield return new AlgorithmicStrategy(strategyId, item.Display, strategyType);
            }
        }

        /// <summary>
        /// Same projection as the instance overload, but for a given exchange, so callers need no
        /// aggregator.
        /// </summary>
        public static IEnumerable<AlgorithmicStrategy> GetStrategies(ExchangeDefinition exchange)
        {
            var items = exchange.GetAlgorithmicOrderTypes();
            foreach (var item in items)
            {
                var strategyId = item.Data;
                var strategyType = GetAlgorithmicStrategyType(strategyId);
                yield return new AlgorithmicStrategy(strategyId, item.Display, strategyType);
            }
        }

        /// <summary>
        /// Returns a new object for the first order type whose id maps to the requested type, or
        /// null if none does. Unrecognised ids map to Unknown, so asking for Unknown returns the
        /// first unrecognised entry.
        /// </summary>
        public static AlgorithmicStrategy GetStrategyByType(ExchangeDefinition exchange, AlgorithmicStrategyType
            strategyType)
        {
            var items = exchange.GetAlgorithmicOrderTypes();
            foreach (var item in items)
            {
                var strategyId = item.Data;
                var type = GetAlgorithmicStrategyType(strategyId);
                if (type == strategyType)
                    return new AlgorithmicStrategy(strategyId, item.Display, type);
            }
            return null;
        }

        /// <summary>
        /// Same search against the cached instrument's exchange; it throws if no instrument is
        /// cached.
        /// </summary>
        public AlgorithmicStrategy GetStrategyByType(AlgorithmicStrategyType
            strategyType)
        {
            var items = _instrumentDefinition.Exchange.GetAlgorithmicOrderTypes();
            foreach (var item in items)
            {
                var strategyId = item.Data;
                var type = GetAlgorithmicStrategyType(strategyId);
                if (type == strategyType)
                    return new AlgorithmicStrategy(strategyId, item.Display, type);
            }
            return null;
        }
        
        /// <summary>
        /// Matches are exact and case-sensitive, so both colon-prefixed ids and their spaced
        /// spellings are listed. For example, "UBS:VWAP" and "UBS VWAP" give UbsVwap, while "VWAP"
        /// alone gives MsVwap. A null or unlisted id falls to the default and yields Unknown.
        /// </summary>
        public static AlgorithmicStrategyType GetAlgorithmicStrategyType(string strategyId)
        {
            switch (strategyId)
            {
                // this case is needed as there was an error in the setting of these strategies in 7.2.6
                case "UBS:VWAP":
                case @"UBS VWAP":
                    return AlgorithmicStrategyType.UbsVwap;
                case "UBS:TWAP":
                case @"UBS TWAP":
                    return AlgorithmicStrategyType.UbsTwap;
                case "UBS:VolumeInLine":
                case @"UBS Volume In Line":
                    return AlgorithmicStrategyType.UbsVolumeInLine;


                case "MS:VWAP":
                case @"VWAP":
                    return AlgorithmicStrategyType.MsVwap;
                case "MS:TWAP":
                case @"TWAP":
                    return AlgorithmicStrategyType.MsTwap;
                case "MS:TARGETPOV":
                case @"Volume In Line":
                    return AlgorithmicStrategyType.MsTargetPov;
               
                case "UBS:Swoop":
                case @"UBS Swoop":
                    return AlgorithmicStrategyType.UbsSwoop;
                
                case "UBS:TAP":
                case "UBS TAP":
                    return AlgorithmicStrategyType.UbsTap;
                
                case "Neutral:TAP":
                    return AlgorithmicStrategyType.NeutralTap;
                
                case "Neutral:VWAP":
                    return AlgorithmicStrategyType.NeutralVwap;

                case "Neutral:TWAP":
                    return AlgorithmicStrategyType.NeutralTwap;

                case "Neutral:VolumeInLine":
                    return AlgorithmicStrategyType.NeutralVolumeInLine;

                // Two capitalisations are listed because the case-sensitive match would otherwise
                // send "Neutral:URGENCY" to Unknown.
                case "Neutral:Urgency":
                case "Neutral:URGENCY":
                case "QUODFUT:URGENCY": // Previously referred to as Neutral Urgency
                case "Neutral Urgency": // Previously referred to as Neutral Urgency

                    return AlgorithmicStrategyType.NeutralUrgency;

                default:
                    return AlgorithmicStrategyType.Unknown;
            }
        }
        /// <summary>
        /// Every mapped strategy counts, including NeutralUrgency; only Unknown is excluded.
        /// </summary>
        public static bool IsAlgoOrder(AlgorithmicStrategyType algorithmicStrategyType)
        {
            return algorithmicStrategyType != AlgorithmicStrategyType.Unknown;
        }

        /// <summary>
        /// True only for the five Ubs members, e.g. UbsSwoop; Ms and Neutral types give false.
        /// </summary>
        public static bool IsUbsAlgoOrder(AlgorithmicStrategyType algorithmicStrategyType)
        {
            if (IsAlgoOrder(algorithmicStrategyType) &&
                (algorithmicStrategyType == AlgorithmicStrategyType.UbsTwap ||
                algorithmicStrategyType == AlgorithmicStrategyType.UbsVwap ||
                algorithmicStrategyType == AlgorithmicStrategyType.UbsVolumeInLine ||
                algorithmicStrategyType == AlgorithmicStrategyType.UbsSwoop ||
                algorithmicStrategyType == AlgorithmicStrategyType.UbsTap))
            {
                return true;
            }
            return false;
        }

        public static bool IsMsAlgoOrder(AlgorithmicStrategyType algorithmicStrategyType)
        {
            // True only for the three Ms members.
            return (IsAlgoOrder(algorithmicStrategyType) &&
                    (algorithmicStrategyType == AlgorithmicStrategyType.MsTwap ||
                     algorithmicStrategyType == AlgorithmicStrategyType.MsVwap ||
                     algorithmicStrategyType == AlgorithmicStrategyType.MsTargetPov));
        }

        /// <summary>
        /// NeutralUrgency is not in this list, so it gives false here and is tested separately by
        /// IsNeutralUrgencyOrder.
        /// </summary>
        public static bool IsNeutralOrder(AlgorithmicStrategyType algorithmicStrategyType)
        {
            return (IsAlgoOrder(algorithmicStrategyType) &&
                    (algorithmicStrategyType == AlgorithmicStrategyType.NeutralVwap ||
                     algorithmicStrategyType == AlgorithmicStrategyType.NeutralTap ||
                     algorithmicStrategyType == AlgorithmicStrategyType.NeutralTwap ||
                     algorithmicStrategyType == AlgorithmicStrategyType.NeutralVolumeInLine));
        }

        public static bool IsNeutralUrgencyOrder(AlgorithmicStrategyType algorithmicStrategyType)
        {
            return algorithmicStrategyType == AlgorithmicStrategyType.NeutralUrgency;
        }

        /// <summary>
        /// Only UbsVolumeInLine and MsTargetPov count as volume targets; NeutralVolumeInLine gives
        /// false.
        /// </summary>
        public static bool IsVolumeTarget(AlgorithmicStrategyType algorithmicStrategyType)
        {
            return IsAlgoOrder(algorithmicStrategyType) && (algorithmicStrategyType == AlgorithmicStrategyType.UbsVolumeInLine || algorithmicStrategyType == AlgorithmicStrategyType.MsTargetPov);
        }

        /// <summary>
        /// Four types have explicit text. The others fall back to the enum member name, so UbsTwap
        /// shows as "UbsTwap" and NeutralTap as "NeutralTap".
        /// </summary>
        public static string GetStrategyDisplayName(AlgorithmicStrategyType algorithmicStrategyType)
        {
            switch (algorithmicStrategyType)
            {
                case AlgorithmicStrategyType.MsVwap:
                    return "Vwap";
                case AlgorithmicStrategyType.MsTwap:
                    return "Twap";
                case AlgorithmicStrategyType.MsTargetPov:
                    return "Volume In Line";
                case AlgorithmicStrategyType.NeutralUrgency:
                    return "Breach Urgency";
                default:
                    return algorithmicStrategyType.ToString();
            }
        }

        /// <summary>
        /// Only the three Ms types get descriptions from the resources. Any other type, including
        /// the Ubs and Neutral ones, gets the same generic fallback header and text rather than
        /// null.
        /// </summary>
        public static StrategyInfo GetStrategyInfo(AlgorithmicStrategyType algorithmicStrategyType)
        {
            switch (algorithmicStrategyType)
            {
                case AlgorithmicStrategyType.MsVwap:
                    return new StrategyInfo("Volume Weighted Average Price", Resources.MsVwapStrategyInfo);
                case AlgorithmicStrategyType.MsTwap:
                    return
                        new StrategyInfo("Time Weighted Average Price", Resources.MsTwapStrategyInfo);
                case AlgorithmicStrategyType.MsTargetPov:
                    return new StrategyInfo("Volume in Line", Resources.MsVolumeInLineStrategyInfo);
                default:
                    return new StrategyInfo("Apologies", "Unknown Strategy");
            }
        }

        /// <summary>
        /// True only when the id maps to NeutralUrgency, e.g. "QUODFUT:URGENCY" or "Neutral
        /// Urgency". Null, empty and every other id, such as "Neutral:VWAP", give false.
        /// </summary>
        public static bool IsFuturesAlgo(string orderType)
        {
            if (!string.IsNullOrEmpty(orderType))
            {
                // explicitly check for specific algos
                var algoType = GetAlgorithmicStrategyType(orderType);

                if (IsNeutralUrgencyOrder(algoType))



                    return true;
            }

            return false;
        }

        /// <summary>
        /// After this runs the cached instrument is null, so the instance GetStrategies and
        /// GetStrategyByType throw if called again, while the static overloads keep working.
        /// </summary>
        public void Dispose()
        {
            _instrumentDefinition = null;
            _algorithmicEventAggregator.InstrumentChanged -= AlgorithmicEventAggregatorOnInstrumentChanged;
        }
    }
}
