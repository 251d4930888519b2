/*
 * Identifier for a client with optional client details. It is tagged IdentifierType.Client, so it
 * never equals other identifier kinds with the same string, and IsLoaded reflects whether details
 * were given.
 */
using CALRIRIX.Business.AccountManagement.Clients;

namespace CALRIRIX.Business.AccountManagement.Coordination
{
    public class ClientIdentifier : AbstractIdentifier<IClientDetails>
    {
        private readonly IdentifierType _identifierType;

        public ClientIdentifier(string identifier) : this(identifier, null) { }

        public ClientIdentifier(string identifier, IClientDetails details) : base(identifier, details)
        {
            _identifierType = IdentifierType.Client;
        }

        public override IdentifierType IdentifierType
        {
            get { return _identifierType; }
        }
    }
}
