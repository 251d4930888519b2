/*
 * The values are numbered explicitly; Legacy, not Unknown, is the zero default.
 */
namespace CALRIRIX.Business.Rest.Session
{
    public enum ClientType
    {
        Legacy = 0,
        Linked = 1,
        MultiFund = 2,
        Client = 3,
        Unknown = 4,
    }
}
