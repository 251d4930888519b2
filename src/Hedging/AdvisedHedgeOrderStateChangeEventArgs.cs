/*
 * Carries the details of a hedge order state change to event handlers: several order identifiers,
 * the sender and target IDs, a transaction time, a message type, an update type and who locked or
 * rejected the order. Every value is a string fixed in the constructor and read back through
 * get-only properties, so an instance cannot change after it is raised.
 */
using System;

namespace CALRIRIX.Business.Hedging
{
    public class AdvisedHedgeOrderStateChangeEventArgs : EventArgs
    {
        private readonly string _clientOrderId;
        private readonly string _lockedOrRejectedBy;
        private readonly string _messageType;
        private readonly string _orderId;
        private readonly string _originalClientOrderId;
        private readonly string _senderCompId;
        private readonly string _targetCompId;
        private readonly string _transactTime;
        private readonly string _updateType;

        /// <summary>
        /// All nine arguments are strings passed by position, so the compiler cannot catch two
        /// swapped ones; check the argument order at each call site.
        /// </summary>
        public AdvisedHedgeOrderStateChangeEventArgs(string clientOrderId, string originalClientOrderId, string orderId,
            string senderCompId, string targetCompId, string transactTime,
            string messageType, string updateType, string lockedOrRejectedBy)
        {
            _clientOrderId = clientOrderId;
            _originalClientOrderId = originalClientOrderId;
            _orderId = orderId;
            _senderCompId = senderCompId;
            _targetCompId = targetCompId;
            _transactTime = transactTime;
            _messageType = messageType;
            _updateType = updateType;
            _lockedOrRejectedBy = lockedOrRejectedBy;
        }

        public string MessageType => _messageType;

        public string ClientOrderId => _clientOrderId;

        public string OriginalClientOrderId => _originalClientOrderId;

        public string OrderId => _orderId;

        public string SenderCompId => _senderCompId;

        public string TargetCompId => _targetCompId;

        public string TransactTime => _transactTime;

        public string UpdateType => _updateType;

        public string LockedOrRejectedBy => _lockedOrRejectedBy;
    }
}
