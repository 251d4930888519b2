/*
 * Requests tiered margins and account locations for a caller and hands each answer to one
 * registered callback. A margin request stores the callback under its epic, answers at once from
 * an account/epic cache when it can, and queues the real request to
 * AccountTieredMarginsRequesterService on the thread pool. A location request does the same per
 * account, but asks AccountLocationRequesterService only on a cache miss. Callbacks are one-shot:
 * notifying removes the entry, so each registration is answered once and a caller must register
 * again for more. Margin callbacks, the margin cache and the location dictionaries each use their
 * own lock, and parsing shares a static lock across instances.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.BetInputAccountService
{
    /// <summary>
    /// Used to request tiered margins data.
    /// </summary>
    public class AccountTieredMarginsRequester : IAccountMarginDataProvider, IDisposable
    {
        #region Constants

        /// <summary>
        /// Value of the FIX MsgType tag for tiered margin messages; pushed messages of any other
        /// type are ignored, and the bulk requester sends this value in its requests.
        /// </summary>
        public static readonly string TieredMarginMessageType = "Utm";
        /// <summary>
        /// MsgType value the bulk requester sends for account location requests.
        /// </summary>
        public static readonly string MelteRixMessageType = "UUIGC";

        #endregion

        #region Delegates and Events

        /// <summary>
        /// Signature of the service's margin response; MarginResponse matches it.
        /// </summary>
        public delegate void OnTieredMarginsRequestResponseDel(string account, string epic, AccountTieredMarginsV2 margins);
        /// <summary>
        /// Called when a new snapshot is received from the request and then when updates arrive.
        /// </summary>
        public delegate void OnTieredMarginsUpdateDel(AccountTieredMarginsV2 margins);
        public delegate void OnAccountLocationUpdateDel(MelteRixMap map);

        #endregion DelegatesAndEvents
        #region Private Members

        private readonly object _interestedExternalPartiesLock = new object();
        /// <summary>
        /// Holds one callback per epic; a second registration for the same epic replaces the first,
        /// so only the latest caller is answered.
        /// </summary>
        private readonly Dictionary<string, OnTieredMarginsUpdateDel> _interestedExternalParties = new Dictionary<string, OnTieredMarginsUpdateDel>();
        /// <summary>
        /// One callback per account, replaced in the same way; this dictionary also serves as its
        /// own lock.
        /// </summary>
        private readonly Dictionary<string, OnAccountLocationUpdateDel> _accountLocationUpdateDels = new Dictionary<string, OnAccountLocationUpdateDel>();
        /// <summary>
        /// Static, so every instance serializes on it while parsing into its own _margins field.
        /// </summary>
        private static readonly object SyncLock = new object();
        /// <summary>
        /// Last parsed margins, written by ParseMessage and read only under SyncLock.
        /// </summary>
        private AccountTieredMarginsV2 _margins;
        private string _lotSize;
        /// <summary>
        /// Account of the latest GetTieredMargins call; pushed margin messages for any other
        /// account are dropped.
        /// </summary>
        private string _account;
        private bool _alreadyDisposed;
        /// <summary>
        /// Margins keyed by account then epic; each entry is overwritten by the newest message for
        /// that pair.
        /// </summary>
        private TwoKeyedDictionary<string, string, AccountTieredMarginsV2> _cache = new TwoKeyedDictionary<string, string, AccountTieredMarginsV2>();
        private readonly object _cacheLock = new object();
        private readonly Dictionary<string, MelteRixMap> _accountLocationCache = new Dictionary<string, MelteRixMap>();

        #endregion Private Members

        #region Constructor

        public AccountTieredMarginsRequester()
        {
        }

        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Example: calling with account A and epic X while the cache holds A/X invokes the
        /// callback at once and removes it, so when the queued service response for X arrives it
        /// finds no callback and is not delivered unless the caller has registered again.
        /// </summary>
        public void GetTieredMargins(string account, string epic, string lotSize, OnTieredMarginsUpdateDel callBack)
        {
            // An empty account returns before anything is registered or requested.
            if (string.IsNullOrEmpty(account)) return;
            lock (_interestedExternalPartiesLock)
            {
                if (!_interestedExternalParties.ContainsKey(epic)) _interestedExternalParties.Add(epic, callBack);
                else _interestedExternalParties[epic] = callBack;
            }
            AccountTieredMarginsV2 rt;
            if (TryGetMarginFromCache(account, epic, out rt))
            {
                NotifyInterestedPartiesForEpic(epic, rt);
            }
            _lotSize = lotSize;
            // Later pushed messages are accepted only for this account; a call for another account
            // switches the filter.
            Account = account;
            
            // The service call runs on a pool thread, so this method returns before any response,
            // and MarginResponse may run on any thread.
            ThreadPool.UnsafeQueueUserWorkItem((p) => AccountTieredMarginsRequesterService.Instance.GetTieredMargin(account, epic, lotSize, MarginResponse), null);
        }

        /// <summary>
        /// Only the epic is used to find the callback; the account argument plays no part.
        /// </summary>
        private void MarginResponse(string account, string epic, AccountTieredMarginsV2 margins)
        {
            NotifyInterestedPartiesForEpic(epic, margins);
        }

        public void GetAccountLocation(string account, OnAccountLocationUpdateDel callBack)
        {
            if (string.IsNullOrEmpty(account)) return;
            lock(_accountLocationUpdateDels)
            {
                if (!_accountLocationUpdateDels.ContainsKey(account)) _accountLocationUpdateDels.Add(account, callBack);
                else _accountLocationUpdateDels[account] = callBack;
            }
            // A cached location is delivered synchronously on the calling thread and no request is
            // sent; only a miss queues a request.
            if (TryGetAccountLocationFromCache(account, out var rt))
            {
                NotifyInterestedPartiesForLocation(account, rt);
            }
            else
            {
                ThreadPool.UnsafeQueueUserWorkItem((p) => AccountLocationRequesterService.Instance.RequestAccountLocation(account, LocationResponse), null);
            }
        }

        /// <summary>
        /// The callback is found by the account carried in the map, not by the account that was
        /// requested.
        /// </summary>
        private void LocationResponse(MelteRixMap loc)
        {
            NotifyInterestedPartiesForLocation(loc.Account, loc);
        }

        /// <summary>
        /// The arguments are ignored: the whole instance is disposed, which clears pending margin
        /// callbacks for every epic.
        /// </summary>
        public void CleanUp(string account, string symbol, string lotSize, AccountTieredMarginsRequester.OnTieredMarginsUpdateDel callBack)
        {
            Dispose();
        }

        #endregion
        #region Private Methods
        /// <summary>
        /// Notifies all interested parties for the given epic.
        /// </summary>
        private void NotifyInterestedPartiesForEpic(string epic, AccountTieredMarginsV2 margins)
        {
            OnTieredMarginsUpdateDel callBack;
            lock (_interestedExternalPartiesLock)
            {
                if (!_interestedExternalParties.TryGetValue(epic, out callBack)) return;
                // The callback is removed before it runs, so it is not kept if it throws.
                _interestedExternalParties.Remove(epic);
            }
            try
            {
                // The callback runs outside the lock, so it may call GetTieredMargins from
                // any thread.
                callBack(margins);
            }
            catch (Exception exc)
            {
                Logger.LogError(string.Format("Error in Tiered Margin Notification for epic={0}", epic), exc);
            }
        }

        /// <summary>
        /// Unlike the margin path, the callback runs while the lock is held and its entry is
        /// removed only after it returns, so a callback that throws leaves its entry in place and
        /// the exception reaches the caller.
        /// </summary>
        private void NotifyInterestedPartiesForLocation(string account, MelteRixMap map)
        {
            lock(_accountLocationUpdateDels)
            {
                if (!_accountLocationUpdateDels.ContainsKey(account)) return;
                _accountLocationUpdateDels[account](map);
                _accountLocationUpdateDels.Remove(account);
            }
        }

        /// <summary>
        /// Push handler for margin messages: it checks type, account and XML data, parses under
        /// SyncLock, caches by account and symbol, then notifies the epic's callback.
        /// </summary>
        private void InstrumentDataHandlerOnUpdateEvent(IL2Message l2Message)
        {
            // All the data processing happens in here because this callback is called on the main (L2Client) thread 
            //  and we don't want the processing to lead to the UI being updated on a background thread.
            WaitCallback processResponseCallback = (a) =>
            {
                try
                {
                    var message = l2Message as FixMessage;
                    if (message == null) return;
                    string messageType;
                    if (!message.TryGet(FixTag.MsgType, out messageType)) return;
                    if (messageType != TieredMarginMessageType) return;
                    string account;
                    if (!message.TryGet(FixTag.Account, out account)) return;
                    // Messages for any account other than the one last requested are dropped.
                    if (account != Account) return;
                    string xmlData;
                    if (!message.TryGet(FixTag.XMLData, out xmlData)) return;

                    // The parsed result replaces the shared _margins field under SyncLock and is
                    // read back into a local, so concurrent messages do not mix their results.
                    AccountTieredMarginsV2 margins;
                    lock (SyncLock)
                    {
                        ParseMessage(xmlData);
                        margins = _margins;
                    }
                    string epic;
                    if (message.TryGet(FixTag.Symbol, out epic))
                    {
                        // The cache is only filled when the message carries a symbol, and a
                        // later message for the pair replaces the earlier margins.
                        UpdateCache(account, epic, margins);
                    }
                    NotifyInterestedPartiesForEpic(epic, margins);
                }
                catch (Exception exception)
                {
                    // Failures are logged and the message is dropped; nothing is rethrown from the
                    // pool thread.
                    Logger.Log(LogLevel.Info, "Error in fix message", exception);
                    if (l2Message != null) { Logger.LogError("Input message : " + l2Message.ToString()); }
                }
            };

            //Stop the UI from freezing with aggressive push type subscriptions.
            ThreadPool.UnsafeQueueUserWorkItem(processResponseCallback, null);
        }

        /// <summary>
        /// Each pushed location is cached first and then delivered, so a later GetAccountLocation
        /// for the same account is answered from the cache.
        /// </summary>
        private void AccountLocationDataHandlerOnUpdateEvent(IL2Message l2Message)
        {
            if (!(l2Message is StringMessage a)) return;
            var locations = new AccountLocationsParser(a.ToString());
            foreach (var map in locations.AccountMappings)
            {
                UpdateAccountLocationCache(map.Account, map);
                NotifyInterestedPartiesForLocation(map.Account, map);
            }
        }

        /// <summary>
        /// Called each time an event is received, the data is parsed into the relevant properties.
        /// This points to v2 of the margins message.
        /// </summary>
        private void ParseMessage(string message)
        {
            // Writes the shared _margins field, so callers must hold SyncLock.
            _margins = new AccountTieredMarginsV2(_account, message);
        }

        private string Account { get {return _account;} set { _account = value; }}

        private AccountTieredMarginsV2 Margins { get { lock (SyncLock) { return _margins; } } }
        #endregion Private Methods

        #region IDisposable Members

        /// <summary>
        /// The finalizer passes false, so the dictionary is not touched on the finalizer thread;
        /// only the disposed flag is set.
        /// </summary>
        ~AccountTieredMarginsRequester()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            // Repeat calls return here, so the clearing happens at most once.
            if (_alreadyDisposed) return;

            if (isDisposing)
            {
                if (_interestedExternalParties != null && _interestedExternalPartiesLock != null)
                {
                    lock (_interestedExternalPartiesLock)
                    {
                        _interestedExternalParties.Clear();
                    }
                }
            }

            _alreadyDisposed = true;
        }

        /// <summary>
        /// Disposes of the instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed because the explicit path has already done all the work.
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Members

        // cache things here
        private void UpdateCache(string account, string epic, AccountTieredMarginsV2 margins)
        {
            lock (_cacheLock)
            {
                // The indexer overwrites any earlier margins for the same account and epic.
                _cache[account, epic] = margins;
            }
        }
        private bool TryGetMarginFromCache(string account, string epic, out AccountTieredMarginsV2 margins)
        {
            lock (_cacheLock)
            {
                return _cache.TryGetValue(account, epic, out margins);
            }
        }

        private void UpdateAccountLocationCache(string account, MelteRixMap map)
        {
            lock (_accountLocationCache)
            {
                // Remove then Add replaces an existing mapping instead of throwing on a duplicate
                // key.
                if (_accountLocationCache.ContainsKey(account)) _accountLocationCache.Remove(account);
                _accountLocationCache.Add(account, map);
            }
        }
        private bool TryGetAccountLocationFromCache(string account, out MelteRixMap map)
        {
            lock (_accountLocationCache)
            {
                return _accountLocationCache.TryGetValue(account, out map);
            }
        }
        
    }
}
