/*
 * Offers the fixed list of risk-aversion choices and maps each enum value to its display text. The
 * constructor subscribes to the aggregator's InstrumentChanged event and then copies the current
 * instrument. That copy stays current until Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using CALRIRIX.Business.Algos.Enumerations;

using CALRIRIX.Business.Algos.EventAggregator;
using CALRIRIX.Business.Algos.StrategyService;

namespace CALRIRIX.Business.Algos.RiskAversionService
{
    public sealed class AlgorithmicRiskAversionService : IAlgorithmicRiskAversionService, IDisposable
    {
        private readonly IAlgorithmicEventAggregator _algorithmicEventAggregator;
        private InstrumentDefinitionClass _instrumentDefinition;

        public AlgorithmicRiskAversionService(IAlgorithmicEventAggregator algorithmicEventAggregator)
        {
            _algorithmicEventAggregator = algorithmicEventAggregator;  
            // A null aggregator fails here with a NullReferenceException.
            _algorithmicEventAggregator.InstrumentChanged += AlgorithmicEventAggregatorOnInstrumentChanged;
            _instrumentDefinition = _algorithmicEventAggregator.Instrument;
        }

        private void AlgorithmicEventAggregatorOnInstrumentChanged(object sender, EventArgs e)
        {
            _instrumentDefinition = _algorithmicEventAggregator.Instrument;
        }

        /// <summary>
        /// Builds a new list on every call, so callers may modify it freely. The five entries run
        /// from Low to High, and each has identical id and name text, e.g. "Low/Medium" for
        /// LowMedium.
        /// </summary>
        public IEnumerable<AlgorithmicRiskAversion> GetRiskAversions()
        {
            List<AlgorithmicRiskAversion> riskAversions = new List<AlgorithmicRiskAversion>()
            {
                new AlgorithmicRiskAversion(@"Low", @"Low", AlgorithmicRiskAversionType.Low),
                new AlgorithmicRiskAversion(@"Low/Medium", @"Low/Medium", AlgorithmicRiskAversionType.LowMedium),
                new AlgorithmicRiskAversion(@"Medium", @"Medium", AlgorithmicRiskAversionType.Medium),
                new AlgorithmicRiskAversion(@"Medium/High", @"Medium/High", AlgorithmicRiskAversionType.MediumHigh),
                new AlgorithmicRiskAversion(@"High", @"High", AlgorithmicRiskAversionType.High)
            };

            return riskAversions;
        }

        /// <summary>
        /// Returns the same text used as the names in GetRiskAversions. Any value outside the five
        /// listed members, such as an undefined integer cast to the enum, yields null, so callers
        /// displaying the result must handle null.
        /// </summary>
        public static string GetRiskAversionDisplayName(AlgorithmicRiskAversionType algorithmicRiskAversionType)
        {
            switch (algorithmicRiskAversionType)
            {
                case AlgorithmicRiskAversionType.Low:
                    return "Low";
                case AlgorithmicRiskAversionType.LowMedium:
                    return "Low/Medium";
                case AlgorithmicRiskAversionType.Medium:
                    return "Medium";
                case AlgorithmicRiskAversionType.MediumHigh:
                    return "Medium/High";
                case AlgorithmicRiskAversionType.High:
                    return "High";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Unsubscribing releases this service from the aggregator, which would otherwise keep it
        /// reachable and keep calling its handler after disposal.
        /// </summary>
        public void Dispose()
        {
            _instrumentDefinition = null;
            _algorithmicEventAggregator.InstrumentChanged -= AlgorithmicEventAggregatorOnInstrumentChanged;
        }
    }
}
