/*
 * Profile mode: Weight, the default (zero), or Percent.
 */
namespace CALRIRIX.Business
{
	public enum ProfileMode
	{
		Weight,
		Percent
	}
}
