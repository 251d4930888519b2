/*
 * Formats FX notional volumes in whole units scaled by a multiplier: resolution, step size and
 * clipping all use the exchange resolution times that multiplier.
 */
using System.Globalization;
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business
{
    public class FXNotionalVolumeFormatter : VolumeFormatter
    {
        public int _fxScaleFactor = GeneralConstants.FXMultiplier;

        public FXNotionalVolumeFormatter(InstrumentDefinitionClass instrument)
            : base(instrument)
        {
        }


        /// <summary>
        /// The plain N format with invariant culture gives group separators and two decimals,
        /// independent of NumberOfDp.
        /// </summary>
        public override string FormatVolume(double vol)
        {
            return vol.ToString("N", CultureInfo.InvariantCulture);
        }

        public override double ClipVolume(double vol)
        {
            // Resolution already includes the multiplier.
            var reso = Resolution;
            // Truncates to a multiple of Resolution toward zero. With a Resolution of 1000, 2500
            // leaves 500 and returns 2000, while -2500 leaves -500 and returns -2000.
            var valueRest = vol % reso;
            if (!MathsHelper.DoublesEqual(valueRest, 0.0))
            {
                return vol - valueRest;
            }
            else
            {
                return vol;
            }
        }

        public override double Resolution =>
            base.Resolution * _fxScaleFactor;

        public override int NumberOfDp => 0;

        public override double GetIncrementAmount(double currentValue) { return _fxScaleFactor; }
        public override double GetDecrementAmount(double currentValue) { return _fxScaleFactor; }
    }
}
