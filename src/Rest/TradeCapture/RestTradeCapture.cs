using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CALRIRIX.Business.Rest.Comms;
using CALRIRIX.Business.Rest.Session;
using CALRIRIX.Business.Rest.TradeCapture.TradeCaptureDictionaries;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Protobuf.Models;
using OneOf;
using RestSharp;

namespace CALRIRIX.Business.Rest.TradeCapture
{
    /// <summary>
    /// Sends trade capture requests through a REST client: each goes to its config's service
    /// address, with the config's headers, the session tokens and, for a report, the report as a
    /// protobuf body. The reply is returned as it came; its body is read by the caller.
    /// </summary>
    public class RestTradeCapture : IRestTradeCapture
    {
        private const string ProtobufContentType = "application/x-protobuf";

        private readonly ILogger _logger;
        private readonly IRestApiClient _restApiClient;
        private readonly object _sync = new object();
        private string _serverUrl;

        public RestTradeCapture(ILogger logger, IRestApiClient restApiClient)
        {
            _logger = logger ?? new Logger(typeof(RestTradeCapture));
            _restApiClient = restApiClient;
        }

        public IRestResponse GetResponseFromTradeCaptureService<T>(IProtobufRestConfig<T> restConfig, OneOf<TradeCaptureReport, ClientTradeCaptureReport, ClientTradeCaptureReject, ClientTradeCaptureAccept> protobufModelData, Method method = Method.POST)
        {
            var request = CreateRequest(restConfig, protobufModelData, method);
            return request.Body == null ? NoReport(request.Request) : _restApiClient.RequestGenericSend<T>(request.Request);
        }

        public IRestResponse GetResponseFromTradeCaptureService<T>(IRestConfig restConfig, Method method = Method.GET)
        {
            return _restApiClient.RequestGenericSend<T>(CreateRequest(restConfig, method));
        }

        public async Task<IRestResponse> GetResponseFromTradeCaptureServiceAsync<T>(IProtobufRestConfig<T> restConfig, OneOf<TradeCaptureReport, ClientTradeCaptureReport, ClientTradeCaptureReject, ClientTradeCaptureAccept> protobufModelData, Method method = Method.POST)
        {
            var request = CreateRequest(restConfig, protobufModelData, method);
            if (request.Body == null) return NoReport(request.Request);

            return await _restApiClient.RequestGenericSendAsync<T>(request.Request, CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<IRestResponse> GetResponseFromTradeCaptureServiceAsync<T>(IRestConfig restConfig, Method method = Method.GET)
        {
            return await _restApiClient.RequestGenericSendAsync<T>(CreateRequest(restConfig, method), CancellationToken.None).ConfigureAwait(false);
        }

        /// <summary>
        /// A config with no server address takes the one the client is on, else the one in the
        /// settings; the client is pointed at the config's address when it is not there yet.
        /// </summary>
        public void InitialiseREST(IRestConfig restConfig)
        {
            if (string.IsNullOrEmpty(restConfig.RESTServerURL))
            {
                string serverUrl;
                lock (_sync) serverUrl = _serverUrl;
                restConfig.RESTServerURL = string.IsNullOrEmpty(serverUrl) ? restConfig.GetURLFromConfig() : serverUrl;
            }

            lock (_sync)
            {
                if (_serverUrl != restConfig.RESTServerURL)
                {
                    _restApiClient.Initialise(restConfig.RESTServerURL, null, Config.L2_USER_AGENT);
                    _serverUrl = restConfig.RESTServerURL;
                }
            }
        }

        /// <summary>
        /// The request goes to the config's full service address, so requests of several configs
        /// can share the client.
        /// </summary>
        private IRestRequest CreateRequest(IRestConfig restConfig, Method method)
        {
            InitialiseREST(restConfig);

            var request = new RestRequest(restConfig.RESTServiceURL, method);
            foreach ((string name, string value) in restConfig.RESTHeaders)
            {
                request.AddHeader(name, value);
            }
            request.AddHeader("Accept", restConfig.GetReturnFormat());
            request.AddHeader(RestProtobufClient.BenInputHeader, restConfig.XBenInputEnable);
            _restApiClient.AddToken(request);
            return request;
        }

        private (IRestRequest Request, byte[] Body) CreateRequest(IRestConfig restConfig, OneOf<TradeCaptureReport, ClientTradeCaptureReport, ClientTradeCaptureReject, ClientTradeCaptureAccept> protobufModelData, Method method)
        {
            var request = CreateRequest(restConfig, method);
            var body = protobufModelData.Match<byte[]>(Serialize, Serialize, Serialize, Serialize);
            if (body != null)
            {
                request.AddParameter(ProtobufContentType, body, ParameterType.RequestBody);
            }
            return (request, body);
        }

        private static byte[] Serialize<TModel>(TModel model) where TModel : class
        {
            if (model == null) return null;

            using (var stream = new MemoryStream())
            {
                ProtoBuf.Serializer.Serialize(stream, model);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The answer to a report that is not there (the converter gave none): not sent, and an
        /// error.
        /// </summary>
        private IRestResponse NoReport(IRestRequest request)
        {
            _logger.Error("No trade report to send to {0}.", request.Resource);
            return new RestResponse
            {
                Request = request,
                ResponseStatus = ResponseStatus.Error,
                ErrorMessage = "No trade report to send"
            };
        }
    }
}
