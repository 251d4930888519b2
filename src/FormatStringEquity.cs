/*
 * Builds a fixed .NET numeric format string for equity prices. The price argument is never read,
 * so every call returns "0.00########": two required decimals followed by up to eight optional
 * ones.
 */
using System.Text;

namespace CALRIRIX.Business
{
    public class FormatStringEquity: IFormatString
    {
        private const int MaxDecimals = 10;

        public string Format( double price )
        {
            var sFormat = new StringBuilder("0");
            var nDecimalPlaces = 2;
            var nNumZeros = nDecimalPlaces;
            if (nNumZeros > 0)
            {
                sFormat.Append(".");
                if (nNumZeros > 0)
                {
                    sFormat.Append('0', nNumZeros);
                }
            }

            // The eight '#' digits let up to ten decimals show in total, while trailing zeros
            // beyond the second decimal are dropped.
            nNumZeros = 8;
            if (nNumZeros > 0)
            {
                sFormat.Append('#', nNumZeros);
            }
            return sFormat.ToString();
        }
    }

}
