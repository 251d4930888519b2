/*
 * Builds a numeric format string for instruments of no specific kind. The tick matrix, if present,
 * gives the required decimals, otherwise there are none, and '#' digits pad the pattern to ten
 * decimals in total. Exceptions are logged and the price's invariant text is returned instead.
 */
using System;
using System.Text;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business
{
    using System.Globalization;
    
	public class FormatStringGeneral : IFormatString
	{
		private const int MaxDecimals = 10;
		private readonly ITickMatrix _matrix = null;

		public FormatStringGeneral( ITickMatrix matrix )
		{
			_matrix = matrix;
		}

		public string Format( double price )
		{
			var sFormat = new StringBuilder("0");

			var nDecimalPlaces = 0;
			try
			{
				if (_matrix != null)
				{
					nDecimalPlaces = _matrix.DecimalPlaces(price);
				}

				int nNumZeros = nDecimalPlaces;
				if (nNumZeros > 0)
				{
					sFormat.Append(".");
					if (nNumZeros > 0)
					{
						sFormat.Append('0', nNumZeros);
					}
				}

				// With more than ten matrix decimals this count goes negative and no optional
				// digits are added. With two matrix decimals the result is "0.00########".
				nNumZeros = MaxDecimals - nDecimalPlaces;
				if (nNumZeros > 0)
				{
					if (nDecimalPlaces == 0)
						sFormat.Append(".");

					sFormat.Append('#', nNumZeros);
				}
				return sFormat.ToString();
			}
			catch (Exception ex)
			{
                Logger.LogError(ex.Message, ex);
				return price.ToString(CultureInfo.InvariantCulture);
			}
		}
	}
}
