/*
 * Builds the two coordination services for one coordinator. Each call returns a new service
 * object, but every service holds the same coordinator, so services from one factory share its
 * lists, current identifiers and events.
 */
namespace CALRIRIX.Business.AccountManagement.Coordination
{
    public class IdentityCoordinationServiceFactory<TCoordinator> : ICoordinatationServiceFactory
        where TCoordinator : ICoordinator
    {
        private readonly AbstractIdentityCoordinator<TCoordinator> _identityCoordinator;

        internal IdentityCoordinationServiceFactory(AbstractIdentityCoordinator<TCoordinator> identityCoordinator)
        {
            _identityCoordinator = identityCoordinator;
        }

        public AbstractIdentityCoordinationService<IAbstractIdentifier> CreateIdentifierService()
        {
            return new ClientIdentityCoordinationService<TCoordinator>(_identityCoordinator);
        }

        public AbstractIdentityCoordinationService<IAbstractIdentifier<IAccountDetails>> CreateAccountIdentifierService()
        {
            return new AccountIdentityCoordinationService<TCoordinator>(_identityCoordinator);
        }
    }
}
