/*
 * Applies one fixed tick size to every value by wrapping a single TickMatrixBound. Each
 * ITickMatrix call delegates to that bound and ignores which range the value lies in, and
 * DecimalPlaces ignores its argument.
 */
namespace CALRIRIX.Business
{
    /// <summary>
    /// A simple tick matrix which can auto-round.
    /// </summary>
    internal class TickMatrixSimple : ITickMatrix
    {
        #region Private Fields

        private TickMatrixBound _bound = null;

        #endregion

        #region Public Methods

        internal TickMatrixSimple(decimal TickSize)
        {
            // The lower bound of zero and the version "0" are only stored; the bound's arithmetic
            // does not read them.
            _bound = new TickMatrixBound(0.0d, TickSize, "0");
        }

        #endregion

        #region ITickMatrix Members

        public decimal GetTickSize(decimal value)
        {
            return _bound.TickSize;
        }

        public decimal Increment(decimal value)
        {
            return _bound.Increment(value);
        }

        public decimal Decrement(decimal value)
        {
            return _bound.Decrement(value);
        }

        public bool Validate(decimal value)
        {
            return _bound.Validate(value);
        }

        public int DecimalPlaces(double value)
        {
            return _bound.DecimalPlaces();
        }

        #endregion
    }
}
