/*
 * Builds the client trade report order type. It holds the trade's price, bid, ask, size, side,
 * date, settlement offset and comment, fills them from an existing order and checks them. It
 * writes them onto the outgoing FIX message around the base class's own fields. Changes to price,
 * size or side raise a validation change; changes to the trade date do not.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    /// <summary>
    /// Report of a trade done for a client, to be approved (booked) afterwards. It carries the
    /// trade's price with the bid and ask at the time, its size, side, date and a comment.
    /// </summary>
    [DebuggerDisplay("{DisplayName} : {Size} @ {Price}")]
    public class OrderType_ClientTradeReport : OrderType_Order, IValidatable
    {
        #region members
        /// <summary>
        /// NaN marks a price not yet given, and both Validate and ProcessFixMessage reject it.
        /// </summary>
        private double _price = double.NaN;
        private int _size;
        private TradeDirection _side = TradeDirection.None;
        /// <summary>
        /// Defaults to the day the object is built; ProcessOrder replaces it only when the source
        /// order carries a date.
        /// </summary>
        private DateTime _tradeDate = DateTime.Today;
        #endregion

        public OrderType_ClientTradeReport(InstrumentDefinitionClass def) : base(def) { }

        #region static members
        internal override string DisplayName { get { return "Client Trade Report"; } }
        internal override string OrderTypeID { get { return Type; } }
        #endregion

        #region message processing
        /// <summary>
        /// Throws before writing anything when there is no price, so such a report leaves the
        /// message untouched. The date goes out as eight digits, year then month then day. The
        /// settlement offset is always sent, as 0 when never set.
        /// </summary>
        internal override void ProcessFixMessage(ref FixMessage Msg, InstrumentDefinitionClass Def)
        {
            if (double.IsNaN(Price))
            {
                throw new InvalidOperationException("Price not set");
            }
            Msg.Set(FixTag.Price, Price.ToString(CultureInfo.InvariantCulture));
            // Only a bid or ask that was given is written; a NaN one leaves that tag to whatever
            // the base writes.
            if (!double.IsNaN(BidPrice))
                Msg.Set(FixTag.BidPx, BidPrice.ToString(CultureInfo.InvariantCulture));
            if (!double.IsNaN(AskPrice))
                Msg.Set(FixTag.OfferPx, AskPrice.ToString(CultureInfo.InvariantCulture));
            Msg.Set(FixTag.TradeDate, TradeDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
            Msg.Set(FixTag.L2XINT_SettlementOffset, SettlementOffsetDays.ToString(CultureInfo.InvariantCulture));
            if (!string.IsNullOrEmpty(Comments))
                Msg.Set(FixTag.Text, Comments);
            // The base writes the market bid/offer it knows; the trade's own ones win.
            base.ProcessFixMessage(ref Msg, Def);
            if (!double.IsNaN(BidPrice))
                Msg.Set(FixTag.BidPx, BidPrice.ToString(CultureInfo.InvariantCulture));
            if (!double.IsNaN(AskPrice))
                Msg.Set(FixTag.OfferPx, AskPrice.ToString(CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// Copies price, total size and side from a BaseOrder, and the cast truncates the size to
        /// an int. Any other IOrder goes straight to the base.
        /// </summary>
        internal override void ProcessOrder(IOrder orgOrder)
        {
            if (orgOrder is BaseOrder)
            {
                BaseOrder o = (BaseOrder)orgOrder;
                Price = (double)o.Price;
                Size = (int)o.SizeTotal;
                Side = o.Direction;
                // DateTime.MinValue means the order has no date, so the default of today is kept.
                // Otherwise only the date part is taken and the time of day is dropped.
                if (o.OrderDateTime != DateTime.MinValue)
                    TradeDate = o.OrderDateTime.Date;
            }
            base.ProcessOrder(orgOrder);
        }
        #endregion

        public static string Type
        {
            get { return "CTR"; }
        }

        public static OrderType CreateInstance(object[] o)
        {
            return new OrderType_ClientTradeReport(o[0] as InstrumentDefinitionClass);
        }

        public static OrderType IsOrderType(IOrder orgOrder)
        {
            BaseOrder o = orgOrder as BaseOrder;
            if (o != null && o.IsClientTradeReport)
            {
                // Built with no instrument definition; its fields come from the order itself.
                OrderType ot = new OrderType_ClientTradeReport(null);
                ot.ProcessOrder(orgOrder);
                return ot;
            }
            return null;
        }

        #region trade details
        public double Price
        {
            get { return _price; }
            set
            {
                // NaN never equals itself, so assigning NaN while the price is already NaN still
                // raises the validation change.
                if (_price != value)
                {
                    _price = value;
                    FireValidationChanged();
                }
            }
        }

        public double BidPrice { get; set; } = double.NaN;
        public double AskPrice { get; set; } = double.NaN;

        public int Size
        {
            get { return _size; }
            set
            {
                if (_size != value)
                {
                    _size = value;
                    FireValidationChanged();
                }
            }
        }

        public TradeDirection Side
        {
            get { return _side; }
            set
            {
                if (_side != value)
                {
                    _side = value;
                    FireValidationChanged();
                }
            }
        }

        public DateTime TradeDate
        {
            get { return _tradeDate; }
            set { _tradeDate = value; }
        }

        public string BookingType { get; set; }
        public int SettlementOffsetDays { get; set; }
        public string Comments { get; set; }
        #endregion

        #region validation
        /// <summary>
        /// Checks price, size, side and then the base, in that order, and the first failure sets
        /// the message. For example, a size of 0 gives "Invalid Size" even when the side is also
        /// missing.
        /// </summary>
        protected override bool Validate()
        {
            if (double.IsNaN(Price))
            {
                _validationError = "Invalid Price";
                return false;
            }
            if (Size <= 0)
            {
                _validationError = "Invalid Size";
                return false;
            }
            if (Side == TradeDirection.None)
            {
                _validationError = "Side not selected";
                return false;
            }
            return base.Validate();
        }
        #endregion validation
    }
}
