/*
 * Identifier tagged IdentifierType.Deferred whose details, once set, are another identifier; it is
 * created without details, so IsLoaded stays false until Details is assigned.
 */
namespace CALRIRIX.Business.AccountManagement.Coordination
{
    public class DeferredIdentifier : AbstractIdentifier<IAbstractIdentifier>
    {
        private readonly IdentifierType _identifierType;

        public DeferredIdentifier(string identifier) : base(identifier)
        {
            _identifierType = IdentifierType.Deferred;
        }

        public override IdentifierType IdentifierType
        {
            get { return _identifierType; }
        }
    }
}
