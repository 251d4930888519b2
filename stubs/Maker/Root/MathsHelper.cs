// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;

namespace CALRIRIX.GeneralFunctionLibrary
{
    /// <summary>
    /// Number comparisons. Doubles are equal when they differ by less than a small tolerance
    /// scaled to their size; decimals compare exactly.
    /// </summary>
    public static class MathsHelper
    {
        private const double Tolerance = 1e-9;

        public static bool DoublesEqual(double a, double b)
        {
            if (a == b)
                return true;
            if (double.IsNaN(a) || double.IsNaN(b) || double.IsInfinity(a) || double.IsInfinity(b))
                return false;
            double scale = Math.Max(1.0, Math.Max(Math.Abs(a), Math.Abs(b)));
            return Math.Abs(a - b) < Tolerance * scale;
        }

        public static bool DecimalsEqual(decimal a, decimal b)
        {
            return a == b;
        }

        /// <summary>
        /// False for NaN, infinities and the MinValue/MaxValue sentinels used for "no value".
        /// </summary>
        public static bool IsValidDouble(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value)
                && value != double.MinValue && value != double.MaxValue;
        }
    }
}
