using RestSharp;

namespace CALRIRIX.Business.Rest
{
    /// <summary>
    /// Callback types shared by the REST clients.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Called when a request cannot be made or fails; the response carries the status and,
        /// where there is one, the error.
        /// </summary>
        public delegate void FailureAction(IRestResponse response);

        /// <summary>
        /// Called with the response of a request.
        /// </summary>
        public delegate void CallbackAction<T>(IRestResponse<T> response);
    }
}
