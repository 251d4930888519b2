/*
 * Fetches account details from the account service with UUAD FIX requests, keeping at most one
 * request per account in flight and merging callers' callbacks. GetDetailsForAccount uppercases
 * the account and moves the work to the thread pool. There, CheckCacheAndAddToPending registers
 * the callbacks in _pendingRequests and decides whether to send. Replies arrive through the
 * InterestHandler event: their XmlData becomes AccountDetails, and the pending record is removed.
 * Its found or not-found callbacks are then queued on AccountDetailsMessageSerializer, so they run
 * one after another. A one-second timer ages pending records and reports expired ones as not
 * found; the timer stops when nothing can expire.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CALRIRIX.Business.AccountManagement;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Messaging;

namespace CALRIRIX.Business.BetInputAccountService
{
    public class AccountRequester : IAccountRequester, IDisposable
    {
        private static readonly object InstanceLock = new Object();

        /// <summary>
        /// Used both as the request MsgType and to filter replies; other message types are ignored.
        /// </summary>
        private const string AccountServiceMessageType = "UUAD";
        /// <summary>
        /// Static lock guarding the pending table together with the timer changes that depend on
        /// its contents.
        /// </summary>
        private static readonly object CacheAndPendingRequestsLock = new Object();

        private static volatile AccountRequester _instance = null;
        private readonly IUserManager _userManager;
        private readonly Timer _timeoutTimer;
        private readonly InterestHandler _transactionalMessages;
        private readonly AccountRequestPendingRecords _pendingRequests;
        private readonly AccountDetailsMessageSerializer _messageOutputQueue;
        private bool _alreadyDisposed;

        public enum CheckCacheAndAddToPendingResult {
            COULDNTGETLOCK,         // Didn't add to pending 'cause couldn't get commit on result.
            NEEDTOSENDREQUEST,      // There was a cache miss and we should send a request (likely the reason for calling this).
            REQUESTALREADYSENT,     // No cache hit but lookup pending.
            DETAILSFOUND,           // We had a cache hit.           
        };

        private AccountRequester() : this(UserManager.Instance) {
        }

        private AccountRequester(IUserManager userManager) {
            _userManager = userManager;
            // A Timer built with only a callback has infinite due time and period, so it stays
            // idle until CheckCacheAndAddToPending starts it.
            _timeoutTimer = new Timer(TimeoutTimerHandler);
            _transactionalMessages = new InterestHandler(InterestGroup.AccountDetails);
            _pendingRequests = new AccountRequestPendingRecords();
            _messageOutputQueue = AccountDetailsMessageSerializer.Instance;
            _transactionalMessages.UpdateEvent += TransactionalMessagesUpdateEvent;
        }

        ~AccountRequester() {
            Dispose(false);
        }

        public static AccountRequester Instance {
            get {
                if (_instance == null) {
                    lock (InstanceLock) {
                        if (_instance == null) {
                            _instance = new AccountRequester();
                        }
                    }
                }
                return _instance;
            }
        }

        private void SendSubscriptionUuad(String accountId) {
            var request = new FixMessage();
            request.Set (FixTag.MsgType, AccountServiceMessageType);
            request.Set (FixTag.Account, accountId);
            // The sender is the user name, and SenderSubID is fixed at "1". The request goes to
            // the user manager server.
            request.Set (FixTag.SenderCompID, _userManager.UserName);
            request.Set (FixTag.SenderSubID, "1");
            _transactionalMessages.SendMessage (request, _userManager.UserManagerServerName, 0);
            PerformanceTracker.Instance.AddUUADRequest();
        }

        /// <summary>
        /// Runs on each timer tick. Records whose countdown expires are removed under the lock.
        /// Their not-found callbacks are queued after the lock is released, each with its account
        /// key.
        /// </summary>
        private void TimeoutTimerHandler(object theObj) {
            Dictionary<string, AccountRequestPendingRecord> timedOutRequests = null;
            using (var lck = new TimedAccessLock<object>(CacheAndPendingRequestsLock, 10000)) {
                if (lck.LockSuccessful) {
                    timedOutRequests = _pendingRequests.AgeRecords();
                    PauseTimeOutTimerIfNoRequestsInHand();
                }
            }
            if (timedOutRequests != null) {
                foreach (KeyValuePair<string, AccountRequestPendingRecord> records in timedOutRequests) {
                    AccountServiceMessageInvoker.InvokeRequesterFailedResultDelegate(records.Value.AccountNotFoundDel, records.Key, _messageOutputQueue);
                }
            }
        }

        /// <summary>
        /// Looks the record up first by the account inside the parsed details, then by the account
        /// tag of the message. thePendingRec stays null when neither matches, for example when a
        /// reply arrives after its request already timed out.
        /// </summary>
        private void AddDetailsToCacheAndRemovePending(string accountNum, AccountDetails theDeets, ref AccountRequestPendingRecord thePendingRec) {
            using (var lck = new TimedAccessLock<object>(CacheAndPendingRequestsLock, 10000)) {
                if (lck.LockSuccessful) {
                    if (theDeets != null) {
                        _pendingRequests.TryGetRemoveValueSafe(theDeets.Account, out thePendingRec);
                    }
                    if (thePendingRec == null) {
                        _pendingRequests.TryGetRemoveValueSafe(accountNum, out thePendingRec);
                    }
                    PauseTimeOutTimerIfNoRequestsInHand();
                }
            }
        }

        /// <summary>
        /// Stops the timer when nothing is pending, or when no pending record has a not-found
        /// callback, since AgeRecords only counts those down.
        /// </summary>
        private void PauseTimeOutTimerIfNoRequestsInHand() {
            if (_pendingRequests.Count == 0) {
                _timeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
            } else {
                int countOfRequestsWithoutSearchInitiatedCallback = 0;
                using (var lck = new TimedAccessLock<object>(CacheAndPendingRequestsLock, 10000)) {
                    if (lck.LockSuccessful) {
                        foreach (AccountRequestPendingRecord pendingRec in _pendingRequests.Values) {
                            countOfRequestsWithoutSearchInitiatedCallback += pendingRec.AccountNotFoundDel != null ? 0 : 1;
                        }
                    }
                }
                // If all outstanding requests initiated the search then we don't need to time out requests since
                // there's no need for the user to correct the account number (the search is already initiated by the
                // user in the hopes the account might actually exist).
                if (countOfRequestsWithoutSearchInitiatedCallback == _pendingRequests.Count) {
                    _timeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Sends a request only for NEEDTOSENDREQUEST. For REQUESTALREADYSENT the callbacks wait on
        /// the request already in flight. For COULDNTGETLOCK nothing was registered, so neither
        /// callback is ever called.
        /// </summary>
        private void RequestAccountDetails(string account, AccountRequesterResultDelegate accountFoundDel, AccountRequesterFailedResultDelegate accountNotFoundDel) {
            AccountDetails theDeets = null;
            CheckCacheAndAddToPendingResult result = CheckCacheAndAddToPending(account, accountFoundDel, accountNotFoundDel, ref theDeets);
            if (result == CheckCacheAndAddToPendingResult.NEEDTOSENDREQUEST) {
                Logger.Log(LogLevel.Debug, string.Format("RequestAccountDetails: Requesting account details ({0}", account));
                SendSubscriptionUuad(account);
            } else {
                Logger.Log(LogLevel.Debug, string.Format("RequestAccountDetails: Not requesting, status is({0}", result.ToString()));
                if (result == CheckCacheAndAddToPendingResult.DETAILSFOUND) {
                    AccountServiceMessageInvoker.InvokeAccountRequesterResultDelegate(accountFoundDel, theDeets, _messageOutputQueue);
                }
            }
        }

        private CheckCacheAndAddToPendingResult CheckCacheAndAddToPending( string account, AccountRequesterResultDelegate accountFoundDel, AccountRequesterFailedResultDelegate accountNotFoundDel, ref AccountDetails theDeets) {
            CheckCacheAndAddToPendingResult retVal = CheckCacheAndAddToPendingResult.COULDNTGETLOCK;
            using (var lck = new TimedAccessLock<object>(CacheAndPendingRequestsLock, 10000)) {
                if (lck.LockSuccessful) {
                    if (_pendingRequests.AddSafe(account, accountFoundDel, accountNotFoundDel) != AccountRequestPendingRecords.AddResult.ACCOUNT_ALREADY_PRESENT) {
                        // Each new account restarts the timer with a one-second due time and
                        // period, so aging resumes even after the timer was paused.
                        _timeoutTimer.Change(1000, 1000);
                        retVal = CheckCacheAndAddToPendingResult.NEEDTOSENDREQUEST;
                    } else {
                        retVal = CheckCacheAndAddToPendingResult.REQUESTALREADYSENT;
                    }
                }
            }
            return retVal;
        }

        public void GetDetailsForAccount(string account, AccountRequesterResultDelegate accountFoundDel, AccountRequesterFailedResultDelegate accountNotFoundDel)
        {
            // Null or empty accounts return silently without calling either callback.
            if (string.IsNullOrEmpty(account)) return;

            // Ensure account is uppercase.
            account = account.ToUpper();

            // The lock wait and the send run on a thread-pool thread, not on the caller's thread.
            WaitCallback callback = a => {
                Logger.Log(LogLevel.Debug, string.Format("GetDetailsForAccount: Requesting account details ({0}", account));
                RequestAccountDetails(account, accountFoundDel, accountNotFoundDel);
            };
            ThreadPool.UnsafeQueueUserWorkItem(callback, null);
        }

        private void TransactionalMessagesUpdateEvent(IL2Message message) {
            // Filtering, parsing and callback dispatch happen on the thread pool, so the event
            // handler returns at once.
            WaitCallback callback = a => {
                FixMessage response = message as FixMessage;
                if (response == null) return;

                string messageType;
                if (!response.TryGet(FixTag.MsgType, out messageType)) return;
                if (!string.Equals(AccountServiceMessageType, messageType)) return;
                string account;
                if (!response.TryGet(FixTag.Account, out account)) return;

                PerformanceTracker.Instance.AddUUADResponse();

                string details;
                AccountDetails theDeets=null;
                AccountRequestPendingRecord pendingRec=null;
                // A missing or empty XmlData means not found. The record is still removed, and its
                // not-found callback receives the account.
                if (response.TryGet(FixTag.XmlData, out details)) {
                    if (!string.IsNullOrEmpty(details)) {
                        theDeets = new AccountDetails(details,null);
                    }
                }
                AddDetailsToCacheAndRemovePending(account, theDeets, ref pendingRec);
                // No record means nobody is waiting, for example a duplicate reply or a reply to a
                // request that already timed out.
                if (pendingRec == null) return;
                if (theDeets == null) {
                    AccountServiceMessageInvoker.InvokeRequesterFailedResultDelegate(pendingRec.AccountNotFoundDel, account, _messageOutputQueue);
                } else {
                    AccountServiceMessageInvoker.InvokeAccountRequesterResultDelegate(pendingRec.AccountFoundDel, theDeets, _messageOutputQueue);
                }
            };
            ThreadPool.UnsafeQueueUserWorkItem(callback, null);
        }

        #region IDisposable Implementation

        /// <summary>
        /// From the finalizer, only the flag is set. The handler and timer are unsubscribed and
        /// disposed only on an explicit Dispose. Unsubscribing comes first, so the handler stops
        /// delivering replies to this object.
        /// </summary>
        protected virtual void Dispose(bool isDisposing) {
            if (_alreadyDisposed) return;
            if (isDisposing) {
                _transactionalMessages.UpdateEvent -= TransactionalMessagesUpdateEvent;
                _transactionalMessages.Dispose();
                _timeoutTimer.Dispose();
            }
            _alreadyDisposed = true;
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Implementation
    }
}
