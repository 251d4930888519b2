/*
 * Builds a numeric format string for futures prices, preferring the instrument's denominator text
 * over the tick matrix. A denominator in exponent form or with a decimal point fixes the number of
 * required decimals, and any other non-empty denominator gives a whole-number "#" pattern. Only
 * when the denominator is missing or empty does the tick matrix supply the required decimals,
 * padded with optional digits to ten. Exceptions in that path are logged and the price's invariant
 * text is returned.
 */
using System;
using System.Text;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business
{

    using System.Globalization;
    
	public class FormatStringFuture  : IFormatString
	{
		private const int MaxDecimals = 10;
		private readonly ITickMatrix _matrix = null;
		private readonly string _denominator = string.Empty;

		public FormatStringFuture( ITickMatrix matrix, string denominator )
		{
			_matrix = matrix;
			_denominator = denominator;
		}

		public string Format( double price )
		{
			var sDecimalFormat = string.Empty;
			var sDenominator = _denominator;
			if (!string.IsNullOrEmpty(sDenominator))
			{
				// Exponent form: "1E-4" leaves "-4", which gives "#.0000". A non-negative or
				// unparsable exponent gives "#" with no decimals.
				var nPos = sDenominator.IndexOfAny(new[] { 'E', 'e' });
				if (nPos >= 0)
				{
					sDenominator = sDenominator.Substring(nPos + 1);
					var nExp = 0;
					if (int.TryParse(sDenominator, out nExp) && nExp < 0)
					{
						sDecimalFormat = "#.";
						while (nExp < 0)
						{
							sDecimalFormat += "0";
							++nExp;
						}
					}
					else
					{
						sDecimalFormat = "#";
					}
				}
				else
				{
					// Decimal form: each character after the point becomes one required zero, so
					// "0.25" gives "#.00".
					nPos = sDenominator.IndexOf('.');
					if (nPos >= 0)
					{
						sDecimalFormat = "#.";
						sDenominator = sDenominator.Substring(nPos + 1);
						var nLen = sDenominator.Length;
						while (nLen > 0)
						{
							sDecimalFormat += "0";
							--nLen;
						}
					}
					else
					{
						sDecimalFormat = "#";
					}
				}
			}

			// This is reached only with no denominator, because every non-empty denominator sets a
			// format above.
			if (string.IsNullOrEmpty(sDecimalFormat))
			{
				try
				{
					var sFormat = new StringBuilder("0");

					var nDecimalPlaces = _matrix.DecimalPlaces(price);
					var nNumZeros = nDecimalPlaces;
					if (nNumZeros > 0)
					{
						sFormat.Append(".");
						if (nNumZeros > 0)
						{
							sFormat.Append('0', nNumZeros);
						}
					}

					// Pads to ten decimals in total with optional digits. Three matrix decimals
					// give "0.000#######", and zero decimals give "0.##########".
					nNumZeros = MaxDecimals - nDecimalPlaces;
					if (nNumZeros > 0)
					{
						if (nDecimalPlaces == 0)
							sFormat.Append(".");

						sFormat.Append('#', nNumZeros);
					}
					sDecimalFormat = sFormat.ToString();
				}
				catch (Exception ex)
				{
                    Logger.LogError(ex.Message, ex);
					return price.ToString(CultureInfo.InvariantCulture);
				}
			}

			return sDecimalFormat;
		}
	}
}
