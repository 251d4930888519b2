/*
 * Fetches a list of naming-pattern strings for vanilla options from a REST service, either
 * synchronously or asynchronously. The constructor stores the API client and wires a
 * config-changed callback. It then assigns the config, which fires that callback, so the client is
 * initialised with the service URL before any request is sent. Both fetch paths build the same GET
 * request with the configured headers and a token, send it, and turn an OK response body into a
 * list of strings.
 */
using static CALRIRIX.Business.Rest.Common;
using CALRIRIX.Business.Rest.Session;
using CALRIRIX.Business.Rest.Utils;
using CALRIRIX.Business.Rest.VanillaOptions.Utilities;
using Newtonsoft.Json;
using OneOf;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CALRIRIX.Business.Rest.VanillaOptions
{
    public class RestVanillaOptions :
        IRestVanillaOptions
    {
        public RestVanillaOptions(IRestConfig restConfig,
            Comms.IRestApiClient restAPI)
        {
            _restAPI = restAPI;

            // This handler must be attached before RestConfig is assigned below, because the
            // setter is what invokes it; in the reverse order the client would never be
            // initialised.
            ConfigActionChanged = () => InitialiseREST();

            // The cast throws InvalidCastException if the supplied config is not a
            // VanillOptionsConfig.
            RestConfig = (VanillOptionsConfig)restConfig;
        }

        public IList<string> GetVanillaOptionsNamingPattern()
        {
            return GetVanillaOptionsNamingPatternPrivate();
        }

        public async Task<IList<string>> GetVanillaOptionsNamingPatternAsync(CancellationToken token)
        {
            return await
                GetVanillaOptionsNamingPatternPrivateAsync(token);
        }

        public async Task<IList<string>> GetVanillaOptionsNamingPatternAsync() =>
            await GetVanillaOptionsNamingPatternPrivateAsync(CancellationToken.None);

        private IList<string> GetVanillaOptionsNamingPatternPrivate()
        {
            RestRequest request = GetDmaRestRequestParams();

            IRestResponse<Utils.ResponseBase> response = _restAPI.RequestGenericSend<Utils.ResponseBase>(request);

            return DeserialiseList(response);
        }

        private async Task<IList<string>> GetVanillaOptionsNamingPatternPrivateAsync(CancellationToken token)
        {
            RestRequest request = GetDmaRestRequestParams();

            IRestResponse<ResponseBase> response = await _restAPI.RequestGenericSendAsync<ResponseBase>(request, token);

            return DeserialiseList(response);
        }

        /// <summary>
        /// Only a 200 OK status is read; any other status yields null rather than an exception, so
        /// callers must check for null. The raw bytes are decoded as UTF-8 and parsed as a JSON
        /// array of strings.
        /// </summary>
        private IList<string> DeserialiseList(IRestResponse response)
        {
            if (response.StatusCode == HttpStatusCode.OK)
            {
                string responseContent = Encoding.UTF8.GetString(response.RawBytes);

                return JsonConvert.DeserializeObject<List<string>>(responseContent);
            }
            return null;
        }

        #region Configuration
        private VanillOptionsConfig RestConfig
        {
            get => _restConfig;
            set
            {
                _restConfig = value;
                ConfigActionChanged?.Invoke();
            }
        }

        private void InitialiseREST()
        {
            // An explicitly set server URL is kept; configuration is consulted only when it is
            // null or empty.
            if (
                string.IsNullOrEmpty(_restConfig.RESTServerURL))
            {
                _restConfig.RESTServerURL =
                    _restConfig.GetURLFromConfig();
            }

            ((Comms.IRestApi_Base)_restAPI).Initialise(_restConfig.RESTServiceURL,
                                (FailureAction)null,
                                Config.L2_USER_AGENT);
        }
        #endregion

        /// <summary>
        /// A new request is built on every call, so header changes made to the config apply to the
        /// next fetch.
        /// </summary>
        private RestRequest GetDmaRestRequestParams()
        {
            DMARestRequest request = new DMARestRequest() { Method = Method.GET };

            request.AddHeaders(_restConfig.RESTHeaders);

            _restAPI.AddToken(request);

            return request;
        }

        #region Private Data Members

        readonly Comms.IRestApiClient _restAPI;

        VanillOptionsConfig _restConfig;
        #endregion

        #region Events
        private event Action ConfigActionChanged;
        #endregion
    }
}
