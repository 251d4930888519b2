using System;
using System.Threading;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Messaging;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary;


namespace CALRIRIX.Business.Hedging
{
    /// <summary>
    /// Class for encapsulating exposure hedger messaging specifics
    /// </summary>
    public class ExposureHedgeMsgLayerPolicyLive : ExposureHedgeMsgBuilder, IExposureHedgeMsgPolicy, IDisposable
    {
        private static readonly Logger _logger = new Logger(typeof(ExposureHedgeMsgLayerPolicyLive));
        /// <summary>
        /// _state holds only STOPPED or STARTED. It is changed atomically in Start and Stop, so two
        /// threads racing cannot both add or both remove the interests.
        /// </summary>
        private const int STOPPED = 0;
        private const int STARTED = 1;

        private int _state = STOPPED;
        /// <summary>
        /// Outgoing requests share this group with the reply types handled in
        /// OnTransactionalMessageReceived. The notification group is the one routed to the
        /// broadcast handler.
        /// </summary>
        private readonly InterestGroup _autohedgeGroup = InterestGroup.Transactional;
        private readonly InterestGroup _notificationGroup = InterestGroup.ExposureBroadcast;
        private IUserManager _userManager;

        public ExposureHedgeMsgLayerPolicyLive()
            : this(UserManager.Instance)
        {
        }

        /// <summary>
        /// The instance is subscribed before the constructor returns. Messages that arrive before
        /// any handler is attached are not parsed and are not raised to anyone.
        /// </summary>
        public ExposureHedgeMsgLayerPolicyLive(IUserManager userManager)
        {
            _userManager = userManager;                                 
            Start();
        }

        /// <summary>
        /// Resolved from the user manager on every read, so each send goes to whatever server is
        /// currently registered under that key.
        /// </summary>
        public string ExposureGateway { get { return _userManager.GetServer("ExposureGateway"); } }

        /// <summary>
        /// Static: it logs the raw text at debug level and hands it to the shared SecomConnection.
        /// It reads no instance state, so sending does not depend on whether this instance is
        /// started or stopped.
        /// </summary>
        public static void SendMessage(string message, string group, string user)
        {
            _logger.Debug("Send Message: msg = {0}, group = {1}, user = {2}", message, group, user);
            SecomConnection.Instance.SendMessage(message, group, user);
        }

        public void SendHedgingOrdersListRequest(string clientOrderId, string senderCompId, string targetCompId)
        {
            var fixMessage = HedgingOrdersListRequestMsg(clientOrderId, senderCompId, targetCompId);
            SendMessage(fixMessage.ToString(), _autohedgeGroup.Name, ExposureGateway);
        }

        /// <summary>
        /// This overload lets transactTime, updateType and lockedBy be left out. The overload below
        /// requires them and also carries a reject reason.
        /// </summary>
        public void SendAdvisedHedgeOrderStateChange(string exposureOrderId, string originalClientOrderId, string senderCompId, string targetCompId, 
            DateTime? transactTime = null, UpdateType1? updateType = null, string lockedBy = null)
        {
            var fixMessage = AdvisedHedgeOrderStateChangeMsg(exposureOrderId, originalClientOrderId, senderCompId, targetCompId, transactTime, updateType, lockedBy);
            SendMessage(fixMessage.ToString(), _autohedgeGroup.Name, ExposureGateway);
        }

        public void SendAdvisedHedgeOrderStateChange(string exposureOrderId, string originalClientOrderId, string senderCompId, string targetCompId,
            DateTime transactTime, UpdateType1 updateType, string lockedBy, string rejectReason)
        {
            var fixMessage = AdvisedHedgeOrderStateChangeMsg(exposureOrderId, originalClientOrderId, senderCompId, targetCompId, transactTime, updateType, lockedBy, rejectReason);
            SendMessage(fixMessage.ToString(), _autohedgeGroup.Name, ExposureGateway);
        }

        public void SendStopExposureFlow(string symbol, string senderCompId, string targetCompId)
        {
            var fixMessage = StopExposureFlowMsg(symbol, senderCompId, targetCompId);
            SendMessage(fixMessage.ToString(), _autohedgeGroup.Name, ExposureGateway);
        }
        
        #region Events

        public event EventHandler<HedgingOrderListRejectEventArgs> HedgingOrderListReject;

        public event EventHandler<AdvisedHedgeTradeSnapshotResponseEventArgs> AdvisedHedgeTradeSnapshotResponse;

        public event EventHandler<AdvisedHedgeOrderUpdateBroadcastEventArgs> AdvisedHedgeOrderUpdateBroadcast;      
      
        public event EventHandler<AdvisedHedgeOrderStateChangeRejectionEventArgs> AdvisedHedgeOrderStateChangeReject;

        #endregion Events

        #region Processing Received Messages

