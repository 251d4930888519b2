/*
 * Holds one margin band, with its bounds and factor kept as strings, and formats them for display.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.BetInputAccountService
{
    public class Band
    {
        public string MinSize { get; set; }
        public string MaxSize { get; set; }
        public string MarginFactor { get; set; }
        public MarginUnit MarginFactorUnit { get; set; }
        public string BandText
        {
            get
            {
                // Bounds use the "n" format in the current culture. MinSize "1000" and MaxSize
                // "5000" give "1,000.00 - 5,000.00" in en-US, while a MaxSize equal to
                // long.MaxValue as text gives "1,000.00+".
                var retVal = FormatBandSize(MinSize) + " - " + FormatBandSize(MaxSize);
                if (MaxSize == long.MaxValue.ToString()) {
                    retVal = FormatBandSize(MinSize) + "+";
                }
                return retVal;
            }
        }
        private string FormatBandSize(string textValue) {

            decimal num;
            // An unparsable bound is logged and shown as 0.00, since TryParse leaves num at zero.
            if (!decimal.TryParse(textValue, out num)) {
                Logger.LogError("Unable to parse band value: " + textValue);
            }
            return String.Format("{0:n}", num);
        }

        public string MarginText
        {
            get
            {
                // PCT gives, for example, "5 %"; any other unit gives "5 pts".
                return MarginFactor + " " + ((MarginFactorUnit == MarginUnit.PCT) ? "%" : "pts");
            }
        }
    }
}
