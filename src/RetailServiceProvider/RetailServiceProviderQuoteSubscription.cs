/*
 * Runs one quote-request subscription against the trade server. Subscribe attaches to the
 * transactional InterestHandler and sends a FIX message of type "R" built from the request. It
 * then starts a one-second timer that counts the expiration interval down to zero. Incoming FIX
 * messages carrying this request's QuoteReqId are parsed: type "S" is raised as
 * QuoteAcceptedUpdate and type "b" as QuoteRejectedUpdate. The timer raises
 * SubscriptionExpirationInterval every second and SubscriptionExpired at zero. _status and
 * _expirationInterval are shared between callers and the timer thread; only the timer callback
 * takes the lock.
 */
using System;
using System.Globalization;
using System.Threading;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Messaging;

namespace CALRIRIX.Business.RetailServiceProvider
{
    public class RetailServiceProviderQuoteSubscription : IRetailServiceProviderQuoteSubscription
    {
        private readonly IRetailServiceProviderQuoteRequest _retailServiceProviderQuoteRequest;
        /// <summary>
        /// _subscriptionExpirationTimeSpan is the starting countdown and never changes.
        /// _expirationInterval is the live remaining time: Subscribe reloads it and each timer tick
        /// lowers it.
        /// </summary>
        private readonly TimeSpan _subscriptionExpirationTimeSpan;
        private TimeSpan _expirationInterval;
        private RetailServiceProviderQuoteSubscriptionStatus _status;
        private readonly InterestHandler _interestHandler;
        private Timer _subscriptionExpirationTimer;
        private bool _disposed;

        public event EventHandler<RetailServiceProviderAcceptedQuoteUpdateEventArgs> QuoteAcceptedUpdate;
        public event EventHandler<RetailServiceProviderRejectedQuoteUpdateEventArgs> QuoteRejectedUpdate;
        public event EventHandler<RetailServiceProviderSubscriptionExpirationIntervalEventArgs> SubscriptionExpirationInterval;
        public event EventHandler<RetailServiceProviderSubscriptionExpiredEventArgs> SubscriptionExpired;

        /// <summary>
        /// A new instance on each read, with a null request and a zero span. Subscribe on it only
        /// sets the status to Subscribed; it returns before attaching, sending or starting the
        /// timer, so it never raises any event.
        /// </summary>
        public static IRetailServiceProviderQuoteSubscription Empty
        {
            get { return new RetailServiceProviderQuoteSubscription(null, TimeSpan.Zero); }
        }

        public RetailServiceProviderQuoteSubscriptionStatus Status
        {
            get { return _status; }
        }

        public TimeSpan ExpirationInterval
        {
            get { return _expirationInterval; }
        }

        private void OnQuoteAcceptedUpdate(RetailServiceProviderAcceptedQuoteUpdateEventArgs e)
        {
            EventHandler<RetailServiceProviderAcceptedQuoteUpdateEventArgs> handler = QuoteAcceptedUpdate;
            if (handler != null) handler(this, e);
        }

        private void OnQuoteRejectedUpdate(RetailServiceProviderRejectedQuoteUpdateEventArgs e)
        {
            EventHandler<RetailServiceProviderRejectedQuoteUpdateEventArgs> handler = QuoteRejectedUpdate;
            if (handler != null) handler(this, e);
        }

        private void OnSubscriptionExpirationInterval(RetailServiceProviderSubscriptionExpirationIntervalEventArgs e)
        {
            EventHandler<RetailServiceProviderSubscriptionExpirationIntervalEventArgs> handler = SubscriptionExpirationInterval;
            if (handler != null) handler(this, e);
        }

