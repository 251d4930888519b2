/*
 * Action on a position; Close is the default (zero) value.
 */
namespace CALRIRIX.Business
{
	public enum PositionType
	{
		Close,
		Amend,
		Delete
	}
}
