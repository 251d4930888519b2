/*
 * Generates price format strings on demand, but only for OTC instruments; all other instruments
 * get an empty string. The OTC path mirrors the OTC formatter, except that the caller supplies the
 * total decimal width. An OTC share with an alternative instrument is delegated to that
 * alternative with the already scaled price and no further alternative, so delegation goes at most
 * one level deep.
 */
using System;
using System.Text;
using CALRIRIX.Business.Instruments;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business
{
    using System.Globalization;
    
	public class PriceFormatStringGenerator
    {

        public string GenerateFormat(SymbolSearchResultElement instrument, double price, int maxDecimals, bool bOverride, SymbolSearchResultElement altInstrument)
        {
            // Only OTC instruments are handled here; every other kind of instrument yields an
            // empty string.
            if (instrument.IsOTC) return GenerateOTCFormat(price, maxDecimals, bOverride, altInstrument, instrument.IsShare, instrument.AdjustedScalingFactor, instrument.TickMatrix);
            return string.Empty;
        }

        public string GenerateOTCFormat(double price, int maxDecimals, bool bOverride, SymbolSearchResultElement altInstrument, bool isShare, double scaleFactor, ITickMatrix matrix)
        {
        
            try {
                // Scaling happens before delegation, so an OTC alternative receives the already
                // scaled price and applies its own factor on top. For example, price 2 with
                // factors 100 and 0.01 reaches the alternative's tick matrix as 2.
                price = price * scaleFactor;

                var exch = isShare ? altInstrument : null;
                if (exch != null)
                {
                    // Passing a null alternative stops further delegation. A non-OTC alternative
                    // makes the whole result an empty string.
                    return GenerateFormat(altInstrument, price, maxDecimals, bOverride, null);
                }
        
                var sFormat = new StringBuilder("0");

                var nDecimalPlaces = 0;

                if (matrix != null) nDecimalPlaces = matrix.DecimalPlaces(price);

                var nNumZeros = nDecimalPlaces;
                if (nNumZeros > 0)
                {
                    sFormat.Append(".");
                    if (nNumZeros > 0)
                    {
                        sFormat.Append('0', nNumZeros);
                    }
                }

                // maxDecimals sets the total decimal width: with maxDecimals 6 and three matrix
                // decimals the result is "0.000###".
                nNumZeros = maxDecimals - nDecimalPlaces;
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
