/*
 * Carries one advised hedge trade of a snapshot response to event handlers as read-only data. The
 * constructor copies its nineteen arguments into readonly fields once, and each property hands its
 * field back unchanged, so a handler cannot alter what other handlers see. ToString turns most of
 * these values into one comma-separated line for logging.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;

namespace CALRIRIX.Business.Hedging
{
    /// <summary>
    /// Immutable event data for one advised hedge trade of a snapshot response. Nullable members
    /// stay null when the message had no value; Finished marks the last trade of the snapshot.
    /// </summary>
    public class AdvisedHedgeTradeSnapshotResponseEventArgs : EventArgs
    {
        /// <summary>
        /// Each field is set only in the constructor. A nullable one keeps null rather than a
        /// default, so a missing Locked or Price can be told apart from false or zero.
        /// </summary>
        private readonly string _exposureId;
        private readonly bool? _locked;
        private readonly string _lockedOrRejectedBy;
        private readonly string _messageType;
        private readonly decimal? _price;
        private readonly string _orderStatus;
        private readonly string _ordType;
        /// <summary>
        /// Size stays text as the message carried it; nothing here parses it to a number.
        /// </summary>
        private readonly string _size;
        private readonly string _senderCompId;
        private readonly DateTime? _sendingTime;
        private readonly TradeDirection? _side;
        private readonly string _symbol;
        private readonly string _targetCompId;
        private readonly string _timeInForce;
        /// <summary>
        /// Null, false and true are three states here, so a test for the last trade has to compare
        /// with true, as in Finished == true.
        /// </summary>
        private readonly bool? _finished;
        private readonly int? _updateIndex;
        private readonly string _reason;
        private readonly string _orderId;
        private readonly string _exposureBar;

        /// <summary>
        /// Positional arguments in the order the message builder reads the tags.
        /// </summary>
        public AdvisedHedgeTradeSnapshotResponseEventArgs(
            string exposureId,
            bool? locked,
            string lockedOrRejectedBy,
            string messageType,
            decimal? price,
            string orderStatus,
            string ordType,
            string size,
            string senderCompId,
            DateTime? sendingTime,
            TradeDirection? side,
            string symbol,
            string targetCompId,
            string timeInForce,
            bool? finished,
            int? updateIndex,
            string reason,
            string orderId,
            string exposureBar)
        {
            // Arguments are stored as given, with no checks, so null strings and null nullables
            // pass straight through to the properties.
            _exposureId = exposureId;
            _locked = locked;
            _lockedOrRejectedBy = lockedOrRejectedBy;
            _messageType = messageType;
            _price = price;
            _orderStatus = orderStatus;
            _ordType = ordType;
            _size = size;
            _senderCompId = senderCompId;
            _sendingTime = sendingTime;
            _side = side;
            _symbol = symbol;
            _targetCompId = targetCompId;
            _timeInForce = timeInForce;
            _finished = finished;
            _updateIndex = updateIndex;
            _reason = reason;
            _orderId = orderId;
            _exposureBar = exposureBar;
        }

        public string ExposureId => _exposureId;

        public bool? Locked => _locked;

        public string LockedOrRejectedBy => _lockedOrRejectedBy;

        public string MessageType => _messageType;

        /// <summary>
        /// Price is a decimal, so the value is kept exactly, without binary rounding.
        /// </summary>
        public decimal? Price => _price;

        public string OrderStatus => _orderStatus;

        public string OrdType => _ordType;

        public string Size => _size;

        public string SenderCompId => _senderCompId;

        public DateTime? SendingTime => _sendingTime;

        /// <summary>
        /// Null when the message had no side. Otherwise it is the parsed TradeDirection.
        /// </summary>
        public TradeDirection? Side => _side;

        public string Symbol => _symbol;

        public string TargetCompId => _targetCompId;

        public string TimeInForce => _timeInForce;

        public bool? Finished => _finished;

        public int? UpdateIndex => _updateIndex;

        public string Reason => _reason;

        public string OrderId => _orderId;

        public string ExposureBar => _exposureBar;

        public override string ToString()
        {
            // A null value formats as empty text, so a trade without a price shows "Price = ,".
            // Every pair ends with a comma except UpdateIndex, the last. Reason and ExposureBar
            // are not written to this text.
            var sb = new System.Text.StringBuilder()
                .AppendFormat("ExposureId = {0},", ExposureId)
                .AppendFormat("OrderId = {0},", OrderId)
                .AppendFormat("Symbol = {0},", Symbol)
                .AppendFormat("Price = {0},", Price)
                .AppendFormat("Side = {0},", Side)
                .AppendFormat("Size = {0},", Size)
                .AppendFormat("OrdType = {0},", OrdType)
                .AppendFormat("TimeInForce = {0},", TimeInForce)
                .AppendFormat("OrdStatus = {0},", OrderStatus)
                .AppendFormat("SenderCompId = {0},", SenderCompId)
                .AppendFormat("TargetCompId = {0},", TargetCompId)
                .AppendFormat("SendingTime = {0},", SendingTime)
                .AppendFormat("LockedOrRejectedBy = {0},", LockedOrRejectedBy)
                .AppendFormat("Locked = {0},", Locked)
                .AppendFormat("MessageType = {0},", MessageType)
                .AppendFormat("Finished = {0},", Finished)
                .AppendFormat("UpdateIndex = {0}", UpdateIndex);
            return sb.ToString();
        }
    }
}
