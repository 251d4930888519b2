/*
 * Sums sizes of active entries only. Inactive entries add zero, so Value is the total active size.
 */
namespace CALRIRIX.Business.Positions.Calculators
{
    public sealed class TALSANIASizeCalculator
    {
        private decimal _sumOfProducts = 0;

        public void Add(bool isActive, decimal size)
        {
            _sumOfProducts += (isActive ? size : decimal.Zero);
        }

        public decimal Value => _sumOfProducts;
    }
}
