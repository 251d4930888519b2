/*
 * Declares a RESTSharp-based client contract: set it up with a base URL, failure action and user
 * agent, add a token to requests, then send them synchronously or asynchronously, receiving typed
 * responses.
 */
namespace CALRIRIX.Business.Rest.RestSearch.Interface
{
    using CALRIRIX.Business.Rest.Comms.Common;
    using RestSharp;
    using System.Threading;
    using System.Threading.Tasks;

    public interface IRestApiClient
    {
        void Initialise(
                string baseUrl,
                FailureAction failureMethod,
                string userAgent);

        /// <summary>
        /// Optional client and gateway token manager both default to null, so callers may supply
        /// either, both, or neither.
        /// </summary>
        void Initialise(
                string baseUrl,
                FailureAction failureMethod,
                string userAgent,
                IRestClient restClient = null,
                CALRIRIX.Business.Rest.Comms.IL2RestGatewaySecurityTokenManager gatewaySecurityTokenManager = null);

        void AddToken(IRestRequest request);

        /// <summary>
        /// The cancellation token lets callers cancel a pending send.
        /// </summary>
        Task<IRestResponse<T>> RequestGenericSendAsync<T>(IRestRequest restRequest, CancellationToken token);

        IRestResponse<T> RequestGenericSend<T>(IRestRequest restRequest);
    }
}
