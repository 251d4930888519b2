/*
 * Exposes a single Factory, which must be a reference type.
 */
namespace CALRIRIX.Business.AccountManagement.Coordination
{
	public interface IFactoryProvider<T>
		where T : class
	{
		T Factory { get; }
	}
}
