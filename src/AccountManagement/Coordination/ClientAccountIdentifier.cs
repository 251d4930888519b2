/*
 * Account-details identifier that also keeps its client account. It is tagged
 * IdentifierType.ClientAccount, so it never equals an AccountIdentifier with the same string. It
 * starts unloaded, because Details is null until set.
 */
using CALRIRIX.Business.AccountManagement.Clients;

namespace CALRIRIX.Business.AccountManagement.Coordination
{
    public class ClientAccountIdentifier : AbstractIdentifier<IAccountDetails>
    {
        private readonly IClientAccount _clientAccount;
        private readonly IdentifierType _identifierType;

        public ClientAccountIdentifier(string identifier, IClientAccount clientAccount) : base(identifier)
        {
            _clientAccount = clientAccount;
            _identifierType = IdentifierType.ClientAccount;
        }

        public IClientAccount ClientAccount
        {
            get { return _clientAccount; }
        }

        public override IdentifierType IdentifierType
        {
            get { return _identifierType; }
        }
    }
}
