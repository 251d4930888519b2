using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using RestSharp;
using RestSharp.Deserializers;
using static CALRIRIX.Business.Rest.Common;

namespace CALRIRIX.Business.Rest.Comms
{
    /// <summary>
    /// The REST gateway client: one RestClient on the base address given to Initialise, which
    /// sends requests with the session tokens attached. A protobuf reply (application/x-protobuf)
    /// is read into the response's Data through protobuf-net. A failed send (no answer, or an
    /// HTTP error status) is logged and handed to the failure action; the response is returned
    /// either way.
    /// Until Initialise (and after Reset) a send answers ServiceUnavailable without sending.
    /// </summary>
    public class RestApiGateway : IRestApiClient
    {
        private const int TimeoutMilliseconds = 10000;
        private const string ProtobufContentType = "application/x-protobuf";

        private readonly ILogger _logger;
        private readonly object _sync = new object();
        private IRestClient _restClient;
        private FailureAction _failureAction;
        private IL2RestGatewaySecurityTokenManager _tokenManager;

        public RestApiGateway(ILogger logger)
        {
            _logger = logger ?? new Logger(typeof(RestApiGateway));
        }

        public Parameter SSOToken { get; set; }

        public Parameter ClientToken { get; set; }

        public void Initialise(string baseUrl, FailureAction failureMethod, string userAgent)
        {
            Initialise(baseUrl, failureMethod, userAgent, null, null);
        }

        /// <summary>
        /// A given client is used as it is, with the base address and user agent set on it.
        /// </summary>
        public void Initialise(string baseUrl, FailureAction failureMethod, string userAgent, IRestClient restClient = null, IL2RestGatewaySecurityTokenManager gatewaySecurityTokenManager = null)
        {
            var client = restClient ?? new RestClient { Timeout = TimeoutMilliseconds };
            if (!string.IsNullOrEmpty(baseUrl))
            {
                client.BaseUrl = new Uri(baseUrl);
            }
            client.UserAgent = userAgent;
            client.AddHandler(ProtobufContentType, () => new ProtobufDeserializer());

            lock (_sync)
            {
                _restClient = client;
                _failureAction = failureMethod;
                _tokenManager = gatewaySecurityTokenManager;
            }
        }

        /// <summary>
        /// Adds the SSO and client tokens, and the token manager's token, that are set.
        /// </summary>
        public void AddToken(IRestRequest request)
        {
            IL2RestGatewaySecurityTokenManager tokenManager;
            lock (_sync) tokenManager = _tokenManager;

            foreach (var token in new[] { SSOToken, ClientToken, tokenManager?.Token })
            {
                if (token != null)
                {
                    request.AddOrUpdateParameter(token);
                }
            }
        }

        public IRestResponse<T> RequestGenericSend<T>(IRestRequest restRequest)
        {
            var client = GetClient(out var failureAction);
            if (client == null)
            {
                return NotInitialised<T>(restRequest, failureAction);
            }

            return CheckResponse(client.Execute<T>(restRequest), failureAction);
        }

        public async Task<IRestResponse<T>> RequestGenericSendAsync<T>(IRestRequest restRequest, CancellationToken token)
        {
            var client = GetClient(out var failureAction);
            if (client == null)
            {
                return NotInitialised<T>(restRequest, failureAction);
            }

            var response = await client.ExecuteAsync<T>(restRequest, token).ConfigureAwait(false);
            return CheckResponse(response, failureAction);
        }

        /// <summary>
        /// Drops the client, the failure action, the token manager and the tokens, so the gateway
        /// is as before Initialise.
        /// </summary>
        public void Reset()
        {
            lock (_sync)
            {
                _restClient = null;
                _failureAction = null;
                _tokenManager = null;
            }
            SSOToken = null;
            ClientToken = null;
        }

        private IRestClient GetClient(out FailureAction failureAction)
        {
            lock (_sync)
            {
                failureAction = _failureAction;
                return _restClient;
            }
        }

        private IRestResponse<T> CheckResponse<T>(IRestResponse<T> response, FailureAction failureAction)
        {
            // No status means no answer (refused, timed out or aborted).
            if (response.StatusCode == 0 || (int)response.StatusCode >= 400)
            {
                _logger.Error("REST request {0} failed: {1} {2}", response.ResponseUri, response.StatusCode, response.ErrorMessage);
                failureAction?.Invoke(response);
            }
            return response;
        }

        private IRestResponse<T> NotInitialised<T>(IRestRequest restRequest, FailureAction failureAction)
        {
            _logger.Error("REST gateway is not initialised; request {0} not sent.", restRequest.Resource);
            var response = new RestResponse<T>
            {
                Request = restRequest,
                StatusCode = HttpStatusCode.ServiceUnavailable,
                ResponseStatus = ResponseStatus.None,
                ErrorMessage = "REST gateway is not initialised"
            };
            failureAction?.Invoke(response);
            return response;
        }

        /// <summary>
        /// Reads a protobuf reply body into a T; an empty body gives default(T).
        /// </summary>
        private class ProtobufDeserializer : IDeserializer
        {
            public T Deserialize<T>(IRestResponse response)
            {
                if (response.RawBytes == null || response.RawBytes.Length == 0) return default(T);

                using (var stream = new MemoryStream(response.RawBytes))
                {
                    return ProtoBuf.Serializer.Deserialize<T>(stream);
                }
            }
        }
    }
}
