/*
 * REST client contracts built on RestSharp. The shared base is initialised with a base URL, a
 * failure action, a user agent and an optional client and gateway token manager, and it holds the
 * SSO and client tokens. IRestAPI adds login, logout, request building, generic sync and async
 * sends, and login state. IRestApiClient adds token attachment, cancellable task-based sends and a
 * reset.
 */
using CALRIRIX.Business.Rest.Utils;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using RestSharp;
using System;
using System.Threading;
using System.Threading.Tasks;
using static CALRIRIX.Business.Rest.Common;

namespace CALRIRIX.Business.Rest.Comms
{
    public interface IRestAPI : IRestApi_Base
    {
        RestResponse<LoginResponse> Login(Action<IRestResponse<LoginResponse>, RestRequestAsyncHandle> callback, FailureAction errorCallback, IRestRequest restRequest, bool async);
        void Logout(Common.CallbackAction<LoginResponse> callback, IRestRequest restRequest);

        IRestRequest GenerateRequest(string resource, Method method, DataFormat dataFormat, object dataBody, bool addToken);
        RestResponse<T> GenericSend<T>(IRestRequest restRequest);
        void GenericSendAsync<T>(IRestRequest restRequest, Action<IRestResponse<T>, RestRequestAsyncHandle> callback);

        /// <summary>
        /// This is an EventHandler property and not an event, so assigning to it replaces any
        /// earlier handler.
        /// </summary>
        EventHandler LoginStateChanged { get; set; }
        LoginStates LoginState { get; set; }
        bool IsInternalUser { get; }
        bool InternalLoginOverriden { get; }
        bool LoginModeLDAP { get; }
    }

    public interface IRestApiClient: IRestApi_Base
    {
        void AddToken(IRestRequest request);
        Task<IRestResponse<T>> RequestGenericSendAsync<T>(IRestRequest restRequest, CancellationToken token);
        IRestResponse<T> RequestGenericSend<T>(IRestRequest restRequest);

        void Reset();
    }

    public interface IRestApi_Base
    {
        void Initialise(string baseUrl, FailureAction failureMethod, string userAgent);
        /// <summary>
        /// The last two parameters default to null. A call with only three arguments binds to the
        /// three-parameter overload, because C# prefers a candidate that needs no default values.
        /// </summary>
        void Initialise(string baseUrl, FailureAction failureMethod, string userAgent, IRestClient restClient = null, IL2RestGatewaySecurityTokenManager gatewaySecurityTokenManager = null);

        Parameter SSOToken { get; set; }
        Parameter ClientToken { get; set; }
    }


}
