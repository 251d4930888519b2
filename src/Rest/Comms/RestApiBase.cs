using System;
using System.Collections.Generic;
using System.Net;
using CALRIRIX.Business.Rest.Session;
using CALRIRIX.Business.Rest.Utils;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using RestSharp;
using Environment = CALRIRIX.Business.Rest.Session.Environment;

namespace CALRIRIX.Business.Rest.Comms
{
    /// <summary>
    /// The REST session: one RestClient on the base address given to Initialise, the session
    /// tokens, the login state and the environments the session can log on to. A request made
    /// with addToken carries the tokens set when it is sent. A failed send (no answer, or an HTTP
    /// error status) goes to the failure action. The reply to a login (a LoginResponse) ends the
    /// LoggingIn state: LoggedOn when it succeeded, LoggedOff when not.
    /// </summary>
    public abstract class RestApiBase : IRestApi_Base
    {
        private const int TimeoutMilliseconds = 10000;

        protected ILogger _logger;
        protected bool _isInitialized;
        protected bool _overrideInternalLogin;
        protected Dictionary<string, Environment> _environments;

        private readonly object _sync = new object();
        private IRestClient _restClient;
        private Common.FailureAction _failureAction;
        private IL2RestGatewaySecurityTokenManager _tokenManager;
        private LoginStates _loginState;

        public Parameter SSOToken { get; set; }

        public Parameter ClientToken { get; set; }

        /// <summary>
        /// Called after each change of LoginState.
        /// </summary>
        public EventHandler LoginStateChanged { get; set; }

        public LoginStates LoginState
        {
            get { lock (_sync) return _loginState; }
            set
            {
                lock (_sync)
                {
                    if (_loginState == value) return;
                    _loginState = value;
                }
                LoginStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The user signed in to the client through LDAP, as internal users do.
        /// </summary>
        public bool IsInternalUser
        {
            get { return MainSessionView.Instance.WasLoginLDAP; }
        }

        public bool InternalLoginOverriden
        {
            get { return _overrideInternalLogin; }
        }

        /// <summary>
        /// The session logs on as an internal (LDAP) user: an internal user whose internal login
        /// is not overridden.
        /// </summary>
        public bool LoginModeLDAP
        {
            get { return IsInternalUser && !_overrideInternalLogin; }
        }

        public virtual void Initialise(string baseUrl, Common.FailureAction failureMethod, string userAgent)
        {
            Initialise(baseUrl, failureMethod, userAgent, null, null);
        }

        /// <summary>
        /// A given client is used as it is, with the base address and user agent set on it.
        /// </summary>
        public void Initialise(string baseUrl, Common.FailureAction failureMethod, string userAgent, IRestClient restClient = null, IL2RestGatewaySecurityTokenManager gatewaySecurityTokenManager = null)
        {
            var client = restClient ?? new RestClient { Timeout = TimeoutMilliseconds };
            if (!string.IsNullOrEmpty(baseUrl))
            {
                client.BaseUrl = new Uri(baseUrl);
            }
            client.UserAgent = userAgent;

            lock (_sync)
            {
                _restClient = client;
                _failureAction = failureMethod;
                _tokenManager = gatewaySecurityTokenManager;
                _isInitialized = true;
            }
        }

        /// <summary>
        /// A request for the resource; a body is written as XML for DataFormat.Xml, else as JSON.
        /// </summary>
        public IRestRequest GenerateRequest(string resource, Method method, DataFormat dataFormat, object dataBody, bool addToken)
        {
            var request = new DealingRestRequest(resource, method, dataFormat, addToken);
            if (dataBody != null)
            {
                if (dataFormat == DataFormat.Xml) request.AddXmlBody(dataBody);
                else request.AddJsonBody(dataBody);
            }
            return request;
        }

        public RestResponse<T> GenericSend<T>(IRestRequest restRequest)
        {
            return SyncGenericSend<T>(restRequest);
        }

        public void GenericSendAsync<T>(IRestRequest restRequest, Action<IRestResponse<T>, RestRequestAsyncHandle> callback)
        {
            ASyncGenericSend<T>(restRequest, callback);
        }

        /// <summary>
        /// Sends and waits for the reply; null (and ServiceUnavailable to the failure action)
        /// before Initialise.
        /// </summary>
        protected RestResponse<T> SyncGenericSend<T>(IRestRequest restRequest)
        {
            var client = PrepareSend(restRequest, out var failureAction);
            if (client == null) return null;

            var response = (RestResponse<T>)client.Execute<T>(restRequest);
            OnResponse(response, failureAction);
            return response;
        }

        /// <summary>
        /// Sends and hands the reply to the callback on RestSharp's thread; nothing is sent (and
        /// ServiceUnavailable goes to the failure action) before Initialise.
        /// </summary>
        protected void ASyncGenericSend<T>(IRestRequest restRequest, Action<IRestResponse<T>, RestRequestAsyncHandle> callback)
        {
            var client = PrepareSend(restRequest, out var failureAction);
            if (client == null) return;

            client.ExecuteAsync<T>(restRequest, (response, handle) =>
            {
                OnResponse(response, failureAction);
                callback?.Invoke(response, handle);
            });
        }

        /// <summary>
        /// The client to send on, with the tokens added to a request that asks for them.
        /// </summary>
        private IRestClient PrepareSend(IRestRequest restRequest, out Common.FailureAction failureAction)
        {
            IRestClient client;
            IL2RestGatewaySecurityTokenManager tokenManager;
            lock (_sync)
            {
                client = _restClient;
                failureAction = _failureAction;
                tokenManager = _tokenManager;
            }

            if (client == null)
            {
                _logger?.Error("RestAPI is not initialized; request {0} not sent.", restRequest.Resource);
                if (failureAction != null)
                {
                    RestErrorArgs restErrorArgs = new RestErrorArgs("RestAPI is not initialized");
                    restErrorArgs.StatusCode = HttpStatusCode.ServiceUnavailable;
                    failureAction(new RestResponse<RestErrorArgs> { Data = restErrorArgs, StatusCode = HttpStatusCode.ServiceUnavailable });
                }
                return null;
            }

            if (restRequest is DealingRestRequest dealingRequest && dealingRequest.AddToken)
            {
                foreach (var token in new[] { SSOToken, ClientToken, tokenManager?.Token })
                {
                    if (token != null) restRequest.AddOrUpdateParameter(token);
                }
            }
            return client;
        }

        private void OnResponse(IRestResponse response, Common.FailureAction failureAction)
        {
            // No status means no answer (refused, timed out or aborted).
            bool failed = response.StatusCode == 0 || (int)response.StatusCode >= 400;
            if (failed)
            {
                _logger?.Error("REST request {0} failed: {1} {2}", response.ResponseUri, response.StatusCode, response.ErrorMessage);
                failureAction?.Invoke(response);
            }

            if (response is IRestResponse<LoginResponse>)
            {
                // Only a login still in flight ends here; a Logout meanwhile stays LoggedOff.
                bool changed = false;
                lock (_sync)
                {
                    if (_loginState == LoginStates.LoggingIn)
                    {
                        _loginState = failed ? LoginStates.LoggedOff : LoginStates.LoggedOn;
                        changed = true;
                    }
                }
                if (changed) LoginStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
