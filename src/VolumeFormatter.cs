/*
 * Base volume formatter for an instrument: precision follows from the instrument's exchange
 * resolution, formatting and rounding use that precision, and stepping moves by one. Subclasses
 * override single pieces. Because NumberOfDp reads the virtual Resolution, overriding Resolution
 * also changes the number of places.
 */
using System;
using System.Globalization;

namespace CALRIRIX.Business
{
    public class VolumeFormatter : IVolumeFormatter
    {
        public static readonly double DEFAULT_RESOLUTION = 0.01;

        protected InstrumentDefinitionClass _instrument;

        public VolumeFormatter(InstrumentDefinitionClass instrument)
        {
            if (instrument == null)
                throw new Exception(@"VolumeFormatter requires a non null instrument");

            _instrument = instrument;
        }

        public virtual string FormatVolume(double vol)
        {
            return vol.ToString("N" + NumberOfDp.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Rounds halves away from zero: 0.125 at two places becomes 0.13.
        /// </summary>
        public virtual double ClipVolume(double vol)
        {
            return Math.Round(vol, NumberOfDp, MidpointRounding.AwayFromZero);
        }

        public virtual double Resolution
        {
            get
            {
                var resolution = 0.0;
                var exchDef = _instrument.Exchange;

                if (exchDef != null)
                {
                    resolution = exchDef.FractionalSize;
                }
                else
                {
                    resolution = DEFAULT_RESOLUTION;
                }

                return resolution;
            }
        }

        public virtual int NumberOfDp
        {
            get
            {
                var res = Resolution;
                var decimals = 0;

                // Counts how many tenfold shifts bring the resolution to at least 1: 0.01 gives 2,
                // and 1 or more gives 0. The cap stops zero or negative resolutions at 10.
                while (res < 1)
                {
                    res = res * 10;
                    decimals = decimals + 1;
                    if (decimals > 9)
                    {
                        break;
                    }
                }

                return decimals;
            }
        }

        public virtual double GetIncrementAmount(double currentValue) { return 1; }
        public virtual double GetDecrementAmount(double currentValue) { return 1; }

        public virtual bool ShowTrailingZeros => true;
    }
}
