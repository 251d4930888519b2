/*
 * Reads bet-input volume precision once per process from the current user's registry, falling back
 * to 15 decimal places and a 1E-12 resolution. Those statics are exposed through the
 * VolumeFormatter overrides, so every instance shares them. Volumes pass through ClipVolume
 * unchanged, and trailing zeros are hidden.
 */
using System.Globalization;

namespace CALRIRIX.Business
{
    public class BetInputVolumeFormatter : VolumeFormatter
    {
        private static readonly int DefaultDPs;
        private static readonly double DefaultResolution;

        static BetInputVolumeFormatter()
        {
            DefaultDPs = 15;
            DefaultResolution = 1E-12;

            BetInputDP = DefaultDPs;
            BetInputResolution = DefaultResolution;
            // Both values come from the BetInput subkey under IG, and a missing key leaves the
            // defaults in place. A missing value makes ToString throw. Any failure lands in the
            // catch, which restores both defaults together, even when only the resolution failed
            // to parse after the places had been read.
            try
            {
                Microsoft.Win32.RegistryKey root = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("IG", true);
                if (root != null)
                {
                    Microsoft.Win32.RegistryKey key = root.OpenSubKey(@"BetInput");
                    if (key != null)
                    {
                        string rDP = key.GetValue("BetInputDP").ToString();

                        string rResolution = key.GetValue("BetInputResolution").ToString();

                        if (!string.IsNullOrEmpty(rDP))
                        {
                            BetInputDP = int.Parse(rDP);
                        }

                        if (!string.IsNullOrEmpty(rResolution))
                        {
                            BetInputResolution = double.Parse(rResolution, CultureInfo.InvariantCulture);
                        }

                    }
                }
            }
            catch //safe fallback to defaults
            {
                 BetInputDP = DefaultDPs;
                 BetInputResolution = DefaultResolution;
            }
        }

        protected static int BetInputDP;
        protected static double BetInputResolution;

        public BetInputVolumeFormatter(InstrumentDefinitionClass inst) : base(inst)
        {
        }

        public override double ClipVolume(double vol)
        {
            return vol;
        }

        public override double Resolution => BetInputResolution;

        public override int NumberOfDp => BetInputDP;

        public override bool ShowTrailingZeros => false;
    }
}
