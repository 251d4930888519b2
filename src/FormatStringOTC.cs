/*
 * Builds a numeric format string for OTC prices. The price is first multiplied by the instrument's
 * scaling factor, the tick matrix (if any) gives the required decimals for that scaled price, and
 * '#' digits pad the pattern to ten decimals. Exceptions are logged and the scaled price's
 * invariant text is returned.
 */
using System;
using System.Text;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business
{

    using System.Globalization;
    
	public class FormatStringOTC  : IFormatString
	{
	    private readonly double _scaleFactor;
		private const int MaxDecimals = 10;
	    private readonly ITickMatrix _matrix = null;

		public FormatStringOTC( ITickMatrix matrix, double scaleFactor )
		{
			_matrix = matrix;
			_scaleFactor = scaleFactor;
		}

		public string Format( double price )
		{
		    try
		    {
                // The matrix is consulted with the scaled price, so the decimal count follows the
                // scaled value. The catch block below also reports the scaled value.
                price = price * _scaleFactor;

		        var sFormat = new StringBuilder("0");

		        var nDecimalPlaces = 0;

		        if (_matrix != null) nDecimalPlaces = _matrix.DecimalPlaces(price);

		        var nNumZeros = nDecimalPlaces;
		        if (nNumZeros > 0)
		        {
		            sFormat.Append(".");
		            if (nNumZeros > 0)
		            {
		                sFormat.Append('0', nNumZeros);
		            }
		        }

		        // With one matrix decimal this gives "0.0#########"; with ten or more, no '#' is
		        // added.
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
