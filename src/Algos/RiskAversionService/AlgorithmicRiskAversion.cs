/*
 * Immutable description of one risk-aversion choice, made of an identifier, a display name and the
 * enum value it stands for, all fixed by the constructor without validation.
 */
using CALRIRIX.Business.Algos.Enumerations;

namespace CALRIRIX.Business.Algos.RiskAversionService
{
    public class AlgorithmicRiskAversion
    {
        private readonly string _riskAversionId;
        private readonly string _name;
        private readonly AlgorithmicRiskAversionType _value;

        public AlgorithmicRiskAversion(string riskAversionId, string name, AlgorithmicRiskAversionType value)
        {
            _riskAversionId = riskAversionId;
            _name = name;
            _value = value;
        }

        public string RiskAversionId => _riskAversionId;

        public string Name => _name;

        public AlgorithmicRiskAversionType Value => _value;
    }
}