        private void OnSubscriptionExpired(RetailServiceProviderSubscriptionExpiredEventArgs e)
        {
            EventHandler<RetailServiceProviderSubscriptionExpiredEventArgs> handler = SubscriptionExpired;
            if (handler != null) handler(this, e);
        }
        /// <summary>
        /// Serialises timer callbacks so that the decrement and the expiry step are not
        /// interleaved.
        /// </summary>
        private readonly object _subscriptionExpirationLock = new object();
        internal RetailServiceProviderQuoteSubscription(IRetailServiceProviderQuoteRequest retailServiceProviderQuoteRequest, TimeSpan subscriptionExpirationTimeSpan)
        {
            _retailServiceProviderQuoteRequest = retailServiceProviderQuoteRequest;
            _subscriptionExpirationTimeSpan = subscriptionExpirationTimeSpan;

            // The update handler is attached only in Subscribe and detached on Unsubscribe or
            // expiry, so replies are processed only while subscribed.
            _interestHandler = new InterestHandler(InterestGroup.Transactional);
            _status = RetailServiceProviderQuoteSubscriptionStatus.Unsubscribed;
        }

        /// <summary>
        /// The finalizer passes false, so it does not touch the timer; it only marks the object
        /// disposed.
        /// </summary>
        ~RetailServiceProviderQuoteSubscription()
        {
            Dispose(false);
        }

        /// <summary>
        /// Runs on a thread-pool thread, first at once and then every second. The status is checked
        /// before the lock for a cheap exit and again inside it, because Unsubscribe can change it
        /// meanwhile. With 15 s the ticks report 15, 14, ... 1, and the tick about 15 s after
        /// Subscribe expires the subscription.
        /// </summary>
        private void SubscriptionExpirationTimerCallback(object state)
        {
            if (_status == RetailServiceProviderQuoteSubscriptionStatus.Unsubscribed)
                return;

            lock (_subscriptionExpirationLock)
            {
                if (_status == RetailServiceProviderQuoteSubscriptionStatus.Unsubscribed)
                    return;

                if (_expirationInterval.TotalSeconds > 0.0)
                {
                    // The event reports the value before the one-second decrement, so the first
                    // tick reports the full span.
                    TimeSpan expirationInterval = _expirationInterval;
                    _expirationInterval = expirationInterval.Subtract(TimeSpan.FromSeconds(1.0));
                    OnSubscriptionExpirationInterval(new RetailServiceProviderSubscriptionExpirationIntervalEventArgs(expirationInterval));
                }
                else if (_expirationInterval.TotalSeconds <= 0.0)
                {
                    // On expiry the timer is parked with Change(-1, -1) rather than disposed, so a
                    // later Subscribe can restart the same timer through Change.
                    _status = RetailServiceProviderQuoteSubscriptionStatus.Unsubscribed;
                    _interestHandler.UpdateEvent -= InterestHandlerOnUpdateEvent;
                    if (_subscriptionExpirationTimer != null)
                        _subscriptionExpirationTimer.Change(-1, -1);
                    OnSubscriptionExpired(new RetailServiceProviderSubscriptionExpiredEventArgs());
                }
            }
        }

        /// <summary>
        /// Called by the InterestHandler for each transactional update. Non-FIX messages, messages
        /// without MsgType and messages for other quote requests return early. The request is never
        /// null here, because Subscribe attaches this handler only after its null check.
        /// </summary>
        private void InterestHandlerOnUpdateEvent(IL2Message l2Message)
        {
            FixMessage fixMessage = l2Message as FixMessage;
            if (fixMessage == null) return;

            string msgType = string.Empty;
            if (!fixMessage.TryGet(FixTag.MsgType, out msgType))
                return;

            string quoteReqId;
            if (!fixMessage.TryGet(FixTag.QuoteReqId, out quoteReqId) || quoteReqId != _retailServiceProviderQuoteRequest.QuoteRequestId)
                return;

            try
            {
                switch (msgType)
                {
                    case "S":
                        RetailServiceProviderAcceptedQuote retailServiceProviderAcceptedQuote = RetailServiceProviderQuoteParser.ParseAcceptedRetailServiceProviderQuote(fixMessage.Entries);
                        // The trade direction is copied from the original request onto the parsed
                        // accepted quote before it is raised.
                        retailServiceProviderAcceptedQuote.Direction = _retailServiceProviderQuoteRequest.Direction;
                        // Subscriber exceptions are logged here and not passed back into the
                        // InterestHandler. The outer catch handles only
                        // RetailServiceProviderQuoteException from the parsers; any other
                        // exception propagates.
                        try
                        {
                            OnQuoteAcceptedUpdate(new RetailServiceProviderAcceptedQuoteUpdateEventArgs(retailServiceProviderAcceptedQuote));
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError("Retail Service Provider - Event Handler for Accepted Quote failed.", ex);
                        }
                        break;
                    case "b":
                        RetailServiceProviderRejectedQuote retailServiceProviderRejectedQuote = RetailServiceProviderQuoteParser.ParseRejectedRetailServiceProviderQuote(fixMessage.Entries);
                        try
                        {
                            OnQuoteRejectedUpdate(new RetailServiceProviderRejectedQuoteUpdateEventArgs(retailServiceProviderRejectedQuote));
                        }
                        catch (Exception ex)
                        {
                            Logger.LogError("Retail Service Provider - Event Handler for Rejected Quote failed.", ex);
                        }
                        break;
                }
            }
            catch (RetailServiceProviderQuoteException ex)
            {
                Logger.LogError("Retail Service Provider - Failed to parse Retail Service Provider Quote.", ex);
            }
        }

