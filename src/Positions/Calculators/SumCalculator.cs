/*
 * Keeps a running decimal sum from zero. Add ignores decimal.MaxValue and decimal.MinValue, so
 * neither ever enters the total.
 */
namespace CALRIRIX.Business.Positions.Calculators
{
    public sealed class SumCalculator
    {
        private decimal _totalValue = 0;

        public void Add(decimal value)
        {
            if (value != decimal.MaxValue && value != decimal.MinValue)
                _totalValue += value;
        }

        public decimal Value => _totalValue;
    }
}
