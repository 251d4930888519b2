/*
 * How a set of available identifiers changed: one added, one removed, or all cleared.
 */
namespace CALRIRIX.Business.AccountManagement.Coordination
{
	public enum IdentifiersChangedAction
	{
		Added,
		Removed,
		Cleared
	}
}
