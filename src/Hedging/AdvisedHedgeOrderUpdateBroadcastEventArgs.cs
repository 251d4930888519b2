/*
 * Carries a full hedge order update to broadcast handlers: order and exposure identifiers,
 * instrument, price, side, size, order type and status, routing IDs, timing, lock state and
 * execution details. Every value is set once by the constructor and exposed through get-only
 * properties, so the instance cannot change after creation. Side, size, sending time, update type
 * and the lock flag are nullable, so a handler can tell an absent value from a default one.
 * ToString renders most of the values as one line of text.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;

namespace CALRIRIX.Business.Hedging
{
    public class AdvisedHedgeOrderUpdateBroadcastEventArgs : EventArgs
    {
        private readonly string _exposureId;
        private readonly string _orderRef;
        private readonly string _executionReportId;
        private readonly string _executionType;
        private readonly string _reason;
        private readonly string _exposureBar;
        private readonly bool? _locked;
        private readonly string _lockedOrRejectedBy;
        private readonly string _messageType;
        private readonly string _ordType;
        private readonly string _orderStatus;
        /// <summary>
        /// Price is kept as text, so ToString prints it exactly as received, with no number or
        /// culture formatting.
        /// </summary>
        private readonly string _price;
        private readonly string _senderCompId;
        private readonly DateTime? _sendingTime;
        /// <summary>
        /// Null when no side was supplied; ToString then shows an empty value.
        /// </summary>
        private readonly TradeDirection? _side;
        private readonly decimal? _size;
        private readonly string _symbol;
        private readonly string _targetCompId;
        private readonly string _timeInForce;
        private readonly UpdateType2? _updateType;
        /// <summary>
        /// Reason and ExposureBar come from the last two constructor arguments and are left out of
        /// the ToString output.
        /// </summary>
        public string Reason => _reason;
        public string ExposureBar => _exposureBar;

        /// <summary>
        /// Appends each value as "Name = value" in a fixed order that differs from the
        /// constructor's. AppendFormat writes a null value, including a nullable with no value, as
        /// empty text. It formats Size and SendingTime with the current culture, so the output
        /// varies with machine settings.
        /// </summary>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder()
            .AppendFormat("ExposureId = {0},", ExposureId)
            .AppendFormat("OrderRef = {0}", OrderRef)
            .AppendFormat("Symbol = {0},", Symbol)
            .AppendFormat("Price = {0},", Price)
            .AppendFormat("ExecReportId = {0},", ExecutionReportId)
             .AppendFormat("Side = {0},", Side)
             .AppendFormat("Size = {0},", Size)
            .AppendFormat("OrdType = {0},", OrdType)
            .AppendFormat("TimeInForce = {0},", TimeInForce)
            .AppendFormat("OrdStatus = {0},", OrderStatus)
             .AppendFormat("SenderCompId = {0},", SenderCompId)
            .AppendFormat("TargetCompId = {0},", TargetCompId)
            .AppendFormat("SendingTime = {0},", SendingTime)
            .AppendFormat("UpdateType = {0},", UpdateType)
            .AppendFormat("LockedOrRejectedBy = {0},", LockedOrRejectedBy)
            .AppendFormat("Locked = {0},", Locked)
            .AppendFormat("MessageType = {0},", MessageType)
            .AppendFormat("ExecType = {0}", ExecutionType);
            return sb.ToString();
        }

        public string OrderRef => _orderRef;

        /// <summary>
        /// Twenty positional parameters, most of them strings, so swapped string arguments still
        /// compile. No argument is checked or converted, and each is stored as given, nulls
        /// included.
        /// </summary>
        public AdvisedHedgeOrderUpdateBroadcastEventArgs(
            string exposureId,
            string orderRef,
            string symbol,
            string price,
            string executionReportId,
            TradeDirection? side,
            decimal? size,
            string ordType,
            string timeInForce,
            string orderStatus,
            string senderCompId,
            string targetCompId,
            DateTime? sendingTime,
            UpdateType2? updateType,
            string lockedOrRejectedBy,
            bool? locked,
            string messageType,
            string executionType,
            string reason, string exposureBar)
        {
            _exposureId = exposureId;
            _orderRef = orderRef;
            _symbol = symbol;
            _price = price;
            _executionReportId = executionReportId;
            _side = side;
            _size = size;
            _ordType = ordType;
            _timeInForce = timeInForce;
            _orderStatus = orderStatus;
            _senderCompId = senderCompId;
            _targetCompId = targetCompId;
            _sendingTime = sendingTime;
            _updateType = updateType;
            _lockedOrRejectedBy = lockedOrRejectedBy;
            _locked = locked;
            _messageType = messageType;
            _executionType = executionType;
            _reason = reason;
            _exposureBar = exposureBar;
        }

        public string ExecutionType => _executionType;

        public string MessageType => _messageType;

        public string ExposureId => _exposureId;

        public string Symbol => _symbol;

        public string Price => _price;

        public string ExecutionReportId => _executionReportId;

        public TradeDirection? Side => _side;

        public decimal? Size => _size;

        public string OrdType => _ordType;

        public string TimeInForce => _timeInForce;

        public string OrderStatus => _orderStatus;

        public string SenderCompId => _senderCompId;

        public string TargetCompId => _targetCompId;

        public DateTime? SendingTime => _sendingTime;

        public UpdateType2? UpdateType => _updateType;

        public string LockedOrRejectedBy => _lockedOrRejectedBy;

        public bool? Locked => _locked;

    }
}
