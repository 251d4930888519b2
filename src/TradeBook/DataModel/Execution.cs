/*
 * Builds a snapshot of one fill from a FIX execution message and the order it belongs to. The
 * constructor records once whether that order is a ChildOrder and then runs Update. Update is
 * public and can be called again later to refresh every other field from a newer message. Prices
 * and sizes are parsed from message text, and PriceAsString ends up as display text rather than
 * raw FIX text.
 */
using System;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.TradeBook.DataModel
{
    public sealed class Execution : ITradeBookObject, ICloneable
    {
        private string _clientOrderId;
        private string _executionId;
        private string _account;
        private string _originalClientOrderId;
        private TradeDirection _direction;
        private double _size;
        private decimal _price;
        private string _priceAsString;
        private DateTime _executionDateTime;
        private string _executionDateTimeAsString;
        private string _symbolSfx;
        /// <summary>
        /// Fixed at construction; later Update calls with a different order do not change it.
        /// </summary>
        private readonly bool _isChildOrderExecution;
        private string _currency = string.Empty;


        public Execution(BaseOrder order, FixMessage message)
        {
            _isChildOrderExecution = order is ChildOrder;
            Update(order, message);
        }


        public string ClientOrderId
        {
            get { return _clientOrderId; }
        }


        public string OriginalClientOrderId
        {
            get { return _originalClientOrderId; }
        }


        public string ExecutionId
        {
            get { return _executionId; }
        }


        public string Account
        {
            get { return _account; }
        }


        public TradeDirection Direction
        {
            get { return _direction; }
        }


        public double Size
        {
            get { return _size; }
        }


        public decimal Price
        {
            get { return _price; }
        }


        public string PriceAsString
        {
            get { return _priceAsString; }
        }


        public DateTime ExecutionDateTime
        {
            get { return _executionDateTime; }
        }


        public string ExecutionDateTimeAsString
        {
            get { return _executionDateTimeAsString; }
        }


        public string SymbolSfx
        {
            get { return _symbolSfx; }
        }

        public bool IsChildOrderExecution
        {
            get { return _isChildOrderExecution; }
        }


        public void Update(BaseOrder order, FixMessage message)
        {
            string value;

            // Only overwritten when the message carries an ExecID, so a later Update without one
            // keeps the earlier id.
            if (message.TryGet(FixTag.ExecID, out value))
                _executionId = value;

            _clientOrderId = order.ClientOrderId;
            _originalClientOrderId = Utils.GetClientOrderId(message);
            _account = Utils.GetAccount(message);
            _direction = Utils.GetDirection(message);

            _priceAsString = message.Get(FixTag.Price);

            CommonUtils.TryParseDecimal(_priceAsString, out _price);

            string size;
            // The size comes from ContraTradeQty; when the tag is missing or not numeric,
            // double.TryParse leaves _size at 0.
            message.TryGet(FixTag.ContraTradeQty, out size);
	        double.TryParse(size, out _size);

	        _executionDateTimeAsString = message.Get(FixTag.TransactTime);
            // Utils.ParseDateTime converts the FIX time to local time and yields DateTime.MinValue
            // for an empty value.
            _executionDateTime = Utils.ParseDateTime(_executionDateTimeAsString);

            _symbolSfx = order.SymbolSfx;
            _currency = message.Get(FixTag.Currency);

            // Replaces the raw price text with display text: a zero parsed price becomes MKT,
            // otherwise Utils.FormatPrice applies the order's peg, market and exchange formatting.
            _priceAsString = _price == 0 ? "MKT" : Utils.FormatPrice(_symbolSfx, _priceAsString, order);
        }


        /// <summary>
        /// MemberwiseClone gives a shallow copy; every field is a string or a value type, so the
        /// copy does not change when the original is later updated.
        /// </summary>
        public Object Clone()
        {
            return MemberwiseClone();
        }
    }
}
