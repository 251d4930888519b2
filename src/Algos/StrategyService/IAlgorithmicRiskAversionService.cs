/*
 * Supplies the available algorithmic risk aversion options as an enumerable sequence.
 */
using System.Collections.Generic;

namespace CALRIRIX.Business.Algos.StrategyService
{
    public interface IAlgorithmicRiskAversionService
    {
        IEnumerable<CALRIRIX.Business.Algos.RiskAversionService.AlgorithmicRiskAversion> GetRiskAversions();
    }
}
