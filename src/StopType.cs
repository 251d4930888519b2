/*
 * Stop kinds on a position; None is the default (zero) value.
 */
namespace CALRIRIX.Business
{
	public enum StopType
	{
		None,
        NonGuaranteed,
		Guaranteed,
		Trailing
    }
}
