/*
 * Sits between the application and a transport-specific message policy chosen by the type
 * argument. Outgoing calls are passed to the policy unchanged. Events raised by the policy are
 * raised again with this layer as sender, so subscribers attach only to the layer. The Fire
 * methods build event arguments in-process and raise the same events without the policy, and
 * PlaceTrade lets application handlers veto a hedge order. One shared instance per policy type is
 * reached through Instance.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;

namespace CALRIRIX.Business.Hedging
{
    //transport specific
    public class ExposureHedgeMsgLayer<TMsgPolicy> : IExposureHedgeMsgLayer
        where TMsgPolicy : IExposureHedgeMsgPolicy, new()
    {
        /// <summary>
        /// A field initializer runs before the constructor body, so the policy already exists when
        /// the constructor subscribes to it.
        /// </summary>
        private readonly IExposureHedgeMsgPolicy _msgPolicy =  new TMsgPolicy();

        /// <summary>
        /// A static field in a generic class exists once per closed type, so each TMsgPolicy gets
        /// its own shared layer; volatile makes the unlocked first check see a fully built object.
        /// </summary>
        private static volatile IExposureHedgeMsgLayer _instance;

        private static readonly object _instanceLock = new Object();

        /// <summary>
        /// Double-checked locking creates the layer once. Start is then called on every read,
        /// outside the lock, so the policy's Start must tolerate being called again and from
        /// several threads.
        /// </summary>
        public static IExposureHedgeMsgLayer Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_instanceLock)
                    {
                        if (_instance == null)
                        {
                            _instance = new ExposureHedgeMsgLayer<TMsgPolicy>();
                        }
                    }
                }

                _instance.MsgPolicy.Start();

                return _instance;
            }
        }

        public IExposureHedgeMsgPolicy MsgPolicy
        {
            get
            {
                return _msgPolicy;
            }
        }

        /// <summary>
        /// The constructor is public, so layers can also be created outside Instance, each with its
        /// own policy and subscriptions; the handlers are never removed.
        /// </summary>
        public ExposureHedgeMsgLayer()
        {
            _msgPolicy.AdvisedHedgeOrderUpdateBroadcast += OnAdvisedHedgeOrderUpdateBroadcast;
            _msgPolicy.HedgingOrderListReject += OnHedgingOrderListReject;
            _msgPolicy.AdvisedHedgeTradeSnapshotResponse += OnAdvisedHedgeTradeSnapshotResponse;
            _msgPolicy.AdvisedHedgeOrderStateChangeReject += OnAdvisedHedgeOrderStateChangeReject;
        }

        public event EventHandler<HedgingOrderListRejectEventArgs> HedgingOrderListReject;

        public event EventHandler<AdvisedHedgeTradeSnapshotResponseEventArgs> AdvisedHedgeTradeSnapshotResponse;

        public event EventHandler<AdvisedHedgeOrderUpdateBroadcastEventArgs> AdvisedHedgeOrderUpdateBroadcast;

        public event EventHandler<AdvisedHedgeOrderStateChangeRejectionEventArgs> AdvisedHedgeOrderStateChangeReject;

        #region LayerAPI

        /// <summary>
        /// Forwards to the policy unchanged; the layer adds no checks of its own.
        /// </summary>
        public void SendHedgingOrdersListRequest(string clientOrderId, string senderCompId, string targetCompId)
        {
            _msgPolicy.SendHedgingOrdersListRequest(clientOrderId, senderCompId, targetCompId);
        }

        public void SendAdvisedHedgeOrderStateChange(
              string exposureId
            , string originalClientOrderId
            , string senderCompId
            , string targetCompId
            , DateTime? transactTime
            , UpdateType1? updateType
            , string lockedBy
            )
        {
            _msgPolicy.SendAdvisedHedgeOrderStateChange(
                  exposureId
                , originalClientOrderId
                , senderCompId
                , targetCompId
                , transactTime
                , updateType
                , lockedBy
                );
        }


        /// <summary>
        /// Unlike the overload above, transact time and update type cannot be null here, and a
        /// reject reason is added.
        /// </summary>
        public void SendAdvisedHedgeOrderStateChange(
              string exposureId
            , string originalClientOrderId
            , string senderCompId
            , string targetCompId
            , DateTime transactTime
            , UpdateType1 updateType
            , string lockedBy
            , string rejectReason)
        {
            _msgPolicy.SendAdvisedHedgeOrderStateChange(
                  exposureId
                , originalClientOrderId
                , senderCompId
                , targetCompId
                , transactTime
                , updateType
                , lockedBy
                , rejectReason
                );
        }

        public void SendStopExposureFlow(
            string symbol
            , string senderCompId
            , string targetCompId
            )
        {
            _msgPolicy.SendStopExposureFlow(
                symbol
                , senderCompId
                , targetCompId
                );
        }

        /// <summary>
        /// Disposes only the policy; the shared instance still points at this layer, so Instance
        /// returns it afterwards and calls Start on the disposed policy.
        /// </summary>
        public void Dispose()
        {
            _msgPolicy.Dispose();
        }
        #endregion

        #region App facing
        public event EventHandler<PendingNewExposureHedgeOrderEventArgs> PlaceExposureHedgeOrder;

        /// <summary>
        /// Returns true when nobody is subscribed. Otherwise every handler receives the same args
        /// object, and the result is the inverse of Cancel after the last one runs, so a handler
        /// can veto the order or undo an earlier veto.
        /// </summary>
        public bool PlaceTrade(
            string exposureId,
            string orderRef,
            string client,
            string account,
            string symbol,
            TradeDirection side,
            string price,
            decimal size
            )
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot leave a null handler.
            var handler = PlaceExposureHedgeOrder;

            if (handler is not null)
            {
                var args = new PendingNewExposureHedgeOrderEventArgs(
                    exposureId,
                    orderRef,
                    client,
                    account,
                    symbol,
                    side,
                    price,
                    size
                    );

                handler(this, args);

                return !args.Cancel;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Replaces the policy as sender with this layer; the arguments pass through untouched. The
        /// three handlers below follow the same pattern.
        /// </summary>
        void OnAdvisedHedgeOrderStateChangeReject(object sender, AdvisedHedgeOrderStateChangeRejectionEventArgs e)
        {
            var handler = AdvisedHedgeOrderStateChangeReject;

            if (handler is not null)
            {
                handler(this, e);
            }
        }

        void OnAdvisedHedgeTradeSnapshotResponse(object sender, AdvisedHedgeTradeSnapshotResponseEventArgs e)
        {
            var handler = AdvisedHedgeTradeSnapshotResponse;

            if (handler is not null)
            {
                handler(this, e);
            }
        }

        void OnHedgingOrderListReject(object sender, HedgingOrderListRejectEventArgs e)
        {
            var handler = HedgingOrderListReject;

            if (handler is not null)
            {
                handler(this, e);
            }
        }

        void OnAdvisedHedgeOrderUpdateBroadcast(object sender, AdvisedHedgeOrderUpdateBroadcastEventArgs e)
        {
            var handler = AdvisedHedgeOrderUpdateBroadcast;

            if (handler is not null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// The type code matches the builder's list-reject constant, but the status is the word
        /// "REJECTED" rather than the numeric reject status used on the wire.
        /// </summary>
        public void FireHedgingOrderListReject(string refSeqNum, string text, string exposureOrderId)
        {
            var handler = HedgingOrderListReject;

            if (handler is not null)
            {
                var eventArgs = new HedgingOrderListRejectEventArgs(
                    "UXHR",
                    "REJECTED",
                    refSeqNum,
                    text,
                    exposureOrderId
                    );

                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// Raises one entry of a hedging orders list as a snapshot response, built locally like the
        /// reject above. clOrdId is the exposure id; lastTrade marks the list finished and numMsgs
        /// is passed as the update index.
        /// </summary>
        public void FireHedgingOrdersListResponse(string symbol, double price, string orderId, string execId,
            string clOrdId, TradeDirection side, decimal size, string ordType,
            string timeInForce, string ordStatus, string senderCompId, string targetCompId, DateTime sendingTime,
            string updateType, string lockedBy, bool locked, bool lastTrade, int numMsgs)
        {
            var handler = AdvisedHedgeTradeSnapshotResponse;

            if (handler is not null)
            {
                // A NaN price becomes null; an infinite or out-of-range double would make the
                // decimal cast throw OverflowException. Size is written with the invariant
                // culture, for example 2.5m as "2.5". Reason and exposure group are null because
                // no text tag is parsed.
                var eventArgs = new AdvisedHedgeTradeSnapshotResponseEventArgs(
                    clOrdId,
                    locked,
                    lockedBy,
                    "UXHLR",
                    double.IsNaN(price) ? (decimal?)null : (decimal)price,
                    ordStatus,
                    ordType,
                    size.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    senderCompId,
                    sendingTime,
                    side,
                    symbol,
                    targetCompId,
                    timeInForce,
                    lastTrade,
                    numMsgs,
                    null,
                    orderId,
                    null
                    );

                handler(this, eventArgs);
            }
        }

        public void FireAdvisedHedgeOrderStateChangeReject(string msgType, string exposureId, string text)
        {
            var handler = AdvisedHedgeOrderStateChangeReject;

            if (handler is not null)
            {
                // The message type comes from the caller rather than a fixed code, unlike the
                // other Fire methods.
                var eventArgs = new AdvisedHedgeOrderStateChangeRejectionEventArgs(
                    msgType,
                    exposureId,
                    text
                    );

                handler(this, eventArgs);
            }
        }

        /// <summary>
        /// Raises an order update locally, as the broadcast would: clOrdId is the exposure id and
        /// orderId the order reference; the price is passed on as invariant text.
        /// </summary>
        public void FireAdvisedHedgeOrderUpdateBroadcast(string clOrdId, string symbol, double price, string orderId, string execId,
            TradeDirection side, decimal size, string ordType, string timeInForce,
            string ordStatus, string senderCompId, string targetCompId, UpdateType2 updateType, string username,
            bool locked, string lockedBy, DateTime sendingTime)
        {
            var handler = AdvisedHedgeOrderUpdateBroadcast;

            if (handler is not null)
            {
                // The price becomes invariant text, for example 1.25 as "1.25"; a null lockedBy
                // falls back to username. ExecType, reason and exposure group are null, and the
                // type code matches the broadcast constant.
                var eventArgs = new AdvisedHedgeOrderUpdateBroadcastEventArgs(
                    clOrdId,
                    orderId,
                    symbol,
                    price.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    execId,
                    side,
                    size,
                    ordType,
                    timeInForce,
                    ordStatus,
                    senderCompId,
                    targetCompId,
                    sendingTime,
                    updateType,
                    lockedBy ?? username,
                    locked,
                    "UXHOUB",
                    null,
                    null,
                    null
                    );

                handler(this, eventArgs);
            }
        }
    }
}
