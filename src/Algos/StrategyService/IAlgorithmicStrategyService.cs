/*
 * Lists the available algorithmic strategies and looks up a single strategy by its
 * AlgorithmicStrategyType value.
 */
using System.Collections.Generic;
using CALRIRIX.Business.Algos.Enumerations;

namespace CALRIRIX.Business.Algos.StrategyService
{
    public interface IAlgorithmicStrategyService
    {
        IEnumerable<AlgorithmicStrategy> GetStrategies();
        AlgorithmicStrategy GetStrategyByType(AlgorithmicStrategyType algorithmicStrategyType);
    }
}
