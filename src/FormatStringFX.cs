/*
 * Produces a numeric format string for FX prices with a fixed number of required decimals. The
 * count comes from the tick matrix when one was supplied, and is otherwise counted from the price
 * itself. On any exception it logs and returns the price's invariant text instead of a format
 * string.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business
{
    using System.Globalization;
    
	public class FormatStringFX : IFormatString
	{
		private const int MaxDecimals = 10;
		private readonly ITickMatrix _matrix = null;

		public FormatStringFX( ITickMatrix matrix )
		{
			_matrix = matrix;
		}

		public string Format( double price )
		{
			var sFormat = "0";
			var nDecimalPlaces = 0;
			try
			{
				if (_matrix == null)
				{
					var dRounded = Math.Round(price, MaxDecimals);
					// If rounding to ten places changes the value, the price has more than ten
					// decimals, so it gets ten required places.
					if (Math.Abs(dRounded - price) > double.Epsilon)
					{
						nDecimalPlaces = MaxDecimals;
					}
					else
					{
						var nLocalDecimalPlaces = 0;
						// Counts decimals by scaling by ten until the value is whole, rounding at
						// each step to the remaining precision to absorb binary error. For
						// example, 1.25 becomes 12.5 and then 125, giving two places and "0.00".
						while (dRounded !=  Math.Floor(dRounded))
						{
							dRounded = Math.Round(dRounded * 10, MaxDecimals - nLocalDecimalPlaces - 1);
							++nLocalDecimalPlaces;
						}
						nDecimalPlaces = nLocalDecimalPlaces;
					}
				}
				else
				{
					nDecimalPlaces = _matrix.DecimalPlaces(price);
				}

				if (nDecimalPlaces > 0)
				{
					sFormat += ".";
					while (nDecimalPlaces > 0)
					{
						sFormat += "0";
						--nDecimalPlaces;
					}
				}
				return sFormat;
			}
			catch (Exception ex)
			{
                Logger.LogError(ex.Message, ex);
				return price.ToString(CultureInfo.InvariantCulture);
			}
		}
	}
}
