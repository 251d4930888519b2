/*
 * Immutable pairing of a strategy identifier, its display name and the enum value parsed from that
 * identifier, as produced by AlgorithmicStrategyService from an exchange's order types.
 */
using CALRIRIX.Business.Algos.Enumerations;

namespace CALRIRIX.Business.Algos.StrategyService
{
    public class AlgorithmicStrategy
    {
        private readonly string _strategyId;
        private readonly string _name;
        private readonly AlgorithmicStrategyType _value;

        public AlgorithmicStrategy(string strategyId, string name, AlgorithmicStrategyType value)
        {
            _strategyId = strategyId;
            _name = name;
            _value = value;
        }

        public string StrategyId => _strategyId;

        public string Name => _name;

        public AlgorithmicStrategyType Value => _value;
    }
}
