/*
 * What an identifier refers to; Deferred is the default (zero) value.
 */
namespace CALRIRIX.Business.AccountManagement.Coordination
{
    public enum IdentifierType
    {
        Deferred,
        Client,
        Account,
        ClientAccount
    }
}