        /// <summary>
        /// Builds the outgoing quote request. Header fields identify the gateway, the target, the
        /// sender user, the client and the site type. The instrument, side, quantity, times,
        /// settlement date, request type, country and currency go into one NoRelatedSym group
        /// entry.
        /// </summary>
        private static FixMessage GetFixMessage(IRetailServiceProviderQuoteRequest retailServiceProviderQuoteRequest)
        {
            // Buy maps to "1"; every other direction maps to "2".
            string direction = retailServiceProviderQuoteRequest.Direction == TradeDirection.Buy ? "1" : "2";
            // "F0" with the invariant culture writes the volume as a whole number with no
            // separators, for example 1500.6m becomes "1501".
            string volume = retailServiceProviderQuoteRequest.Volume.ToString("F0", CultureInfo.InvariantCulture);

            FixMessage fixMessage = new FixMessage();
            fixMessage.Set(FixTag.DeliverToCompID, "GATEWAY");
            fixMessage.Set(FixTag.MsgType, "R");
            // Account is set only when an identifier is given; otherwise the tag is left out.
            if (!string.IsNullOrEmpty(retailServiceProviderQuoteRequest.Identifier))
            {
                fixMessage.Set(FixTag.Account, retailServiceProviderQuoteRequest.Identifier);
            }
            fixMessage.Set(FixTag.QuoteReqId, retailServiceProviderQuoteRequest.QuoteRequestId);
            fixMessage.Set(FixTag.TargetCompID, "RSP");
            fixMessage.Set(FixTag.SenderCompID, retailServiceProviderQuoteRequest.UserName);
            fixMessage.Set(FixTag.ClientID, retailServiceProviderQuoteRequest.L2UserName);
            fixMessage.Set(FixTag.NCRSPSiteType, retailServiceProviderQuoteRequest.SiteType);

            FixComplexEntry relatedSymEntry = new FixComplexEntry(FixTag.NoRelatedSym);
            FixSimpleEntrySortedDictionary fixEntry = new FixSimpleEntrySortedDictionary();

            fixEntry.Set(FixTag.Symbol, retailServiceProviderQuoteRequest.Symbol);
            fixEntry.Set(FixTag.SecurityID, retailServiceProviderQuoteRequest.SecurityId);
            fixEntry.Set(FixTag.SecurityIDSource, retailServiceProviderQuoteRequest.SecurityIdSource);
            fixEntry.Set(FixTag.SecurityExchange, retailServiceProviderQuoteRequest.SecurityExchange);

            fixEntry.Set(FixTag.Side, direction);
            fixEntry.Set(FixTag.OrderQty, volume);

            // TransactTime and SendingTime each read DateTime.UtcNow on their own, so they can
            // differ slightly.
            fixEntry.Set(FixTag.TransactTime, FixValueConvert.From(DateTime.UtcNow));
            
            string settlementDateString = GetSettlementDate();
            fixEntry.Set(FixTag.SettlDate, settlementDateString);

            fixEntry.Set(FixTag.QuoteRequestType, "1");
            fixEntry.Set(FixTag.CountryOfIssue, retailServiceProviderQuoteRequest.Country);
            fixEntry.Set(FixTag.Currency, retailServiceProviderQuoteRequest.Currency);
            fixEntry.Set(FixTag.SendingTime, FixValueConvert.From(DateTime.UtcNow));

            relatedSymEntry.Add(fixEntry);
            fixMessage.Set(relatedSymEntry);

            return fixMessage;
        }

