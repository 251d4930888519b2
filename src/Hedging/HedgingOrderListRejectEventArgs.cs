using System;

namespace CALRIRIX.Business.Hedging
{
    /// <summary>
    /// Immutable event data for a rejected hedging order list request, with the values as the
    /// reject message carried them.
    /// </summary>
    public class HedgingOrderListRejectEventArgs : EventArgs
    {
        private readonly string _messageType;
        private readonly string _orderStatus;
        private readonly string _refSeqNum;
        private readonly string _text;
        private readonly string _exposureId;

        public HedgingOrderListRejectEventArgs(string messageType, string orderStatus, string refSeqNum, string text, string exposureId)
        {
            _messageType = messageType;
            _orderStatus = orderStatus;
            _refSeqNum = refSeqNum;
            _text = text;
            _exposureId = exposureId;
        }

        public string MessageType => _messageType;

        public string OrderStatus => _orderStatus;

        /// <summary>
        /// Sequence number of the request that was rejected.
        /// </summary>
        public string RefSeqNum => _refSeqNum;

        public string Text => _text;

        public string ExposureId => _exposureId;

        public override string ToString()
        {
            return string.Format("MessageType = {0},OrderStatus = {1},RefSeqNum = {2},Text = {3},ExposureId = {4}",
                MessageType, OrderStatus, RefSeqNum, Text, ExposureId);
        }
    }
}
