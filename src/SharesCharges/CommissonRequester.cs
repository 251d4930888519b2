/*
 * Sends commission ("Utc") and dynamic charges ("Utc2") requests as FIX messages through an
 * instrument-data InterestHandler, then routes each reply to the callback registered for its
 * symbol. A request stores its callback by symbol, records its account and symbol as the one
 * awaited for its kind, and queues the send on the thread pool; the send records the reference id.
 * Replies come in through UpdateEvent, are queued on an EventSerializer, and are matched on type,
 * account, symbol and reference id under the shared timed lock before the callback runs once and
 * is removed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;

using GFL = CALRIRIX.GeneralFunctionLibrary.EnumTypes;

namespace CALRIRIX.Business.SharesCharges
{
    public sealed class CommissonRequester : ICommissionValuesRequester
    {
        #region fields
        private const string Tag = "CommissonRequester";
        /// <summary>
        /// Used as the outgoing FIX message type and also to tell the two kinds of reply apart.
        /// </summary>
        private const string MessageTypeCommissions = "Utc";
        private const string MessageTypeCommissions2 = "Utc2";
        /// <summary>
        /// Held while callbacks are registered, while the awaited account and symbol are set, and
        /// while replies are matched and delivered.
        /// </summary>
        private readonly object _interestedExternalPartiesLock = new object();
        /// <summary>
        /// One callback per symbol, so a newer request for the same symbol replaces the earlier
        /// callback.
        /// </summary>
        private readonly Dictionary<string, CommissionRequesterRespDelegate> _interestedExternalParties = new Dictionary<string, CommissionRequesterRespDelegate>();
        private readonly Dictionary<string, CommissionRequesterChargesRespDelegate> _interestedExternalPartiesCharges = new Dictionary<string, CommissionRequesterChargesRespDelegate>();

        private readonly IUserManager _userManager;
        private readonly InterestHandler _instrumentDataHandler;
        /// <summary>
        /// Replies are handed to this as delegates instead of being processed on the thread that
        /// raised UpdateEvent.
        /// </summary>
        private readonly EventSerializer _eventPump = new EventSerializer();
        #endregion

        #region ctor
        public CommissonRequester()
            : this(UserManager.Instance)
        {
        }

        /// <summary>
        /// The subscription made here is removed only by Dispose().
        /// </summary>
        public CommissonRequester(IUserManager userManager)
        {
            _userManager = userManager;
            _instrumentDataHandler = new InterestHandler(InterestGroup.InstrumentData, true);
            _instrumentDataHandler.UpdateEvent += InstrumentDataHandlerOnUpdateEvent;
        }
        #endregion

        /// <summary>
        /// Request Commission values for an L2 Healthcheck
        /// </summary>
        /// <param name="account"></param>
        /// <param name="epic"></param>
        /// <param name="size"></param>
        /// <param name="direction"></param>
        /// <param name="price"></param>
        /// <param name="currency"></param>
        /// <param name="channel"></param>
        /// <param name="executionType"></param>
        /// <param name="callback"></param>
        public void RequestData(string account, string epic, string size,
            GFL.TradeDirection direction, string price, string currency,
            string channel, string executionType,
            CommissionRequesterRespDelegate callback)
        {
            // A null or empty account returns without registering anything, so the callback is
            // never called.
            if (string.IsNullOrEmpty(account))
                return;

            // If the lock is not taken within 3000 ms, the request is dropped silently and the
            // callback never runs.
            using (var interestedExternalTimedLock = new TimedAccessLock<object>(_interestedExternalPartiesLock, 3000))
            {
                if (interestedExternalTimedLock.LockSuccessful)
                {
                    if (!_interestedExternalParties.ContainsKey(epic))
                    {
                        _interestedExternalParties.Add(epic, callback);                        
                    }
                    else
                    {
                        _interestedExternalParties[epic] = callback;                                                
                    }
                    // Only the latest commission request's account and symbol are kept, so a
                    // reply is matched only if it belongs to that request; replies to older
                    // requests are ignored.
                    _account = account;
                    _symbol = epic;

                    // The send runs on a pool thread so the caller is not blocked. The callback is
                    // registered before the message can go out, so a reply cannot arrive ahead of
                    // it.
                    ThreadPool.UnsafeQueueUserWorkItem(a => SendMessage(account, epic, size, direction, price, currency, channel, executionType, MessageTypeCommissions), null);
                }
            }
        }

        /// <summary>
        /// Request Commission values for an L2 Healthcheck
        /// </summary>
        /// <param name="account"></param>
        /// <param name="epic"></param>
        /// <param name="size"></param>
        /// <param name="direction"></param>
        /// <param name="price"></param>
        /// <param name="currency"></param>
        /// <param name="channel"></param>
        /// <param name="executionType"></param>
        /// <param name="callback"></param>
        public void RequestData(string account, string epic, string size,
            GFL.TradeDirection direction, string price, string currency,
            string channel, string executionType,
            CommissionRequesterChargesRespDelegate callback)
        {
            // A null or empty account returns without registering anything, so the callback is
            // never called.
            if (string.IsNullOrEmpty(account))
                return;

            // Same as the commission overload, but the callback goes to the charges table, the
            // request is kept apart from the commission one and the message type is "Utc2".
            using (var interestedExternalTimedLock = new TimedAccessLock<object>(_interestedExternalPartiesLock, 3000))
            {
                if (interestedExternalTimedLock.LockSuccessful)
                {
                    if (!_interestedExternalPartiesCharges.ContainsKey(epic))
                    {
                        _interestedExternalPartiesCharges.Add(epic, callback);
                    }
                    else
                    {
                        _interestedExternalPartiesCharges[epic] = callback;
                    }
                    _chargesAccount = account;
                    _chargesSymbol = epic;

                    ThreadPool.UnsafeQueueUserWorkItem(a => SendMessage(account, epic, size, direction, price, currency, channel, executionType, MessageTypeCommissions2), null);
                }
            }
        }

        /// <summary>
        /// Runs on a pool thread. Any failure is logged and swallowed, so the caller is not told
        /// and the callback is never invoked.
        /// </summary>
        private void SendMessage(string account, string epic, string size,
            GFL.TradeDirection direction, string price, string currency,
            string channel, string executionType, string messageType)
        {
            try
            {
                //Generate unique ReqID
                string refId = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}", account, DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, DateTime.Now.ToUniversalTime().Hour,
                DateTime.Now.ToUniversalTime().Minute, DateTime.Now.ToUniversalTime().Second, DateTime.Now.ToUniversalTime().Millisecond);
                // The reply handler compares the incoming RefReqId with this stored id. Each new
                // request of the same kind overwrites it, so replies to earlier ones stop
                // matching. The write happens outside _interestedExternalPartiesLock.
                if (messageType == MessageTypeCommissions)
                    _refId = refId;
                else
                    _chargesRefId = refId;

                var quoteMessage = new FixMessage();
                quoteMessage.Set(FixTag.MessageType, messageType);// "Utc" for commission values
                quoteMessage.Set(FixTag.Symbol, epic);
                quoteMessage.Set(FixTag.Account, account);
                quoteMessage.Set(FixTag.OrderQty, size);//Size that we are pricing for
                // Side is the numeric value of the direction as an invariant string. The enum is
                // parsed back from its own name and cast to byte.
                quoteMessage.Set(FixTag.Side, ((byte)Enum.Parse(typeof(GFL.TradeDirection), direction.ToString())).ToString(CultureInfo.InvariantCulture));
                quoteMessage.Set(FixTag.Price, price);//Price that we are pricing for
                quoteMessage.Set(FixTag.RequestChannel, channel);
                quoteMessage.Set(FixTag.Currency, currency);
                quoteMessage.Set(FixTag.RefReqId, refId); //Unique ReqID (see above)
                quoteMessage.Set(FixTag.ExecutionType, executionType);
                // SenderCompId carries the current L2 user name.
                quoteMessage.Set(FixTag.SenderCompId, _userManager.L2UserName);

                if (Logger.IsDebugEnabled())
                {
                    Logger.LogDebug("CommissonRequesterSending Commissions request : " + quoteMessage);
                }

                //Send the message
                _instrumentDataHandler.SendMessage(quoteMessage, _userManager.InstrumentServerName, 1u);


            }
            catch (Exception e)
            {
                Logger.LogError("CommissonRequesterException with SendMessage", e);
            }
        }

        /// <summary>
        /// Only queues the work, so the raising thread returns at once and the matching runs later
        /// through _eventPump.
        /// </summary>
        private void InstrumentDataHandlerOnUpdateEvent(IL2Message args)
        {
            EventSerializerDelegate de = delegate
            {
                try
                {
                    using (var handlerTimedLock = new TimedAccessLock<object>(_interestedExternalPartiesLock, 3000))
                    {
                        if (handlerTimedLock.LockSuccessful)
                        {
                            // Messages that are not FIX messages, or that lack any of the type,
                            // account, symbol or reference id tags, are ignored without logging.
                            var response = args as FixMessage;
                            if (response != null)
                            {
                                string msgtype, account, symbol, refId;

                                if (response.TryGet(FixTag.MessageType, out msgtype) && response.TryGet(FixTag.Account, out account) && response.TryGet(FixTag.Symbol, out symbol) && response.TryGet(FixTag.RefReqId, out refId))
                                {
                                    if (msgtype == MessageTypeCommissions)
                                    {
                                        // All three values must match the latest commission
                                        // request. A reply that does not match is dropped and
                                        // leaves the callback registered.
                                        if (account == _account && symbol == _symbol && refId == _refId)
                                        {
                                            if (Logger.IsDebugEnabled())
                                            {
                                                Logger.LogDebug("CommissonRequesterReceived Commission values Response: " + args);
                                            }
                                            var commissionValues = CommissionFactory.BuildCommissonValues(response);

                                            // The stored symbol equals the reply's symbol here,
                                            // since both were just compared.
                                            NotifyInterestedPartiesForEpic(_symbol, commissionValues);
                                        }
                                    }
                                    else if(msgtype == MessageTypeCommissions2)
                                    {
                                        // All three values must match the latest charges request,
                                        // which is tracked apart from the commission request.
                                        if (account == _chargesAccount && symbol == _chargesSymbol && refId == _chargesRefId)
                                        {
                                            if (Logger.IsDebugEnabled())
                                            {
                                                Logger.LogDebug("CommissonRequesterReceived Dynamic Commission values Response: " + args);
                                            }
                                            var commissionCharges = ChargesFactory.BuildDynamicCommissonValues(response);

                                            NotifyInterestedPartiesForEpicCharges(_chargesSymbol, commissionCharges);
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Only the exception message is logged. A callback whose notification threw
                    // stays registered.
                    Logger.LogError("CommissonRequesterError parsing Commission values message : " + e.Message);
                }
            };

            _eventPump.AddMessage(de);
        }

        #region privates
        /// <summary>
        /// Called with _interestedExternalPartiesLock held, so the callback runs under that lock.
        /// The entry is removed after the call, so each registration fires at most once. If the
        /// callback throws, the removal is skipped and the handler's catch logs the error.
        /// </summary>
        private void NotifyInterestedPartiesForEpic(string epic, CommissionValues values)
        {
            if (_interestedExternalParties.ContainsKey(epic))
            {
                _interestedExternalParties[epic].Invoke(values);
                _interestedExternalParties.Remove(epic);
            }
        }
        /// <summary>
        /// Same as NotifyInterestedPartiesForEpic but for the charges table: it also runs under the
        /// lock, fires at most once and keeps the entry if the callback throws.
        /// </summary>
        private void NotifyInterestedPartiesForEpicCharges(string epic, CommissionCharges charges)
        {
            if (_interestedExternalPartiesCharges.ContainsKey(epic))
            {
                _interestedExternalPartiesCharges[epic].Invoke(charges);
                _interestedExternalPartiesCharges.Remove(epic);
            }
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Calls Dispose(false), which only sets the flag and leaves the handler untouched.
        /// </summary>
        ~CommissonRequester()
        {
            Dispose(false);
        }

        /// <summary>
        /// Makes repeated Dispose calls no-ops.
        /// </summary>
        private bool _alreadyDisposed;

        /// <summary>
        /// Identifies the single commission request currently awaited. Account and symbol are set
        /// under the lock in RequestData, while _refId is set later in SendMessage.
        /// </summary>
        private string _account;
        private string _symbol;
        private string _refId;
        /// <summary>
        /// The same three values for the charges request, kept separate so the two kinds do not
        /// overwrite each other.
        /// </summary>
        private string _chargesAccount;
        private string _chargesSymbol;
        private string _chargesRefId;

        private void Dispose(bool isDisposing)
        {
            if (!_alreadyDisposed)
            {
                if (isDisposing)
                {
                    // Unsubscribing before disposing stops any further replies from being queued
                    // for this instance.
                    _instrumentDataHandler.UpdateEvent -= InstrumentDataHandlerOnUpdateEvent;
                    _instrumentDataHandler.Dispose();
                }

                _alreadyDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        /// <summary>
        /// Invoked at most once per registration, on the event-pump path, while the lock is held.
        /// </summary>
        public delegate void CommissionRequesterRespDelegate(CommissionValues commissionValues);
        public delegate void CommissionRequesterChargesRespDelegate(CommissionCharges commissionCharges);
    }
}