        /// <summary>
        /// Starts from the local date plus three calendar days, then moves forward one day at a
        /// time past Saturdays, Sundays and IsHoliday dates. For example, on a Wednesday the start
        /// lands on Saturday and moves to Monday, unless that Monday is listed as a holiday. The
        /// result is formatted as yyyyMMdd.
        /// </summary>
        private static string GetSettlementDate()
        {
            DateTime settlementDate = DateTime.Today;
            settlementDate += TimeSpan.FromDays(3.0);
            while (settlementDate.DayOfWeek == DayOfWeek.Saturday || settlementDate.DayOfWeek == DayOfWeek.Sunday || IsHoliday(settlementDate))
            {
                settlementDate += TimeSpan.FromDays(1.0);
            }

            return settlementDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Checks a fixed table of year, month and day combinations. Any date in a year not listed
        /// returns false, so for such years only weekends are skipped.
        /// </summary>
        private static bool IsHoliday(DateTime settlementDate)
        {
            if (settlementDate.Year == 2008)
                if (settlementDate.Month == 12)
                {
                    if (settlementDate.Day == 25 || settlementDate.Day == 26) return true;
                }


            if (settlementDate.Year == 2009)
            {
                if (settlementDate.Month == 1)
                {
                    if (settlementDate.Day == 1) return true;
                }
                if (settlementDate.Month == 4)
                {
                    if (settlementDate.Day == 10 || settlementDate.Day == 13) return true;
                }
                if (settlementDate.Month == 5)
                {
                    if (settlementDate.Day == 4 || settlementDate.Day == 25) return true;
                }
                if (settlementDate.Month == 8)
                {
                    if (settlementDate.Day == 31) return true;
                }
                if (settlementDate.Month == 12)
                {
                    if (settlementDate.Day == 25 || settlementDate.Day == 28) return true;
                }
            }

            if (settlementDate.Year == 2010)
            {
                if (settlementDate.Month == 1)
                {
                    if (settlementDate.Day == 1) return true;
                }
                if (settlementDate.Month == 4)
                {
                    if (settlementDate.Day == 2 || settlementDate.Day == 5) return true;
                }
                if (settlementDate.Month == 5)
                {
                    if (settlementDate.Day == 3 || settlementDate.Day == 31) return true;
                }
                if (settlementDate.Month == 8)
                {
                    if (settlementDate.Day == 30) return true;
                }
                if (settlementDate.Month == 12)
                {
                    if (settlementDate.Day == 27 || settlementDate.Day == 28) return true;
                }
            }

            if (settlementDate.Year == 2011)
            {
                if (settlementDate.Month == 1)
                {
                    if (settlementDate.Day == 3) return true;
                }
                if (settlementDate.Month == 4)
                {
                    if (settlementDate.Day == 22 || settlementDate.Day == 25 || settlementDate.Day == 29) return true;
                }
                if (settlementDate.Month == 5)
                {
                    if (settlementDate.Day == 2 || settlementDate.Day == 30) return true;
                }
                if (settlementDate.Month == 8)
                {
                    if (settlementDate.Day == 29) return true;
                }
                if (settlementDate.Month == 12)
                {
                    if (settlementDate.Day == 26 || settlementDate.Day == 27) return true;
                }
            }

            if (settlementDate.Year == 2012)
            {
                if (settlementDate.Month == 1)
                {
                    if (settlementDate.Day == 2) return true;
                }
                if (settlementDate.Month == 4)
                {
                    if (settlementDate.Day == 6 || settlementDate.Day == 9) return true;
                }
                if (settlementDate.Month == 5)
                {
                    if (settlementDate.Day == 7) return true;
                }
                if (settlementDate.Month == 6)
                {
                    if (settlementDate.Day == 4 || settlementDate.Day == 5) return true;
                }
                if (settlementDate.Month == 8)
                {
                    if (settlementDate.Day == 27) return true;
                }
                if (settlementDate.Month == 12)
                {
                    if (settlementDate.Day == 25 || settlementDate.Day == 26) return true;
                }
            }

            if (settlementDate.Year == 2013)
            {
                if (settlementDate.Month == 1)
                {
                    if (settlementDate.Day == 1) return true;
                }
                if (settlementDate.Month == 3)
                {
                    if (settlementDate.Day == 29) return true;
                }
                if (settlementDate.Month == 4)
                {
                    if (settlementDate.Day == 1) return true;
                }
                if (settlementDate.Month == 5)
                {
                    if (settlementDate.Day == 6 || settlementDate.Day == 27) return true;
                }
                if (settlementDate.Month == 8)
                {
                    if (settlementDate.Day == 26) return true;
                }
                if (settlementDate.Month == 12)
                {
                    if (settlementDate.Day == 25 || settlementDate.Day == 26) return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Throws once disposed, and does nothing if already subscribed. The status is set before
        /// the null-request check, so Empty also reports Subscribed. The handler is attached before
        /// the message is sent, so an early reply is not missed. The countdown is reset before the
        /// timer starts with zero delay.
        /// </summary>
        public void Subscribe()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().AssemblyQualifiedName);

            if (_status == RetailServiceProviderQuoteSubscriptionStatus.Subscribed)
                return;
            _status = RetailServiceProviderQuoteSubscriptionStatus.Subscribed;
            if (_retailServiceProviderQuoteRequest == null)
                return;

            _interestHandler.UpdateEvent += InterestHandlerOnUpdateEvent;

            FixMessage fixMessage = GetFixMessage(_retailServiceProviderQuoteRequest);
            string fixMessageString = fixMessage.ToString();
            // The serialised FIX text is sent on the transactional interest group to the trade
            // server named by AccountManager.
            SecomConnection.Instance.SendMessage(fixMessageString, InterestGroupName.Transactional, AccountManager.Instance.TradeServerName);
            _expirationInterval = _subscriptionExpirationTimeSpan;
            // After expiry the timer still exists and is restarted with Change; after Unsubscribe
            // it was disposed and set to null, so a new one is created.
            if (_subscriptionExpirationTimer == null)
                _subscriptionExpirationTimer = new Timer(SubscriptionExpirationTimerCallback, null, TimeSpan.FromSeconds(0.0), TimeSpan.FromSeconds(1.0));
            else
                _subscriptionExpirationTimer.Change(TimeSpan.FromSeconds(0.0), TimeSpan.FromSeconds(1.0));
        }

        /// <summary>
        /// Throws once disposed, and returns early if already unsubscribed. Unlike expiry, this
        /// disposes the timer and clears the field, so the next Subscribe creates a new one.
        /// </summary>
        public void Unsubscribe()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().AssemblyQualifiedName);

            if (_status == RetailServiceProviderQuoteSubscriptionStatus.Unsubscribed)
                return;

            _status = RetailServiceProviderQuoteSubscriptionStatus.Unsubscribed;
            _interestHandler.UpdateEvent -= InterestHandlerOnUpdateEvent;

            if (_subscriptionExpirationTimer == null)
                return;
            _subscriptionExpirationTimer.Dispose();
            _subscriptionExpirationTimer = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Standard dispose pattern: the timer is released only when called from Dispose(), not
        /// from the finalizer. The status and the InterestHandler attachment are left as they are.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                if (_subscriptionExpirationTimer != null)
                {
                    _subscriptionExpirationTimer.Dispose();
                    _subscriptionExpirationTimer = null;
                }
            }
            // Once set, Subscribe and Unsubscribe throw ObjectDisposedException and further
            // Dispose calls return at once.
            _disposed = true;
        }
    }
}
