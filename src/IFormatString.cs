/*
 * Turns a double price into its display string.
 */
namespace CALRIRIX.Business
{
	public interface IFormatString
	{
		string Format(double price);
	}
}
