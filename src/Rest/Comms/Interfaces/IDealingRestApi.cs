/*
 * Extends both base REST interfaces with one method that builds a DealingRestRequest.
 */
using RestSharp;

namespace CALRIRIX.Business.Rest.Comms.Interfaces
{
    public interface IDealingRestApi : IRestAPI, IRestApi_Base
    {
        DealingRestRequest GenerateRequest(string resource, Method method, DataFormat dataFormat, bool addToken);
    }
}
