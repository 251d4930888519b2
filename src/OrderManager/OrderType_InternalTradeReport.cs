/*
 * Holds the details of a trade already agreed. ProcessOrder copies price, size, side, account,
 * report sub type and trade date from a BaseOrder. Validate requires a price, a positive size and
 * a side. ProcessFixMessage writes price, trade date, settlement offset and, when present, the sub
 * type, then lets the base add its fields. Price, Size and Side raise FireValidationChanged on
 * change because Validate reads them; TradeDate and the plain properties do not. The booking,
 * swap, party and commission properties are only held here and are not read by any code in this
 * class.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using CALRIRIX.Business.OrderManager.CommissionOverride;
using CALRIRIX.Business.PartyDetailsManagement;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    /// <summary>
    /// Report of a trade already done with a counterparty (on or off book). It carries the trade's
    /// own price, size, side and date rather than working in the market.
    /// </summary>
    [DebuggerDisplay("{DisplayName} : {Size} @ {Price}")]
    public class OrderType_InternalTradeReport : OrderType_Order, IValidatable
    {
        #region members
        /// <summary>
        /// NaN means no price yet. This field, a size of zero and side None each make Validate
        /// fail.
        /// </summary>
        private double _price = double.NaN;
        private int _size;
        private TradeDirection _side = TradeDirection.None;
        /// <summary>
        /// Defaults to the date on which the object is built. It keeps that value when the source
        /// order carries no time.
        /// </summary>
        private DateTime _tradeDate = DateTime.Today;
        #endregion

        public OrderType_InternalTradeReport(InstrumentDefinitionClass def) : base(def) { }

        #region static members
        internal override string DisplayName { get { return "Trade Report"; } }
        /// <summary>
        /// Unlike the limit types, the ID is this class's own code, Type ("TR").
        /// </summary>
        internal override string OrderTypeID { get { return Type; } }
        #endregion

        #region message processing
        internal override void ProcessFixMessage(ref FixMessage Msg, InstrumentDefinitionClass Def)
        {
            // The price guard comes first, so an unset price throws before any tag is written.
            if (double.IsNaN(Price))
            {
                throw new InvalidOperationException("Price not set");
            }
            Msg.Set(FixTag.Price, Price.ToString(CultureInfo.InvariantCulture));
            // The trade date is formatted as yyyyMMdd with the invariant culture, so the machine's
            // locale never changes the digits or calendar.
            Msg.Set(FixTag.TradeDate, TradeDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
            // Always written. When no offset was set, the value is 0.
            Msg.Set(FixTag.L2XINT_SettlementOffset, SettlementOffsetDays.ToString(CultureInfo.InvariantCulture));
            // The sub type tag is optional and is left out when TradeType is null or empty.
            if (!string.IsNullOrEmpty(TradeType))
                Msg.Set(FixTag.TradeReportSubType, TradeType);
            base.ProcessFixMessage(ref Msg, Def);
        }
        internal override void ProcessOrder(IOrder orgOrder)
        {
            if (orgOrder is BaseOrder)
            {
                BaseOrder o = (BaseOrder)orgOrder;
                // The price is converted to double and SizeTotal is cast to int. An order that is
                // not a BaseOrder leaves every field at its default and only reaches the base
                // step.
                Price = (double)o.Price;
                Size = (int)o.SizeTotal;
                Side = o.Direction;
                Account = o.Account;
                TradeType = o.TradeReport;
                // DateTime.MinValue marks an order with no time; in that case the default trade
                // date is kept. Only the date part is copied, so the time of day is dropped.
                if (o.OrderDateTime != DateTime.MinValue)
                    TradeDate = o.OrderDateTime.Date;
            }
            base.ProcessOrder(orgOrder);
        }
        #endregion

        public static string Type
        {
            get { return "TR"; }
        }

        public static OrderType CreateInstance(object[] o)
        {
            return new OrderType_InternalTradeReport(o[0] as InstrumentDefinitionClass);
        }

        /// <summary>
        /// Matches trade reports (a trade report sub type is set) that are not client trade
        /// reports.
        /// </summary>
        public static OrderType IsOrderType(IOrder orgOrder)
        {
            BaseOrder o = orgOrder as BaseOrder;
            // A client trade report fails this test even when its sub type is set, so it never
            // comes back as this type.
            if (o != null && !string.IsNullOrEmpty(o.TradeReport) && !o.IsClientTradeReport)
            {
                OrderType ot = new OrderType_InternalTradeReport(null);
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
                if (_price != value)
                {
                    _price = value;
                    FireValidationChanged();
                }
            }
        }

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
            // No change check or event here, since Validate never reads the trade date.
            set { _tradeDate = value; }
        }

        public string Account { get; set; }
        public string BookingType { get; set; }
        public string TradeType { get; set; }
        public int SettlementOffsetDays { get; set; }
        /// <summary>
        /// Null when not known.
        /// </summary>
        public bool? Local { get; set; }
        public bool IsSwap { get; set; }
        public bool IsBedAndIsa { get; set; }
        public IPartyDetails PartyDetails { get; set; }
        public CommissionType CommissionType { get; set; }
        public decimal CommissionAmount { get; set; }
        public string CommissionComment { get; set; }
        #endregion

        #region validation
        /// <summary>
        /// The first failing check wins. A trade with a price, size 0 and a side fails with
        /// "Invalid Size". One with no price fails with "Invalid Price" whatever its size.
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
