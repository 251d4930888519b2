namespace CALRIRIX.Business.AccountManagement.Coordination
{
	/// <summary>
	/// A trade input coordinator: the base coordination (identifiers, token acquisition and the
	/// coordination service factory) with nothing added.
	/// </summary>
	public interface ITradeInputCoordinator
		: IAbstractCoordinator<ITradeInputCoordinator>
		, ICoordinator
		, IFactoryProvider<ICoordinatationServiceFactory>
	{
	}
}
