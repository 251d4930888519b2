using CALRIRIX.Business.Rest.Utils;
using RestSharp;

namespace CALRIRIX.Business.Rest.Session
{
    /// <summary>
    /// Main View to handle L2 Session Login
    /// </summary>
    public interface IMainSessionView
    {
        /// <summary>
        /// Performs a session login and returns the typed RestSharp response, so callers must
        /// inspect the status and error details themselves.
        /// </summary>
        RestResponse<LoginResponse> SessionLogin(LoginSecure loginSecure);
    }
}
