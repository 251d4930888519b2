/*
 * Keeps one process-wide REST client, built by the static constructor on top of RestApiBase, with
 * a table of named environments filled at construction. Initialise forwards to the base class only
 * on first use, or on every call while the internal-login override is on. Login sends the request
 * synchronously or asynchronously once initialised; otherwise it reports a ServiceUnavailable
 * error through the error callback and sends nothing. Logout only changes the local login state.
 * OverrideInternalLogin sets the flag and rebuilds the environment table.
 */
using System;
using System.Net;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using RestSharp;
using CALRIRIX.Business.Rest.Utils;
using CALRIRIX.Business.Rest.Session;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using Environment = CALRIRIX.Business.Rest.Session.Environment;

namespace CALRIRIX.Business.Rest.Comms
{
    public sealed class RestAPI : RestApiBase, IRestAPI
    {
        private static readonly RestAPI _instance;

        static RestAPI()
        {
            _instance = new RestAPI();
        }

        private RestAPI()
        {
            _logger = new Logger(typeof(Logger));
            // The environment table exists before any Initialise call.
            InitEnvironments();
        }

        public static RestAPI Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Example: without the override, a second Initialise call after a successful first one is
        /// ignored, so the first base URL and failure action stay in effect.
        /// </summary>
        public override void Initialise(string baseUrl, Common.FailureAction failureMethod, string userAgent)
        {
            // if the override is in place, setup the internal login. If its not then only do it if, we haven't already when overridden.
            if (_overrideInternalLogin || !_isInitialized)
            {
                base.Initialise(baseUrl, failureMethod, userAgent);
            }
        }

        public RestResponse<LoginResponse> Login(Action<IRestResponse<LoginResponse>, RestRequestAsyncHandle> callback, Common.FailureAction errorCallback,
            IRestRequest restRequest, bool async)
        {
            if (_isInitialized)
            {
                // The state becomes LoggingIn before the send. On the async path the method then
                // returns null, and the response arrives only through the callback.
                LoginState = Utils.LoginStates.LoggingIn;

                if (async)
                {
                    // The async path casts to DealingRestRequest, so any other IRestRequest
                    // implementation throws InvalidCastException here.
                    ASyncGenericSend<LoginResponse>((DealingRestRequest)restRequest, callback);
                }
                else
                {
                    return SyncGenericSend<LoginResponse>(restRequest);
                }
            }
            else
            {

                // The error callback is optional; when it is null, an uninitialised call just
                // returns null.
                if (errorCallback != null)
                {
                    RestErrorArgs restErrorArgs = new RestErrorArgs("RestAPI is not initialized");
                    restErrorArgs.StatusCode = HttpStatusCode.ServiceUnavailable;

                    RestResponse<RestErrorArgs> responseArgs = new RestResponse<RestErrorArgs>();
                    responseArgs.Data = restErrorArgs;

                    errorCallback(responseArgs);
                }
            }
            return null;
        }

        /// <summary>
        /// Sends no request. LoggedOn or LoggingIn becomes LoggedOff, and any other state, or an
        /// uninitialised API, stays unchanged.
        /// </summary>
        public void Logout(Common.CallbackAction<LoginResponse> callback, IRestRequest restRequest)
        {
            if (_isInitialized)
            {
                if (LoginState == Utils.LoginStates.LoggedOn || LoginState == Utils.LoginStates.LoggingIn)
                {
                    LoginState = Utils.LoginStates.LoggedOff;
                }
            }
        }

        public void OverrideInternalLogin(bool overrideInternalLogin)
        {
            _overrideInternalLogin = overrideInternalLogin;
            // The table is rebuilt so that it reflects the LoginModeLDAP value at this moment.
            InitEnvironments();
        }

        private void InitEnvironments()
        {
            // Each call replaces the table with a new one holding four entries: Test,
            // Pre-Production, Demo and Production. LoginModeLDAP chooses which set of hosts they
            // point at.
            _environments = new Dictionary<string, Environment>(4);

            if(LoginModeLDAP)
            {
                _environments.Add("Test", new Environment("Test", "https://test-internal.example", true));
                _environments.Add("Pre-Production", new Environment("Pre-Production", "https://preprod-internal.example", true));
                _environments.Add("Demo", new Environment("Demo", "https://demo-internal.example", true));
                _environments.Add("Production", new Environment("Production", "https://internal.example", true));
            }
            else
            {
                _environments.Add("Test", new Environment("Test", "https://test-api.example/", true));
                _environments.Add("Pre-Production", new Environment("Pre-Production", "https://preprod-api.example/", true));
                _environments.Add("Demo", new Environment("Demo", "https://demo-api.example/", true));
                _environments.Add("Production", new Environment("Production", "https://api.example/", true));
            }
        }
    }
}
