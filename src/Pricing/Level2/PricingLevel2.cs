/*
 * Manages one level-2 market-data subscription for a symbol and suffix and keeps the book in a
 * PriceDataL2_Updater. Updates arrive through OnUpdate and the snapshot through
 * SnapshotResponse_UpdateEvent. Both run under _snapshotLock, so updates received before the
 * snapshot are queued and applied after it, in arrival order. A one-shot 10-second timer marks the
 * subscription as timed out if no snapshot has been processed by then. After that, snapshots and
 * pre-snapshot updates are ignored. Whenever applying messages reports a change, UpdateEvent is
 * raised with the current subscription state.
 */
namespace CALRIRIX.Business.Pricing.Level2
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    using CALRIRIX.Business.Pricing.Common;
    using CALRIRIX.Business.Pricing.Pram;
    using CALRIRIX.GeneralFunctionLibrary;
    using CALRIRIX.GeneralFunctionLibrary.Delegates;
    using CALRIRIX.GeneralFunctionLibrary.Fid;
    using CALRIRIX.GeneralFunctionLibrary.Fix;
    using CALRIRIX.GeneralFunctionLibrary.Logger;
    using CALRIRIX.Messaging.RemoteLogging;

    internal class PricingLevel2 : PramRequest
    {
        /// <summary>
        /// Set only by the timer when no snapshot was processed in time. Nothing here clears it, so
        /// once set, this instance stops accepting snapshots and queuing updates.
        /// </summary>
        private volatile bool _hasSnapshotTimedout;
        private readonly Timer _snapshotTimeoutTimer;
        private volatile bool _isSnapshotMessageProccessed;
        /// <summary>
        /// Holds updates received before the snapshot. It is created lazily by
        /// PendingUpdateMessages and drained only while _snapshotLock is held.
        /// </summary>
        private volatile Queue<FidMessage> _pendingUpdateMessages;
        private readonly object _snapshotLock = new object();
        private readonly object _pendingUpdateMessagesLock = new object();

        private PriceDataL2_Updater _PricingL2 = new PriceDataL2_Updater();
        private InterestHandler _Snapshot = new InterestHandler(global::CALRIRIX.Business.InterestGroup.PricingSnapshotResponse);
        private InterestHandler _Transactional = new InterestHandler(global::CALRIRIX.Business.InterestGroup.Transactional);

        /// <summary>
        /// Double-checked lazy creation. The backing field is volatile, so a thread that skips the
        /// lock still sees a fully built queue.
        /// </summary>
        private Queue<FidMessage> PendingUpdateMessages
        {
            get
            {
                if (_pendingUpdateMessages == null)
                {
                    lock (_pendingUpdateMessagesLock)
                    {
                        if (_pendingUpdateMessages == null)
                        {
                            _pendingUpdateMessages = new Queue<FidMessage>();
                        }
                    }
                }
                return _pendingUpdateMessages;
            }
        }

        public event SingleParamDelegate<ISubscriptionDetails> UpdateEvent;

        private bool _disposed = false;

        //------------------------------------------------------------------------------ 
        public PricingLevel2(string strSymbol, string strSymbolSfx)
            : base(strSymbol, strSymbolSfx)
        {
            // Fires once after 10000 ms, since the period is Timeout.Infinite. Taking
            // _snapshotLock keeps the check from interleaving with snapshot processing. The timer
            // disposes itself whether or not it logged.
            _snapshotTimeoutTimer = new Timer(obj =>
                {
                    lock (_snapshotLock)
                    {
                        if (!_isSnapshotMessageProccessed)
                        {
                            _hasSnapshotTimedout = true;
                            var message = string.Format(
                                "It is likely that waiting for the snapshot has timedout. Symbol = '{0}', SymbolSfx = '{1}', Timeout = '{2} ms'",
                                strSymbol, strSymbolSfx, 10000);

                            Logger.LogDebug(message);
                            RemoteLogger.Instance.Log(AccountManager.Instance.Account, message, MessageType.DEBUG, this.GetType(), null);
                        }
                        _snapshotTimeoutTimer.Dispose();
                    }
                }, null, 10000, Timeout.Infinite);

            // Only the snapshot interest handler is hooked here. Ordinary updates come in through
            // the OnUpdate override instead.
            _Snapshot.UpdateEvent += new InterestHandler.OnUpdate(SnapshotResponse_UpdateEvent);
        }
        //------------------------------------------------------------------------------ 
        protected override void RequestSnapshot()
        {
            // No request is sent while PricePusher is null or empty. ParsePramResponse sets it
            // from the feed pusher tag.
            if (!string.IsNullOrEmpty(PricePusher))
            {
                PramServer.Instance.AddPricingGatewayRequest(PricePusher, "1", this);
            }
        }
        //------------------------------------------------------------------------------
        private void SnapshotResponse_UpdateEvent(IL2Message l2Message)
        {
            // A cheap unlocked check first. The flag is read again under the lock because the
            // timer may set it in between.
            if (_hasSnapshotTimedout) return;

            lock (_snapshotLock)
            {
                if (_hasSnapshotTimedout) return;

                // Verify we have a L2 Message
                FidMessage msg = l2Message as FidMessage;
                if (msg == null)
                {
                    return;
                }


                // Verify this message is for the current RIC we subscribed for.
                if (msg.TryGet(FidTag.MDReqID, out string requestID))
                {
                    // A message carrying another request id, or no id at all, belongs to a
                    // different subscription and is dropped.
                    if (requestID != MarketDataRequestID)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }

                // Verify this message is a snapshot message and not an update.
                if (msg.TryGet(FidTag.MsgType, out string type))
                {
                    // Only a message of type srsp is treated as the snapshot. Any other type is
                    // ignored here.
                    if (type.Equals("srsp"))
                    {
                        // The order matters. The snapshot is applied and the processed flag set
                        // before the queue is drained, so pending updates land on top of the
                        // snapshot, and any OnUpdate waiting on the lock afterwards applies its
                        // message directly.
                        L2Updater.ProcessSnapshot(msg);
                        _isSnapshotMessageProccessed = true;
                        SnapshotResponse();
                        bool updateProcessed = ProcessPendingUpdates();
                        // Draining the queue raises at most one notification for the whole batch.
                        if (updateProcessed) FireUpdateNotification(SubscriptionState);
                    }
                    else
                        return;
                }
            }
        }
        //------------------------------------------------------------------------------
        private bool ProcessPendingUpdates()
        {
            if (PendingUpdateMessages.Count > 0)
            {
                bool updateProcessed = false;

                while (PendingUpdateMessages.Count > 0)
                {
                    FidMessage msg = PendingUpdateMessages.Dequeue();
                    // Uses |= rather than ||, so every queued message is applied even after an
                    // earlier one reported a change. For example, results false, true, false give
                    // true, with all three applied.
                    updateProcessed |= L2Updater.Update(msg);
                }

                return updateProcessed;
            }
            else
                return false;
        }
        //------------------------------------------------------------------------------
        internal override string RequestType
        {
            get { return "0"; }
        }
        //------------------------------------------------------------------------------
        protected override void OnUpdate(FidMessage msg)
        {
            // Uses the same lock as the snapshot handler, so an update cannot slip in between
            // applying the snapshot and setting the processed flag.
            lock (_snapshotLock)
            {
                if (_isSnapshotMessageProccessed)
                {
                    bool update = L2Updater.Update(msg);
                    if (update) FireUpdateNotification(SubscriptionState);
                }
                else if (!_hasSnapshotTimedout)
                {
                    // Before the snapshot, updates are only queued. After a timeout with no
                    // snapshot, they are dropped.
                    PendingUpdateMessages.Enqueue(msg);
                }
            }
        }
        //------------------------------------------------------------------------------
        protected override void ParsePramResponse(FixMessage msg)
        {
            if (msg.TryGet(FixTag.MDDataFeedOverride, out string data))
            {
                // A case-insensitive check for Y. Any other value sets Override to false.
                Override = data.ToUpper().Equals("Y");
            }
            if (msg.TryGet(FixTag.MDFeedPusher, out data))
            {
                PricePusher = data;
            }
            if (msg.TryGet(FixTag.MDFeedInterestGroup, out data))
            {
                InterestGroup = data;
            }
            // Only the first related-symbol entry is read for WorkingSymbol.
            FixComplexEntry complexEntry = msg.GetComplexEntry(FixTag.NoRelatedSym);
            if ((complexEntry != null) && (complexEntry.Entries.Count > 0))
            {
                if (complexEntry.Entries[0].Dictionary.TryGetValue(FixTag.Symbol, out FixSimpleEntry value))
                {
                    WorkingSymbol = value.Value;
                }
            }
        }

        //------------------------------------------------------------------------------
        protected override void privateUnsubscribe(string strMessage)
        {
            // Book data is cleared before the base unsubscribe runs.
            _PricingL2.Clear();
            base.privateUnsubscribe(strMessage);
        }

        public PriceDataL2 GetSnapshot()
        {
            // Returns null unless the subscription state equals Successful. Otherwise it returns a
            // deep copy that the caller can read without holding any lock.
            if (SubscriptionState.Equals(SubscriptionDetails.Successful))
            {
                PriceDataL2 snapshot = L2.Clone() as PriceDataL2;
                return snapshot;
            }

            return null;
        }
        //------------------------------------------------------------------------------
        public PriceUpdateL2 GetUpdate(ISubscriptionDetails details)
        {
            // Builds the update from the current book using this instance's own Symbol and
            // SubscriptionState.
            PriceUpdateL2 update = L2Updater.GetUpdate(Symbol, SubscriptionState);
            return update;
        }
        //------------------------------------------------------------------------------
        internal PriceDataL2_Updater L2Updater
        {
            get { return _PricingL2; }
        }

        //------------------------------------------------------------------------------
        public PriceDataL2 L2
        {
            // Returns the same object as L2Updater, exposed only through its PriceDataL2 view.
            get { return _PricingL2; }
        }
        //------------------------------------------------------------------------------
        protected override void FireUpdateNotification(ISubscriptionDetails type)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot leave the invoked reference null.
            SingleParamDelegate<ISubscriptionDetails> handler = UpdateEvent;// make local copy to be thread safe
            if (handler != null)
            {
                handler(type);
            }
        }

        //------------------------------------------------------------------------------
        protected override void Dispose(bool dispoing)
        {
            // Repeat calls skip the local cleanup but still pass through to base.Dispose.
            if (!_disposed)
            {
                _disposed = true;

                if (_Snapshot != null)
                {
                    // Delegate removal matches by target and method, so this newly built delegate
                    // removes the one attached in the constructor.
                    _Snapshot.UpdateEvent -= new InterestHandler.OnUpdate(SnapshotResponse_UpdateEvent); 
                    _Snapshot.Dispose();
                    _Snapshot = null;
                }
                
                if (_Transactional != null)
                {
                    _Transactional.Dispose();
                    _Transactional = null;
                }
            }
            base.Dispose(dispoing);
        }
    }
}
