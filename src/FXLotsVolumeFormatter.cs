/*
 * Volume formatter for FX lots that keeps the base rounding and precision but drops trailing
 * zeros.
 */
namespace CALRIRIX.Business
{
    public class FXLotsVolumeFormatter : VolumeFormatter
    {
        public FXLotsVolumeFormatter(InstrumentDefinitionClass instrument)
            : base(instrument)
        {
        }


        public override bool ShowTrailingZeros => false;
    }
}
