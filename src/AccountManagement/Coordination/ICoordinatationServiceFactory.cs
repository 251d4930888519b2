/*
 * Creates two coordination services: one for plain identifiers and one for identifiers carrying
 * account details.
 */
namespace CALRIRIX.Business.AccountManagement.Coordination
{
	public interface ICoordinatationServiceFactory
	{
		AbstractIdentityCoordinationService<IAbstractIdentifier> CreateIdentifierService();
		AbstractIdentityCoordinationService<IAbstractIdentifier<IAccountDetails>> CreateAccountIdentifierService();
	}
}
