/*
 * Immutable record of a party-details request. It pairs the request id and the L2 user name with
 * the AsyncResult tied to that request.
 */
using CALRIRIX.GeneralFunctionLibrary.Generics;

namespace CALRIRIX.Business.PartyDetailsManagement
{
    internal class PartyDetailsRequest
    {
        private readonly string _l2UserName;
        private readonly string _requestId;
        /// <summary>
        /// The caller's AsyncResult instance is stored by reference and exposed unchanged, so
        /// anything holding the request can reach it.
        /// </summary>
        private readonly AsyncResult<IPartyDetailsSubscription> _asyncResult;

        public PartyDetailsRequest(string requestId, string l2UserName,
            AsyncResult<IPartyDetailsSubscription> asyncResult)
        {
            _requestId = requestId;
            _l2UserName = l2UserName;
            _asyncResult = asyncResult;
        }

        public string RequestId
        {
            get { return _requestId; }
        }

        public string L2UserName
        {
            get { return _l2UserName; }
        }

        internal AsyncResult<IPartyDetailsSubscription> AsyncResult
        {
            get { return _asyncResult; }
        }
    }
}
