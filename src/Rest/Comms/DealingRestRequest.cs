using RestSharp;

namespace CALRIRIX.Business.Rest.Comms
{
    /// <summary>
    /// A request to the dealing REST API. It remembers whether the session token goes with it, so
    /// a send made after a token renewal attaches the renewed token.
    /// </summary>
    public class DealingRestRequest : RestRequest
    {
        public DealingRestRequest(string resource, Method method, DataFormat dataFormat, bool addToken)
            : base(resource, method, dataFormat)
        {
            AddToken = addToken;
        }

        public bool AddToken { get; }
    }
}
