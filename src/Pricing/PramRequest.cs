using System;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.Pricing.Pram;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fid;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Messaging;

namespace CALRIRIX.Business.Pricing
{
    /// <summary>
    /// One price subscription of a symbol, run through the PRAM server: Subscribe registers it;
    /// the PRAM reply (MarketDataRequest) names the price pusher and the feed's interest group;
    /// the request then listens to that group for updates (OnUpdate) and asks for a snapshot
    /// (RequestSnapshot), whose arrival (SnapshotResponse) makes the subscription Successful. A
    /// reject makes it Failed with the server's text.
    /// </summary>
    public abstract class PramRequest : IDisposable
    {
        protected readonly IPramServer _pramServer;
        private readonly IInterestHandlerFactory _interestHandlerFactory;
        private readonly object _sync = new object();
        private readonly string _symbol;
        private readonly string _symbolSfx;
        private IInterestHandler _feed;
        private string _interestGroup;
        private string _workingSymbol;
        private ISubscriptionDetails _subscriptionState = SubscriptionDetails.InProgress;
        private bool _subscribed;
        private bool _disposed;

        protected PramRequest(string symbol, string symbolSfx)
            : this(symbol, symbolSfx, PramServer.Instance, null)
        {
        }

        protected PramRequest(string symbol, string symbolSfx, IPramServer pramServer, IInterestHandlerFactory interestHandlerFactory)
        {
            _symbol = symbol;
            _symbolSfx = symbolSfx;
            _workingSymbol = symbol;
            _pramServer = pramServer;
            _interestHandlerFactory = interestHandlerFactory;
        }

        #region Properties

        public string Symbol
        {
            get { return _symbol; }
        }

        public string SymbolSfx
        {
            get { return _symbolSfx; }
        }

        /// <summary>
        /// The symbol the price pusher knows the instrument by (PRAM may map it); Symbol until then.
        /// </summary>
        public string WorkingSymbol
        {
            get { return _workingSymbol; }
            set { _workingSymbol = string.IsNullOrEmpty(value) ? _symbol : value; }
        }

