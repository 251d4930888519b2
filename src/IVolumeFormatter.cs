/*
 * Formats, clips and steps volumes; step amounts take the current value, so they can vary.
 */
namespace CALRIRIX.Business
{
	public interface IVolumeFormatter
	{
		string FormatVolume(double vol);
		double ClipVolume(double vol);
		double Resolution{get;}		
		double GetIncrementAmount(double currentValue);
		double GetDecrementAmount(double currentValue);
		int NumberOfDp{get;}
		bool ShowTrailingZeros {get;}
	}
}
