/*
 * Gateway response outcomes, one of which is TokenRenewal, and a token manager that holds the
 * token, requests renewal and raises SecurityTokensRenewalRequest.
 */
using System;
using RestSharp;
using RestSharp.Authenticators;

namespace CALRIRIX.Business.Rest.Comms
{
    public enum GatewayResponseStatus
    {
        OK,
        Error,
        TokenRenewal
    }

    public interface IL2RestGatewaySecurityTokenManager
    {
        bool RequestTokenRenewal();

        event EventHandler SecurityTokensRenewalRequest; 

        Parameter Token { get; set; }
    }
}