        /// <summary>
        /// Set by the PRAM server for each (re)subscription; empty while not subscribed.
        /// </summary>
        public string MarketDataRequestID { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// The price pusher (gateway) that serves this symbol, from the PRAM reply.
        /// </summary>
        public string PricePusher { get; protected set; }

        /// <summary>
        /// Whether the data feed override is on, from the PRAM reply.
        /// </summary>
        public bool Override { get; protected set; }

        /// <summary>
        /// The interest group the feed's updates arrive on; setting it moves the listener there.
        /// </summary>
        public string InterestGroup
        {
            get { return _interestGroup; }
            protected set
            {
                lock (_sync)
                {
                    if (_interestGroup == value && _feed != null)
                        return;

                    _interestGroup = value;
                    ReleaseFeed();

                    if (!_disposed && !string.IsNullOrEmpty(value))
                    {
                        _feed = _interestHandlerFactory != null
                            ? _interestHandlerFactory.CreateInterestHandler(value)
                            : new InterestHandler(new global::CALRIRIX.Business.InterestGroup(value, InterestGroupType.Default, typeof(FidMessage)));
                        _feed.UpdateEvent += Feed_UpdateEvent;
                    }
                }
            }
        }

        public ISubscriptionDetails SubscriptionState
        {
            get { return _subscriptionState; }
        }

        /// <summary>
        /// PricingRole sent to PRAM: "1" level 1, "0" level 2.
        /// </summary>
        internal abstract string RequestType { get; }

        #endregion

        #region Subscription

        public void Subscribe()
        {
            lock (_sync)
            {
                if (_disposed)
                    return;
                _subscribed = true;
            }

            _pramServer.Subscribe(this);
        }

        public void Unsubscribe()
        {
            privateUnsubscribe(string.Empty);
        }

        /// <summary>
        /// Cancels the PRAM subscription and stops listening to the feed.
        /// </summary>
        protected virtual void privateUnsubscribe(string strMessage)
        {
            lock (_sync)
            {
                if (!_subscribed)
                    return;
                _subscribed = false;
                ReleaseFeed();
                _interestGroup = null;
            }

            _pramServer.Unsubscribe(this);
        }

        internal void ForceSubscriptionState(ISubscriptionDetails details)
        {
            _subscriptionState = details;
        }

        /// <summary>
        /// PRAM accepted the subscription: take the feed details and ask for the snapshot.
        /// </summary>
        internal void MarketDataRequest(FixMessage msg)
        {
            try
            {
                ParsePramResponse(msg);
                RequestSnapshot();
            }
            catch (Exception ex)
            {
                Logger.LogError("PramRequest - cannot process PRAM reply for " + _symbol, ex);
            }
        }

        /// <summary>
        /// PRAM refused the subscription; listeners get the server's text.
        /// </summary>
        internal void MarketDataRequestReject(FixMessage msg)
        {
            msg.TryGet(FixTag.Text, out var text);
            _subscriptionState = new SubscriptionDetails(SubscriptionStatus.Failed, text);
            FireUpdateNotification(_subscriptionState);
        }

        /// <summary>
        /// PRAM changed its routing: a change that names this request's symbol moves the request
        /// to the new feed by subscribing again.
        /// </summary>
        internal void PramUpdate(FixMessage msg)
        {
            if (!Concerns(msg))
                return;

            lock (_sync)
            {
                if (!_subscribed || _disposed)
                    return;
            }

            _pramServer.Subscribe(this);
        }

        private bool Concerns(FixMessage msg)
        {
            if (msg.TryGet(FixTag.Symbol, out var symbol))
                return symbol == _symbol || symbol == _workingSymbol;

            FixComplexEntry related = null;
            if (msg.TryGetComplexEntry(FixTag.NoRelatedSym, ref related) && related != null)
            {
                foreach (var entry in related.Entries)
                    if (entry.TryGet(FixTag.Symbol, out symbol) && (symbol == _symbol || symbol == _workingSymbol))
                        return true;
                return false;
            }

            return false;
        }

        /// <summary>
        /// The snapshot has been applied: the subscription is live.
        /// </summary>
        protected void SnapshotResponse()
        {
            _subscriptionState = SubscriptionDetails.Successful;
            FireUpdateNotification(_subscriptionState);
        }

        private void Feed_UpdateEvent(IL2Message args)
        {
            var msg = args as FidMessage;
            if (msg == null)
                return;

            // A feed group may carry several symbols: take what is addressed to this request.
            if (msg.TryGet(FidTag.MDReqID, out var requestId))
            {
                if (requestId != MarketDataRequestID)
                    return;
            }
            else if (msg.TryGet(FidTag.Epic, out var epic) && epic != _workingSymbol && epic != _symbol)
            {
                return;
            }

            try
            {
                OnUpdate(msg);
            }
            catch (Exception ex)
            {
                Logger.LogError("PramRequest - cannot apply update for " + _symbol, ex);
            }
        }

        private void ReleaseFeed()
        {
            if (_feed != null)
            {
                _feed.UpdateEvent -= Feed_UpdateEvent;
                _feed.Dispose();
                _feed = null;
            }
        }

        #endregion

        #region Abstract

        /// <summary>
        /// Asks the price pusher for the snapshot (called after the PRAM reply).
        /// </summary>
        protected abstract void RequestSnapshot();

        /// <summary>
        /// Applies an update from the feed.
        /// </summary>
        protected abstract void OnUpdate(FidMessage msg);

        /// <summary>
        /// Reads pusher, interest group, override and working symbol from the PRAM reply.
        /// </summary>
        protected abstract void ParsePramResponse(FixMessage msg);

        protected abstract void FireUpdateNotification(ISubscriptionDetails type);

        #endregion

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            privateUnsubscribe(string.Empty);

            lock (_sync)
            {
                _disposed = true;
                ReleaseFeed();
            }
        }

        #endregion
    }
}
