/*
 * Identifier for an account, tagged IdentifierType.Account so it never equals a client or
 * client-account identifier with the same string; details may be given now or set later.
 */
namespace CALRIRIX.Business.AccountManagement.Coordination
{
    public class AccountIdentifier : AbstractIdentifier<IAccountDetails>
    {
        private readonly IdentifierType _identifierType;

        public AccountIdentifier(string identifier) : this(identifier, null) { }

        public AccountIdentifier(string identifier, IAccountDetails details) : base(identifier, details)
        {
            _identifierType = IdentifierType.Account;
        }

        public override IdentifierType IdentifierType
        {
            get { return _identifierType; }
        }
    }
}
