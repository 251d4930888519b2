/*
 * Supplies tick-size rules for price stepping. DefaultTickMatrix only passes its tick size to
 * TickMatrixSimple. TickMatrixForex keeps one fixed tick for every price, steps prices on a grid
 * of five ticks, and validates prices against the single tick.
 */
#region

using System;

#endregion

namespace CALRIRIX.Business
{
    internal class DefaultTickMatrix : TickMatrixSimple
    {
        internal DefaultTickMatrix(decimal TickSize)
            : base(TickSize)
        {
        }
    }

    internal class TickMatrixForex : ITickMatrix
    {
        private decimal _tick = 1.0m;
        private int _increment = 5;
        private int _decimalPlaces = 0;

        public TickMatrixForex(decimal ticksize)
        {
            _tick = ticksize;
            _decimalPlaces = TickMatrixBound.CalculateDecimalPlaces(_tick);
        }

        public decimal GetTickSize(decimal value)
        {
            return _tick;
        }

        /// <summary>
        /// Moves to the next multiple of five ticks strictly above value. With tick 0.0001 and
        /// value 1.2343, 1.2343 / 0.0005 = 2468.6 floors to 2468, giving 2469 × 0.0005 = 1.2345;
        /// value 1.2345 gives 1.2350.
        /// </summary>
        public decimal Increment(decimal value)
        {
            decimal increment = GetTickSize(value) * _increment;
            decimal remainder = Math.Floor(value / increment);
            return (remainder + 1) * increment;
        }

        public decimal Decrement(decimal value)
        {
            decimal increment = GetTickSize(value) * _increment;
            decimal remainder = Math.Ceiling(value / increment);
            return (remainder - 1) * increment;
        }

        public bool Validate(decimal value)
        {
            decimal remain = Math.Abs(value / GetTickSize(value));
            return (remain - Math.Floor(remain)) == 0.0m;
        }

        public int DecimalPlaces(double value)
        {
            return _decimalPlaces;
        }
    }
}
