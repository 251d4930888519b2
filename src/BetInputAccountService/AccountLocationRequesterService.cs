/*
 * Resolves each account to its location mapping, caching answers and merging concurrent requests
 * for the same account. RequestAccountLocation answers a cached account on the thread pool.
 * Otherwise it stores the callback in the pending table and sends a request, but only for the
 * first caller; later callers' delegates are combined with it. Replies arrive through the
 * InterestHandler update event and are parsed as XML. Each mapping is then cached, and the pending
 * delegate is removed and invoked on the thread pool. All cache and pending access happens under
 * _dataPadLock, and callbacks run outside it.
 */
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Messaging;
using System.Collections.Generic;
using System.Threading;

namespace CALRIRIX.Business.BetInputAccountService
{
    public class AccountLocationRequesterService
    {
        private static readonly object _singletonPadLock = new object();
        private static readonly object _dataPadLock = new object();
        private static AccountLocationRequesterService _instance = null;

        private readonly IUserManager _userManager;
        
        public static AccountLocationRequesterService Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_singletonPadLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new AccountLocationRequesterService();
                        }
                    }
                }
                return _instance;
            }
        }
        
        /// <summary>
        /// MsgType of every location request this class sends.
        /// </summary>
        public static readonly string MelteRixMessageType = "UUIGC";

        /// <summary>
        /// Client code only needs IUserManager and not class object (UserManager)
        /// However for testing purpose. We might also want to use class object (UserManager)
        /// For that we need a constructor visible outside scope
        /// To differentiate between The Singleton instance and Unit Testing Instance
        /// I had to be more verbose while creating instance to avoid ambiguity
        /// </summary>
        public AccountLocationRequesterService() : this(UserManager.Instance)
        {
        }

        /// <summary>
        /// Entries are added or overwritten per account on each reply and never removed, so a known
        /// account is answered without a new request.
        /// </summary>
        private Dictionary<string,MelteRixMap> _accountLocLookup = new Dictionary<string,MelteRixMap>();
        /// <summary>
        /// Holds one combined delegate per account that is awaiting its first reply. An entry here
        /// marks that a request is already in flight.
        /// </summary>
        private Dictionary<string, AccountTieredMarginsRequester.OnAccountLocationUpdateDel> _outstandingRequests = new Dictionary<string, AccountTieredMarginsRequester.OnAccountLocationUpdateDel>();

        private readonly InterestHandler _accountLocationDataHandler = new InterestHandler(InterestGroup.AccountLocation, true);
        public AccountLocationRequesterService(IUserManager userManager)
        {
            _userManager = userManager;
            // Subscribing here routes every location reply on this handler's interest group into
            // AccountLocationDataHandlerOnUpdateEvent.
            _accountLocationDataHandler.UpdateEvent += new InterestHandler.OnUpdate(AccountLocationDataHandlerOnUpdateEvent);
        }

        private void AccountLocationDataHandlerOnUpdateEvent(IL2Message args)
        {
            StringMessage msg = args as StringMessage;
            // Non-string messages are ignored, and a parse failure yields null mappings, so
            // nothing changes.
            if (msg == null) return;

            AccountLocationsParser parser = new AccountLocationsParser(msg.ToString());
            if (parser.AccountMappings == null) return;
            foreach (MelteRixMap  map in parser.AccountMappings)
            {
                PerformanceTracker.Instance.AddUUIGCResponse(map.Account);
                AccountTieredMarginsRequester.OnAccountLocationUpdateDel notifyOfChange;
                lock (_dataPadLock)
                {
                    // The cache is updated even when nobody is waiting. The pending entry is
                    // removed inside the same lock, so each waiting delegate is notified once.
                    _accountLocLookup[map.Account] = map;
                    if (_outstandingRequests.TryGetValue(map.Account, out notifyOfChange))
                    {
                        _outstandingRequests.Remove(map.Account);
                    }
                }
                if (notifyOfChange != null)
                {
                    var map1 = map;
                    // The callback runs on the thread pool, outside the lock, so a slow handler
                    // neither holds _dataPadLock nor stalls the message handler.
                    ThreadPool.UnsafeQueueUserWorkItem(state =>
                    {
                        notifyOfChange(map1);
                    }, null);
                }
            }
        }

        /// <summary>
        /// Builds the request with message type, account and L2 user name, and sends it to the user
        /// manager server.
        /// </summary>
        private void RequestAccountLocation(string account)
        {
            FixMessage requestMessage = new FixMessage();
            requestMessage.Set(FixTag.MsgType, MelteRixMessageType);
            requestMessage.Set(FixTag.Account, account);
            requestMessage.Set(FixTag.SenderCompID, _userManager.L2UserName);
            _accountLocationDataHandler.SendMessage
            (
                requestMessage,
                _userManager.UserManagerServerName,
                1
            );

            PerformanceTracker.Instance.AddUUIGCRequest(account);
        }

        /// <summary>
        /// Calls responseDel with the account location, requesting it first if it is not known yet.
        /// </summary>
        /// <param name="account"></param>
        /// <param name="responseDel"></param>
        public void RequestAccountLocation(string account,AccountTieredMarginsRequester.OnAccountLocationUpdateDel responseDel)
        {
            MelteRixMap loc;
            bool responseReady = false;
            bool needToRequest = false;
            // Example: caller A asks for X with nothing cached, so pending[X] = A and a request is
            // sent. Caller B asks before the reply, so pending[X] becomes A+B and no second
            // request goes out. The reply then calls both A and B.
            lock (_dataPadLock)
            {
                if (_accountLocLookup.TryGetValue(account, out loc))
                {
                    responseReady = true;
                }
                else
                {
                    if (!_outstandingRequests.ContainsKey(account))
                    {
                        needToRequest = true;
                        _outstandingRequests.Add(account, responseDel);
                    }
                    else
                    {
                        _outstandingRequests[account] += responseDel;
                    }
                }
            }

            // The decision is made under the lock, but the callback and the send happen after the
            // lock is released.
            if (responseReady)
            {
                // Queue to ThreadPool so gritty all-in-one-thread activity is not occurring
                ThreadPool.UnsafeQueueUserWorkItem(state =>
                {
                    responseDel(loc);
                }, null);
            }
            else
            {
                if (needToRequest)
                {
                    RequestAccountLocation(account);
                }
            }
        }
    }
}
