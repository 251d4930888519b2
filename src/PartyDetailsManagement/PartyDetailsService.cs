using System;
using CALRIRIX.GeneralFunctionLibrary.Generics;

namespace CALRIRIX.Business.PartyDetailsManagement
{
    /// <summary>
    /// Hands out party-details subscriptions for the logged-on user. Each is a new request with its
    /// own id: its Subscribe sends the "CF" request and its events carry the "CG" replies.
    /// </summary>
    public sealed class PartyDetailsService : IPartyDetailsService
    {
        private readonly IUserManager _userManager;

        public PartyDetailsService() : this(UserManager.Instance)
        {
        }

        public PartyDetailsService(IUserManager userManager)
        {
            _userManager = userManager;
        }

        /// <summary>
        /// Completes at once with an unsubscribed subscription; nothing is sent until Subscribe.
        /// </summary>
        public IAsyncResult BeginGetPartyDetails(AsyncCallback asyncCallback, object state)
        {
            var asyncResult = new AsyncResult<IPartyDetailsSubscription>(asyncCallback, state);
            var request = new PartyDetailsRequest(Guid.NewGuid().ToString("N"), _userManager.L2UserName, asyncResult);
            request.AsyncResult.SetOperationResult(new PartyDetailsSubscription(request), true);
            return asyncResult;
        }

        public IPartyDetailsSubscription EndGetPartyDetails(IAsyncResult asyncResult)
        {
            return ((AsyncResult<IPartyDetailsSubscription>)asyncResult).GetOperationResult();
        }

        public IPartyDetailsSubscription GetPartyDetails(int millisecondsTimeout, out bool timedOut)
        {
            IAsyncResult asyncResult = BeginGetPartyDetails(null, null);
            timedOut = !asyncResult.AsyncWaitHandle.WaitOne(millisecondsTimeout);
            return timedOut ? PartyDetailsSubscription.Empty : EndGetPartyDetails(asyncResult);
        }
    }
}
