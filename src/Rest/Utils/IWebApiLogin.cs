/*
 * Declares a three-step login state, read-only credentials, and a request shape that carries
 * account, trade date and order identifiers.
 */
namespace CALRIRIX.Business.Rest.Utils
{
    public enum LoginStates
    {
        LoggedOff = 0,
        LoggingIn = 1,
        LoggedOn = 2,
    }

    public interface ILogin
    {
        string username { get; }
        string password { get; }
    }

    public interface IRequest
    {
        string accountID { get; set; }
        string tradeDate { get; set; }
        string orderId { get; set; }
    }
}
