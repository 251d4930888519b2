/*
 * Tracks one account's streaming figures after the first snapshot. Subscribe registers interest in
 * the account's group with the shared connection and at once raises an update carrying the
 * snapshot. Each matching level-one message after that replaces the stored figures and raises
 * another update, until Unsubscribe removes the interest. Status and figures each have their own
 * lock, and incoming messages check the status before touching the figures, so updates stop once
 * unsubscribed.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fid;
using CALRIRIX.Messaging;

namespace CALRIRIX.Business.AccountStreamingFigures
{
    /// <summary>
    /// Represents the subscription to streaming figures data for an account.
    /// </summary>
    public class StreamingFiguresSubscription: IStreamingFiguresSubscription
    {
        #region Private member variables
        private readonly object _streamingFiguresLock = new object();
        private readonly object _subscriptionStatusLock = new object();

        // Constants
        private const string AccountGroupPrefix = "ACC";
        private const string L1MessageType = "lev1";

        private readonly string _account;
        private readonly string _requestId;

        private IStreamingFigures _streamingFigures;
        private StreamingFiguresSubscriptionStatus _subscriptionStatus;
        #endregion

        #region Public events
        public event EventHandler<StreamingFiguresUpdateEventArgs> StreamingFiguresUpdate;
        private void OnStreamingFiguresUpdate(StreamingFiguresUpdateEventArgs e)
        {
            if (StreamingFiguresUpdate == null)
                return;

            StreamingFiguresUpdate(this, e);
        }
        #endregion

        #region Construction
        /// <summary>
        /// Gets invoked from StreamingFiguresService.
        /// </summary>
        internal StreamingFiguresSubscription(string account, IStreamingFigures streamingFiguresSnapshot)
        {
            _account = account;
            _streamingFigures = streamingFiguresSnapshot;
            _subscriptionStatus = StreamingFiguresSubscriptionStatus.Unsubscribed;
            // For account "12345" the id is "ACC.12345"; it names the connection interest and must
            // equal the group id of incoming messages.
            _requestId = string.Format("{0}.{1}", AccountGroupPrefix, account);
        }

        /// <summary>
        /// A shared placeholder with an empty account, so Subscribe and Unsubscribe on it return
        /// without touching the connection.
        /// </summary>
        public static readonly IStreamingFiguresSubscription Empty = new StreamingFiguresSubscription(string.Empty, default(StreamingFigures));
        #endregion

        #region Subscribing
        public void Subscribe()
        {
            lock (_subscriptionStatusLock)
            {
                // This can happen since we're returning an *empty* StreamingFiguresSubscription in case the account is null.
                if (string.IsNullOrEmpty(_account))
                    return;

                // A second Subscribe while subscribed returns here, without adding interest or
                // raising the first update again.
                if (_subscriptionStatus == StreamingFiguresSubscriptionStatus.Subscribed)
                    return;

                SecomConnection.Instance.AddInterest(_requestId, AccountGroupPrefix, SecomConnectionOnDataMessage);
                _subscriptionStatus = StreamingFiguresSubscriptionStatus.Subscribed;
            }

            lock (_streamingFiguresLock)
            {
                // The current figures are raised straight away, so handlers start from the
                // snapshot instead of waiting for the first message.
                OnStreamingFiguresUpdate(new StreamingFiguresUpdateEventArgs(_account, _streamingFigures));
            }
        }

        public void Unsubscribe()
        {
            lock (_subscriptionStatusLock)
            {
                // This can happen since we're returning an *empty* StreamingFiguresSubscription in case the account is null.
                if (string.IsNullOrEmpty(_account))
                    return;

                if (_subscriptionStatus == StreamingFiguresSubscriptionStatus.Unsubscribed)
                    return;

                SecomConnection.Instance.RemoveInterest(_requestId, SecomConnectionOnDataMessage);
                _subscriptionStatus = StreamingFiguresSubscriptionStatus.Unsubscribed;
            }
        }
        #endregion

        #region Event handling
        /// <summary>
        /// Every message on the registered interest is parsed into a FidMessage first; only type
        /// "lev1" for this request id is used, and the rest are ignored.
        /// </summary>
        private void SecomConnectionOnDataMessage(String strMsgText, String strGroupId, Int32 dwMsgRefNum, String fromUser)
        {
            var fidMessage = new FidMessage(strMsgText);

            string messageType;
            if (fidMessage.TryGet(FidTag.eMessage_Type, out messageType) && messageType == L1MessageType && strGroupId == _requestId)
            {
                // Parsing happens before any lock is taken, so a slow parse does not hold up
                // Subscribe or Unsubscribe.
                var newStreamingFigures = StreamingFiguresParser.Parse(fidMessage);

                lock (_subscriptionStatusLock)
                {
                    // Check subscription status
                    if (_subscriptionStatus == StreamingFiguresSubscriptionStatus.Unsubscribed)
                        return;

                    // The event is raised while both locks are held, so handlers run under them
                    // and updates reach handlers one at a time.
                    lock (_streamingFiguresLock)
                    {
                        // Update member variable
                        _streamingFigures = newStreamingFigures;

                        // Raise event
                        OnStreamingFiguresUpdate(new StreamingFiguresUpdateEventArgs(_account, _streamingFigures));
                    }
                }
            }
        }
        #endregion
    }
}