        /// <summary>
        /// Any message that has a MsgType tag is raised as an advised hedge order update broadcast,
        /// whatever the tag's value. Text without the tag is dropped after the debug line.
        /// </summary>
        private void OnBroadcastMessageReceived(string strMsgText, string strGroupID, int dwMsgRefNum, string fromUser)
        {
            _logger.Debug("OnBroadcastMessageReceived: msg = {0}, group = {1}, dwMsgRef = {2}, fromUser = {3}",
                strMsgText, strGroupID, dwMsgRefNum, fromUser);

            var msg = new FixMessage(strMsgText);
            String msgType;
            if (msg.TryGet(FixTag.MsgType, out msgType))
            {
                FireAdvisedHedgeOrderUpdateBroadcast(msg);
            }
        }

        private void FireAdvisedHedgeOrderUpdateBroadcast(FixMessage fixMessage)
        {
            // Copying the delegate to a local before the null check means a handler removed on
            // another thread between the check and the call cannot lead to invoking null. Parsing
            // is skipped entirely when no handler is attached.
            var handler = AdvisedHedgeOrderUpdateBroadcast;
            if (handler != null)
            {
                var args = ParseAdvisedHedgeOrderUpdateBroadcast(fixMessage);

                handler(this, args);
            }            
        }

        private void FireAdvisedHedgeOrderStateChangeRejection(FixMessage fixMessage)
        {
            var handler = AdvisedHedgeOrderStateChangeReject;
            if (handler != null)
            {
                var args = ParseAdvisedHedgeOrderStateChangeRejection(fixMessage);

                handler(this, args);
            }
        }

        private void OnTransactionalMessageReceived(string message, string groupId, int dwMsgRefNum, string fromUser)
        {
            _logger.Debug("OnTransactionalMessageReceived: msg = {0}, group = {1}, dwMsgRef = {2}, fromUser = {3}",
                message, groupId, dwMsgRefNum, fromUser);

            var msg = new FixMessage(message);
            String msgType;
            // A message without a MsgType cannot be routed, so it is ignored with nothing logged
            // beyond the debug line above.
            if (!msg.TryGet(FixTag.MsgType, out msgType))
            {
                return;
            }

            switch (msgType)
            {
                case MessageTypeHedgingOrderListReject:
                    FireHedgingOrderListReject(msg);
                    break;

                case MessageTypeAdvisedHedgeTradeSnapshotResponse:
                    FireAdvisedHedgeTradeSnapshotResponse(msg);
                    break;

                case MessageTypeAdvisedHedgeOrderStateChangeReject:
                    FireAdvisedHedgeOrderStateChangeRejection(msg);
                    break;

                // Types not listed here are logged at critical level and not raised. A new reply
                // type therefore needs its own case and Fire method.
                default:
                    _logger.Critical(string.Format("Unknown hedging orders message received: {0}", msgType));
                    break;
            }
        }

        private void FireHedgingOrderListReject(FixMessage fixMessage)
        {
            var handler = HedgingOrderListReject;
            if (handler != null)
            {
                var args = ParseHedgingOrderListReject(fixMessage);

                handler(this, args);
            }
        }

        private void FireAdvisedHedgeTradeSnapshotResponse(FixMessage fixMessage)
        {
            var handler = AdvisedHedgeTradeSnapshotResponse;
            if (handler != null)
            {
                var args = ParseAdvisedHedgeTradeSnapshotResponse(fixMessage);

                handler(this, args);
            }
        }

        #endregion Processing Received Messages

        #region Interests

        private static void AddInterest(string interestGroup, string interestType, DataMessageDelegate callback)
        {
            SecomConnection.Instance.AddInterest(interestGroup, interestType, callback);
        }

        private static void RemoveInterest(string groupName, DataMessageDelegate callback)
        {
            SecomConnection.Instance.RemoveInterest(groupName, callback);
        }

        public void Start()
        {
            // CompareExchange returns the previous state, and only the call that sees STOPPED goes
            // on to subscribe. For example, the constructor's call followed by an explicit Start
            // adds no second pair of interests.
            if (STOPPED != Interlocked.CompareExchange(ref _state, STARTED, STOPPED))
                return;

            AddInterest(_notificationGroup.Name, _notificationGroup.Type, OnBroadcastMessageReceived);
            AddInterest(_autohedgeGroup.Name, _autohedgeGroup.Type, OnTransactionalMessageReceived);
        }

        public void Stop()
        {
            // Mirror of Start: only the call that moves the state from STARTED to STOPPED removes
            // the interests. A Stop after Dispose, or a second Dispose, does nothing.
            if (STARTED != Interlocked.CompareExchange(ref _state, STOPPED, STARTED))
                return;

            // The same handler methods given to AddInterest in Start are passed here, so the
            // removal names the callbacks that were added.
            RemoveInterest(_notificationGroup.Name, OnBroadcastMessageReceived);
            RemoveInterest(_autohedgeGroup.Name, OnTransactionalMessageReceived);
        }

        #endregion Interests

        #region IDisposable

        /// <summary>
        /// Dispose only unsubscribes. Because the state returns to STOPPED, a later Start would
        /// subscribe the instance again.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }

        #endregion IDisposable
    }
}
