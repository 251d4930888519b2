/*
 * Keeps one trade-book order, filled in one of three ways: from an execution report or download
 * line, from a ticket about to be sent (instrument definition plus order type), or as a wave
 * copied from a parent order. The two ticket paths share SetFromOrderType for price, stop, peg,
 * floor and time-in-force fields. A report only overwrites the fields whose tags it carries, so
 * repeated reports update the same order in place. Apart from the server's status, a request
 * status tracks pending new, cancel or replace requests; each report resets it to "0". Properties
 * return the stored values or derive flags, status names and display strings from them. Listeners
 * hear about replacements through OrderUpdateEvent and about parameter changes through
 * AlgorithmicParamsUpdated; Clone drops both sets of listeners.
 */
using System;
using System.Globalization;
using CALRIRIX.Business.Algos.Trade;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.TradeBook.DataModel
{
    /// <summary>
    /// An order of the trade book, built from an execution report or from a ticket that is being
    /// sent. Numbers are kept next to the strings they came from; the display strings are formatted
    /// for the order's exchange.
    /// </summary>
    public class BaseOrder : IBaseOrder, IOrder, ITradeBookObject, ICloneable
    {
        /// <summary>
        /// Set only by the constructor; the parameterless constructor passes null, so it can be
        /// null here.
        /// </summary>
        private readonly IUserManager _userManager;

        private string _clientOrderId;
        private string _originalClientOrderId;
        private string _orderId;
        /// <summary>
        /// Falls back to the order id when the report carries no non-empty deal id.
        /// </summary>
        private string _dealId;
        private string _execId;
        private string _statusCode;
        /// <summary>
        /// Starts at "0", the settled value, so a new order shows no pending request until one is
        /// set.
        /// </summary>
        private string _currentOrderStatus = "0";
        private string _currentOrderStatusRejectReason;
        private string _rejectionReason;

        private string _account;
        private string _originalL2Account;
        private string _client;
        private string _senderCompId;
        private string _senderSubId;
        private string _siteType;
        private string _channel;
        private string _betInputUser;
        private bool _betInputFlag;
        private bool _clientTrade;
        private bool _smartRouted;
        private string _datedFlag;

        private string _symbol;
        private string _symbolSfx;
        private string _name;
        private string _symbolName;
        private string _securityType;
        private string _securityId;
        private string _idSource;
        private string _currency;

        /// <summary>
        /// Every assignment creates a new OrderSide and none assigns null, so Direction can read
        /// _side.Direction without a null check. It starts as None until a Side tag, a ticket side
        /// or a parent supplies one.
        /// </summary>
        private OrderSide _side = new OrderSide(TradeDirection.None);
        /// <summary>
        /// Ignore stands for "no stop trigger side"; ParseDirection also returns it for values it
        /// cannot map.
        /// </summary>
        private TradeDirection _stopSide = TradeDirection.Ignore;
        private string _orderTypeAsString;
        private string _orderTypeLiteral;
        private string _execInst;
        private string _pegScope;
        private string _pegDifferenceAsString;
        /// <summary>
        /// Numeric copy of _pegDifferenceAsString: NaN when the received text does not parse, 0
        /// until a peg is seen.
        /// </summary>
        private double _pegDifference;
        private string _timeInForceAsString;
        private string _l2IntraDayAuction;
        /// <summary>
        /// DateTime.MinValue means no expiry; Period then shows an empty string for a GTD order.
        /// </summary>
        private DateTime _expirationTime = DateTime.MinValue;
        private string _serverSideExpiryTime;
        private string _tradeReport;

        private decimal _sizeTotal;
        private decimal _maxFloorSize;
        /// <summary>
        /// Separates a floor of zero (hidden order) from no floor at all. With the flag set, a
        /// floor of 0 makes IsHiddenOrder true and a floor of 100 makes IsIceberg true. With it
        /// cleared, both are false.
        /// </summary>
        private bool _maxFloorSet;
        private decimal _sizeFilled;
        private decimal _sizeLeft;
        /// <summary>
        /// The price exactly as received or set by a ticket. The Price setter changes only _price
        /// and its string, so the two can differ until the next report with a Price tag.
        /// </summary>
        private decimal _priceRaw;
        private decimal _price;
        private string _priceString;
        private decimal _stopPrice;
        private string _stopPriceString;
        private decimal _averagePrice;
        private string _averagePriceString;

        private string _stopType;
        private string _stopLevel;
        private string _limitLevel;
        /// <summary>
        /// NaN means the order carries no distance; a ticket copies its OTC distances here as
        /// given.
        /// </summary>
        private double _stopDistance = double.NaN;
        private double _limitDistance = double.NaN;

        private string _icebergPublicCode = string.Empty;
        private bool _icebergParked;
        private bool _isParentOrder;

        private string _transactionTime;
        /// <summary>
        /// MinValue marks "not yet set". Initialise fills the creation time only once but moves
        /// _lastUpdate on every report.
        /// </summary>
        private DateTime _orderDateTime = DateTime.MinValue;
        private DateTime _lastUpdate = DateTime.MinValue;

        private decimal _currentSymbolPrice;
        /// <summary>
        /// NaN until SetCurrentSymbolPrice has both a market price and an order price to compare.
        /// </summary>
        private double _ticksDelta = double.NaN;

        private string _algorithmicTradeParams;
        private AlgorithmicTrade _algorithmicTrade;

        #region Constructors
        /// <summary>
        /// Leaves the user manager null.
        /// </summary>
        public BaseOrder()
            : this(null)
        {
        }

        public BaseOrder(IUserManager userManager)
        {
            _userManager = userManager;
        }
        #endregion

        #region Events
        public event TwoParamsDelegate<IOrder, IOrder> OrderUpdateEvent;

        /// <summary>
        /// Raised when the algorithmic parameters of the order change.
        /// </summary>
        public event EventHandler<AlgoOrderUpdatedEventArgs> AlgorithmicParamsUpdated;

        /// <summary>
        /// Tells the listeners of this order that newOrder now stands for it (newOrder may be this
        /// order itself when it was updated in place).
        /// </summary>
        public void FireOrderUpdateEvent(IOrder newOrder)
        {
            // The delegate is copied first so that a listener removing itself between the null
            // check and the call cannot leave a null invocation.
            var handler = OrderUpdateEvent;
            if (handler != null)
                handler(this, newOrder);
        }
        #endregion

        #region Initialise
        /// <summary>
        /// Fills the order from an execution report (or a trade book download line).
        /// </summary>
        public void Initialise(FixMessage message)
        {
            // A null report leaves every field as it was.
            if (message == null)
                return;

            string value;

            // Each field below changes only when its tag is present (unless noted), so a later
            // report missing a tag keeps the value an earlier report set.
            _clientOrderId = Utils.GetCurrentClientOrderId(message);
            if (message.TryGet(FixTag.OrigClientOrderID, out value))
                _originalClientOrderId = value;
            if (message.TryGet(FixTag.OrderID, out value))
                _orderId = value;
            // Uses the _orderId just read, or the previous one when this report has no OrderID
            // tag.
            _dealId = message.TryGet(FixTag.Dealid, out value) && !string.IsNullOrEmpty(value) ? value : _orderId;
            if (message.TryGet(FixTag.ExecID, out value))
                _execId = value;

            if (message.TryGet(FixTag.OrdStatus, out value))
                _statusCode = value;
            // A report settles whatever request was pending on the order.
            _currentOrderStatus = "0";
            // The reject reason of a pending request is cleared together with its status.
            _currentOrderStatusRejectReason = null;
            if (message.TryGet(FixTag.Text, out value))
                _rejectionReason = value;

            // _account goes through Utils.GetAccount, while _originalL2Account keeps the raw
            // Account tag value.
            _account = Utils.GetAccount(message);
            if (message.TryGet(FixTag.Account, out value))
                _originalL2Account = value;
            // The sender comp id fills both the client and the sender fields; the ticket path does
            // the same with the user name.
            if (message.TryGet(FixTag.SenderCompID, out value))
            {
                _client = value;
                _senderCompId = value;
            }
            if (message.TryGet(FixTag.SenderSubID, out value))
                _senderSubId = value;
            if (message.TryGet(FixTag.AccountSiteType, out value))
                _siteType = value;
            if (message.TryGet(FixTag.OptionalDataCountryOfIssue, out value))
                _channel = value;
            if (message.TryGet(FixTag.InitiatorUserID, out value))
                _betInputUser = value;
            // Either tag's presence is enough, and nothing here sets the flag back to false, so a
            // later report without these tags keeps it set.
            if (message.Exists(FixTag.L2XINT_BetInputTimestamp) || message.Exists(FixTag.BetInputStatus))
                _betInputFlag = true;
            // Any value other than "OMNIBUS" clears the flag. A report without the tag leaves it
            // unchanged.
            if (message.TryGet(FixTag.IGClientTrade, out value))
                _clientTrade = value == "OMNIBUS";
            // Both "Y" and "1" count as smart routed; any other value clears the flag.
            if (message.TryGet(FixTag.SOR_Flag, out value))
                _smartRouted = value == "Y" || value == "1";
            if (message.TryGet(FixTag.DatedAccount, out value))
                _datedFlag = value;

            if (message.TryGet(FixTag.Symbol, out value))
                _symbol = value;
            // The symbol suffix wins; the Exchange tag is used only when the suffix is absent or
            // empty. If both are empty, the previous suffix stays.
            if (message.TryGet(FixTag.SymbolSfx, out value) && !string.IsNullOrEmpty(value))
                _symbolSfx = value;
            else if (message.TryGet(FixTag.Exchange, out value) && !string.IsNullOrEmpty(value))
                _symbolSfx = value;
            if (message.TryGet(FixTag.SecurityDesc, out value))
                _name = value;
            // Recomputed on every report, unlike the tag-guarded fields, so a report without
            // Symbol or description tags replaces the name with whatever GetSymbolName returns.
            _symbolName = GetSymbolName(message);
            if (message.TryGet(FixTag.SecurityType, out value))
                _securityType = value;
            if (message.TryGet(FixTag.SecurityID, out value))
                _securityId = value;
            if (message.TryGet(FixTag.IDSource, out value))
                _idSource = value;
            if (message.TryGet(FixTag.Currency, out value))
                _currency = value;

            if (message.Exists(FixTag.Side))
                _side = new OrderSide(Utils.GetDirection(message));
            // The trigger type is read as a numeric TradeDirection; non-numeric or undefined
            // values become Ignore.
            if (message.TryGet(FixTag.StopTriggerType, out value))
                _stopSide = ParseDirection(value);
            if (message.TryGet(FixTag.OrdType, out value))
                _orderTypeAsString = value;
            if (message.TryGet(FixTag.OrdType_BIVAS_Extension, out value))
                _orderTypeLiteral = value;
            if (message.TryGet(FixTag.ExecInst, out value))
                _execInst = value;
            if (message.TryGet(FixTag.PegScope, out value))
                _pegScope = value;
            // The text is kept as sent even when it does not parse, in which case the number
            // becomes NaN.
            if (message.TryGet(FixTag.PegOffsetValue, out value))
            {
                _pegDifferenceAsString = value;
                if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _pegDifference))
                    _pegDifference = double.NaN;
            }
            if (message.TryGet(FixTag.TimeInForce, out value))
                _timeInForceAsString = value;
            if (message.TryGet(FixTag.IsIntraDayAuction, out value))
                _l2IntraDayAuction = value;
            // An ExpireTime value is stored both raw and parsed. When neither it nor an
            // eight-digit ExpireDate parses, the previous expiry stays.
            if (message.TryGet(FixTag.ExpireTime, out value) && !string.IsNullOrEmpty(value))
            {
                _serverSideExpiryTime = value;
                _expirationTime = Utils.ParseDateTime(value);
            }
            // Else the date alone, as the GTD ticket writes it (TimeInForce_GTD).
            else if (DateTime.TryParseExact(message.Get(FixTag.ExpireDate), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime expiryDate))
                _expirationTime = expiryDate;
            if (message.TryGet(FixTag.TradeReportSubType, out value))
                _tradeReport = value;

            if (message.TryGet(FixTag.OrderQty, out value))
                _sizeTotal = Utils.ParseSize(value);
            // Because of the short-circuit, DisplayQty is read only when MaxFloor is absent. An
            // empty value clears the floor flag, so the order is then neither iceberg nor hidden.
            if (message.TryGet(FixTag.MaxFloor, out value) || message.TryGet(FixTag.DisplayQty, out value))
            {
                _maxFloorSet = !string.IsNullOrEmpty(value);
                _maxFloorSize = Utils.ParseSize(value);
            }
            if (message.TryGet(FixTag.CumQty, out value))
                _sizeFilled = Utils.ParseSize(value);
            // With LeavesQty the left size is taken as sent. With neither LeavesQty nor CumQty,
            // the whole total is left: OrderQty 500 gives 500 left. With CumQty but no LeavesQty,
            // the previous left size stays.
            if (message.TryGet(FixTag.LeavesQty, out value))
                _sizeLeft = Utils.ParseSize(value);
            else if (!message.Exists(FixTag.CumQty))
                _sizeLeft = _sizeTotal;

            // The string is kept exactly as received for formatting. _price is reset to the parsed
            // value, discarding any value set through the Price setter.
            if (message.TryGet(FixTag.Price, out value))
            {
                _priceString = value;
                CommonUtils.TryParseDecimal(value, out _priceRaw);
                _price = _priceRaw;
            }
            if (message.TryGet(FixTag.StopPx, out value))
            {
                _stopPriceString = value;
                // The received text is kept in _stopPriceString for StopPriceAsString, which shows
                // it only while the parsed stop price is positive.
                CommonUtils.TryParseDecimal(value, out _stopPrice);
            }
            if (message.TryGet(FixTag.AvgPx, out value))
            {
                _averagePriceString = value;
                CommonUtils.TryParseDecimal(value, out _averagePrice);
            }

            if (message.TryGet(FixTag.StopType, out value))
                _stopType = value;
            if (message.TryGet(FixTag.StopLevel, out value))
                _stopLevel = value;
            if (message.TryGet(FixTag.LimitLevel, out value))
                _limitLevel = value;
            // Distances that do not parse become NaN, the same value that means "no distance".
            if (message.TryGet(FixTag.StopDistance, out value))
                _stopDistance = ParseDouble(value);
            if (message.TryGet(FixTag.LimitDistance, out value))
                _limitDistance = ParseDouble(value);

            // Guards against a null value so IcebergPublicCode never has to handle null from this
            // path.
            if (message.TryGet(FixTag.SecondaryOrderID, out value))
                _icebergPublicCode = value ?? string.Empty;
            // Only the exact value "PARKED" marks the iceberg parked; any other value un-parks it.
            if (message.TryGet(FixTag.ClickSeqNum, out value))
                _icebergParked = value == "PARKED";
            // Parent order ids carry '*' where other ids carry '-' (UserManager.NewOrderID).
            _isParentOrder = _orderTypeAsString == OrderType_Parent.Type
                || (_clientOrderId != null && _clientOrderId.IndexOf('*') >= 0);

            if (message.TryGet(FixTag.TransactTime, out value))
            {
                _transactionTime = value;
                string transactDate;
                // When a TransactDate is present it is prefixed to the TransactTime text before
                // parsing, so the date and time parse together.
                var created = message.TryGet(FixTag.TransactDate, out transactDate)
                    ? Utils.ParseDateTime(transactDate + value)
                    : Utils.ParseDateTime(value);
                // The first report with a transaction time fixes the creation time; later reports
                // only move the last update.
                if (_orderDateTime == DateTime.MinValue)
                    _orderDateTime = created;
                _lastUpdate = created;
            }
            // OrigTime, when present, overrides the last-update time taken from TransactTime.
            if (message.TryGet(FixTag.OrigTime, out value) && !string.IsNullOrEmpty(value))
                _lastUpdate = Utils.ParseDateTime(value);
            // Without any usable time, the local clock stands in for the last update, and the
            // creation time falls back to the same value.
            if (_lastUpdate == DateTime.MinValue)
                _lastUpdate = DateTime.Now;
            if (_orderDateTime == DateTime.MinValue)
                _orderDateTime = _lastUpdate;

            // The event fires only when the parameter string differs from the stored one, and
            // after it is stored, so listeners read the new value. Repeating the same string
            // raises nothing.
            if (message.TryGet(FixTag.AlgorithmicTradeParamsString, out value) && value != _algorithmicTradeParams)
            {
                _algorithmicTradeParams = value;
                var handler = AlgorithmicParamsUpdated;
                if (handler != null)
                    handler(this, new AlgoOrderUpdatedEventArgs(this));
            }
        }

        /// <summary>
        /// Fills the order from a ticket that is about to be sent; the order then waits for its
        /// first execution report.
        /// </summary>
        public void Initialise(string clordid, InstrumentDefinitionClass def, bool isSmart, string userName, string account, string biUser, IOrderSide orderSide, OrderType orderType, decimal quantity, bool isClientTrade, string statusCode, double otcStopDistance, double otcLimitDistance, string accountSiteType, string stopType)
        {
            // Unlike the report path, these fields are all set unconditionally, so the call is
            // meant for a fresh order rather than an update.
            _clientOrderId = clordid;
            _smartRouted = isSmart;
            _client = userName;
            _senderCompId = userName;
            _account = account;
            _originalL2Account = account;
            _betInputUser = biUser;
            // A bet-input user name alone is enough to flag the order as bet input.
            _betInputFlag = !string.IsNullOrEmpty(biUser);
            _clientTrade = isClientTrade;
            _statusCode = statusCode;
            // The request status starts at the given code and stays there until the first report
            // resets it to "0".
            _currentOrderStatus = statusCode;
            _siteType = accountSiteType;
            _stopType = stopType;
            _stopDistance = otcStopDistance;
            _limitDistance = otcLimitDistance;
            _sizeTotal = quantity;
            _sizeLeft = quantity;
            _sizeFilled = 0;

            // A null side keeps the current side (None on a new order).
            if (orderSide != null)
                _side = new OrderSide(orderSide.Direction);

            // Without a definition, the instrument fields stay as they were.
            if (def != null)
            {
                _symbol = def.Symbol;
                _symbolSfx = def.SymbolSfx;
                _name = def.Name;
                // A definition with Symbol "ABC" and Name "Alpha" gives "ABC : Alpha". Without a
                // name, the symbol alone is used.
                _symbolName = string.IsNullOrEmpty(def.Name) ? def.Symbol : def.Symbol + " : " + def.Name;
                _securityType = def.SecurityType;
                _idSource = def.IDSource;
                if (def.Currency != null)
                    _currency = def.Currency.IsoCode;
            }

            // Runs after _clientOrderId is assigned because it checks that id for '*' to decide
            // whether the order is a parent.
            SetFromOrderType(orderType);

            _orderDateTime = DateTime.Now;
            _lastUpdate = _orderDateTime;
            // Both the creation and the update time use the local clock here, and the FIX-style
            // transaction time is produced as text.
            _transactionTime = Utils.GetCurrentTimeForFIX();
        }

        /// <summary>
        /// Makes this order a wave (child) of parent: it copies the parent's instrument, account
        /// and side and takes its own id, order type, size and status.
        /// </summary>
        public void InitialiseFromParent(string orderId, Order parent, OrderType orderType, decimal quantity, string statusCode)
        {
            // parent is read without a null check, so it must not be null.
            _clientOrderId = orderId;
            // The parent's client order id becomes this wave's original id, which links the wave
            // back to the parent.
            _originalClientOrderId = parent.ClientOrderId;
            _account = parent.Account;
            _originalL2Account = parent.OriginalL2Account;
            _client = parent.Client;
            _senderCompId = parent.SenderCompID;
            _senderSubId = parent.SenderSubId;
            _siteType = parent.SiteType;
            _channel = parent.Channel;
            _betInputUser = parent.BetInputUser;
            _betInputFlag = parent.IsBetInput;
            _clientTrade = parent.ClientTrade;
            _smartRouted = parent.SmartRouted;
            _datedFlag = parent.DatedFlag;
            _symbol = parent.Symbol;
            _symbolSfx = parent.SymbolSfx;
            _name = parent.Name;
            _symbolName = parent.SymbolName;
            _securityType = parent.SecurityType;
            _securityId = parent.SecurityId;
            _idSource = parent.IDSource;
            _currency = parent.Currency;
            // A new OrderSide is built from the parent's direction, so the two orders do not share
            // one side object.
            _side = new OrderSide(parent.Direction);
            _stopType = parent.StopType;

            _statusCode = statusCode;
            _currentOrderStatus = statusCode;
            _sizeTotal = quantity;
            _sizeLeft = quantity;
            _sizeFilled = 0;
            // SetFromOrderType can mark the order a parent (null order type or '*' in the id),
            // which is why the flag is cleared right after this call.
            SetFromOrderType(orderType);
            // A wave is never itself a parent, whatever its order type.
            _isParentOrder = false;

            _orderDateTime = DateTime.Now;
            _lastUpdate = _orderDateTime;
            _transactionTime = Utils.GetCurrentTimeForFIX();
        }

        /// <summary>
        /// Only the fields an order type supplies are written. A type without a limit price, for
        /// example, leaves any earlier price in place.
        /// </summary>
        private void SetFromOrderType(OrderType orderType)
        {
            // The '*' check repeats the one in the report path, so both paths agree on what a
            // parent id looks like.
            _isParentOrder = orderType == null || orderType is OrderType_Parent
                || (_clientOrderId != null && _clientOrderId.IndexOf('*') >= 0);
            if (orderType == null)
            {
                // A ticket without an order type is the parent of later waves.
                _orderTypeAsString = null;
                return;
            }

            _orderTypeAsString = orderType.OrderTypeID;
            _orderTypeLiteral = orderType.FullName;

            var limit = orderType as IOrderType_LimitPrice;
            // A NaN limit price means none was given, so the stored price is kept.
            if (limit != null && !double.IsNaN(limit.LimitPrice))
                SetPrice((decimal)limit.LimitPrice);
            var stop = orderType as IOrderType_StopPrice;
            if (stop != null && !double.IsNaN(stop.StopPrice))
            {
                _stopPrice = (decimal)stop.StopPrice;
                _stopPriceString = _stopPrice.ToString(CultureInfo.InvariantCulture);
            }
            // Only order types with a stop basis set the trigger side; others keep the current
            // value.
            var stopBasis = orderType as IOrderType_StopBasis;
            if (stopBasis != null)
                _stopSide = stopBasis.Side;
            // A pegged type supplies both the offset, as a number and as invariant text, and the
            // exec instruction that goes with it.
            var peg = orderType as IOrderType_PegDifference;
            if (peg != null)
            {
                _pegDifference = peg.PegDifference;
                _pegDifferenceAsString = peg.PegDifference.ToString(CultureInfo.InvariantCulture);
                _execInst = peg.ExecInstance;
            }
            // A MinValue tranche size means "not set", so it leaves the floor untouched.
            var tranch = orderType as IOrderType_TranchQty;
            if (tranch != null && !tranch.TranchSize.IsMinValue())
            {
                _maxFloorSize = tranch.TranchSize;
                _maxFloorSet = true;
            }
            // Checked after the tranche, so a hidden type always ends with a zero floor and the
            // flag set, even when a tranche size was given.
            if (orderType is IOrderType_Hidden)
            {
                _maxFloorSize = 0;
                _maxFloorSet = true;
            }

            var tif = orderType.TimeInForce;
            if (tif != null)
            {
                _timeInForceAsString = tif.TimeInForceID;
                // Only dated time-in-force types supply an expiry; others keep the current one.
                var dated = tif as ITimeInForce_Date;
                if (dated != null)
                    _expirationTime = dated.Date;
            }
        }

        /// <summary>
        /// Sets the raw price, the working price and the invariant string together so all three
        /// agree after a ticket.
        /// </summary>
        private void SetPrice(decimal price)
        {
            _priceRaw = price;
            _price = price;
            _priceString = price.ToString(CultureInfo.InvariantCulture);
        }
        #endregion

        #region Identity and status
        public string ClientOrderId
        {
            get { return _clientOrderId; }
        }

        public string OriginalClientOrderId
        {
            get { return _originalClientOrderId; }
        }

        public string OrderId
        {
            get { return _orderId; }
        }

        /// <summary>
        /// An empty deal id falls back to the order id here as well, covering orders filled only
        /// through the ticket paths.
        /// </summary>
        public string DealID
        {
            get { return string.IsNullOrEmpty(_dealId) ? _orderId : _dealId; }
        }

        public string ExecID
        {
            get { return _execId; }
        }

        /// <summary>
        /// The order status (FIX OrdStatus, or one of the client "U" codes) the server last sent.
        /// </summary>
        public string StatusCode
        {
            get { return _statusCode; }
        }

        /// <summary>
        /// The state of the last request on the order: "0" when settled, "A"/"6"/"E" while a new,
        /// cancel or replace is pending, "8" when the last request was rejected.
        /// </summary>
        public string currentOrderStatus
        {
            get { return _currentOrderStatus; }
        }

        public string CurrentOrderStatusRejectReason
        {
            get { return _currentOrderStatusRejectReason; }
        }

        /// <summary>
        /// Clears any earlier reject reason and stamps the update time, so a new request never
        /// shows an old rejection.
        /// </summary>
        public void SetCurrentOrderStatus(string newFixOrderStatus)
        {
            _currentOrderStatus = newFixOrderStatus;
            _currentOrderStatusRejectReason = null;
            _lastUpdate = DateTime.Now;
        }

        /// <summary>
        /// Marks the last request rejected ("8") and keeps the reject text. A null message gives a
        /// null reason. The server's own status code is left unchanged.
        /// </summary>
        public void OnOrderCancelReject(FixMessage msg)
        {
            string text = null;
            if (msg != null)
                msg.TryGet(FixTag.Text, out text);
            _currentOrderStatus = "8";
            _currentOrderStatusRejectReason = text;
            _lastUpdate = DateTime.Now;
        }

        public string StatusName
        {
            get
            {
                // Parent orders get their own names for new ("0") and pending cancel ("6"). Every
                // other code falls through to the shared mapping.
                if (_isParentOrder)
                {
                    if (_statusCode == "0")
                        return OrderStatusName.GetSafeTranslatedStatus(OrderStatusName.STATUS_NEW_PARENT);
                    if (_statusCode == "6")
                        return OrderStatusName.GetSafeTranslatedStatus(OrderStatusName.STATUS_PENDING_CANCEL_PARENT);
                }
                return GetOrderStatusName(_statusCode, _icebergParked);
            }
        }

        public string RejectionReason
        {
            // The rejection text is shown only while the server status is Rejected; otherwise the
            // result is empty even if a text was stored.
            get { return _statusCode == OrderStatus.Rejected ? _rejectionReason : string.Empty; }
        }

        /// <summary>
        /// Display name of a status code; a working order that is parked shows as PARKED. Unknown
        /// codes come back as given.
        /// </summary>
        public static string GetOrderStatusName(string code, bool parked)
        {
            // The parked flag affects only code "0". The two OrderStatus.Code labels must be
            // constants distinct from the literal labels, because a switch needs unique constant
            // cases.
            string name;
            switch (code)
            {
                case "0": name = parked ? OrderStatusName.STATUS_NEW_ICEBERG_PARKED : OrderStatusName.STATUS_NEW; break;
                case "1": name = OrderStatusName.STATUS_PARTIALLY_FILLED; break;
                case "2": name = OrderStatusName.STATUS_FILLED; break;
                case "3": name = OrderStatusName.STATUS_DONE_FOR_DAY; break;
                case "4": name = OrderStatusName.STATUS_CANCELLED; break;
                case "5": name = OrderStatusName.STATUS_REPLACED; break;
                case "6": name = OrderStatusName.STATUS_PENDING_CANCEL; break;
                case "7": name = OrderStatusName.STATUS_STOPPED; break;
                case "8": name = OrderStatusName.STATUS_REJECTED; break;
                case "9": name = OrderStatusName.STATUS_SUSPENDED; break;
                case "A": name = OrderStatusName.STATUS_PENDING_NEW; break;
                case "B": name = OrderStatusName.STATUS_CALCULATED; break;
                case "C": name = OrderStatusName.STATUS_EXPIRED; break;
                case "D": name = OrderStatusName.STATUS_ACCEPTED_FOR_BIDDING; break;
                case "E": name = OrderStatusName.STATUS_PENDING_REPLACE; break;
                case "U0": name = OrderStatusName.STATUS_PENDING_CLIENT_TRADE; break;
                case OrderStatus.Code.Filled: name = OrderStatusName.STATUS_BOOKED; break;
                case OrderStatus.Code.FilledManually: name = OrderStatusName.STATUS_BOOKED_MANUALLY; break;
                case "U8": name = OrderStatusName.STATUS_PENDING_CASH; break;
                default: return code;
            }
            return OrderStatusName.GetSafeTranslatedStatus(name);
        }
        #endregion

        #region Account and user
        public string Account
        {
            get { return _account; }
        }

        public string OriginalL2Account
        {
            get { return _originalL2Account; }
        }

        /// <summary>
        /// Returns an empty string rather than null when no client is known.
        /// </summary>
        public string Client
        {
            get { return _client ?? string.Empty; }
        }

        /// <summary>
        /// The only setter among the account fields, so the sender comp id can change after
        /// initialisation.
        /// </summary>
        public string SenderCompID
        {
            get { return _senderCompId; }
            set { _senderCompId = value; }
        }

        public string SenderSubId
        {
            get { return _senderSubId; }
        }

        public string SiteType
        {
            get { return _siteType; }
        }

        public string Channel
        {
            get { return _channel ?? string.Empty; }
        }

        public string BetInputUser
        {
            get { return _betInputUser; }
        }

        public bool IsBetInput
        {
            // True when either a bet-input tag was seen or a bet-input user is known.
            get { return _betInputFlag || !string.IsNullOrEmpty(_betInputUser); }
        }

        public bool ClientTrade
        {
            get { return _clientTrade; }
        }

        public string DatedFlag
        {
            get { return _datedFlag; }
        }

        public bool SmartRouted
        {
            get { return _smartRouted; }
        }
        #endregion

        #region Instrument
        public string Symbol
        {
            get { return _symbol; }
        }

        public string SymbolSfx
        {
            get { return _symbolSfx; }
        }

        public string FilterSymbolSfx
        {
            // Without a symbol, the suffix is returned as it is; otherwise Utils derives the
            // filter exchange from both values.
            get { return string.IsNullOrEmpty(_symbol) ? _symbolSfx : Utils.GetFilterExchangeFromSymbol(_symbol, _symbolSfx); }
        }

        public string Name
        {
            get { return _name; }
        }

        public string SymbolName
        {
            // Falls back to the bare symbol when no composed name was stored.
            get { return string.IsNullOrEmpty(_symbolName) ? _symbol : _symbolName; }
        }

        public string SecurityType
        {
            get { return _securityType; }
        }

        public string SecurityId
        {
            get { return _securityId; }
        }

        public string IDSource
        {
            get { return _idSource; }
        }

        public string Currency
        {
            get { return _currency; }
        }

        public bool IsFX
        {
            get { return HasExchangeAlias("FOREX"); }
        }

        public bool IsOTC
        {
            get { return HasExchangeAlias("OTC"); }
        }

        public bool IsFuture
        {
            get { return HasExchangeAlias("FUTURE"); }
        }

        public bool IsHS
        {
            get { return HasExchangeAlias("HS"); }
        }

        public bool IsLondon
        {
            get { return HasExchangeAlias("LONDON"); }
        }

        /// <summary>
        /// An unknown suffix (no exchange found) makes every alias check false, so IsFX, IsOTC and
        /// the others are all false for it.
        /// </summary>
        private bool HasExchangeAlias(string alias)
        {
            var exchange = Utils.GetExchange(_symbolSfx);
            return exchange != null && exchange.HasAlias(alias);
        }
        #endregion

        #region Side and order type
        public OrderSide Side
        {
            get { return _side; }
        }

        public TradeDirection Direction
        {
            get { return _side.Direction; }
        }

        public TradeDirection StopSide
        {
            get { return _stopSide; }
        }

        public string OrderTypeAsString
        {
            get { return _orderTypeAsString; }
        }

        public string OrderTypeLiteral
        {
            get { return _orderTypeLiteral ?? string.Empty; }
        }

        /// <summary>
        /// The literal the order was sent with, or else the display name of its order type.
        /// </summary>
        public string OrderTypeFriendly
        {
            get
            {
                if (!string.IsNullOrEmpty(_orderTypeLiteral))
                    return _orderTypeLiteral;
                // When no literal was stored, the order type is rebuilt from this order's own
                // fields to get its display name. Failing that, the raw type id is used, or an
                // empty string.
                var orderType = OrderManager.OrderTypes.ClassFactory.GetOrderTypeFromOrder(this);
                return orderType != null ? orderType.ToString() : (_orderTypeAsString ?? string.Empty);
            }
        }

        public string ExecInst
        {
            get { return _execInst; }
        }

        /// <summary>
        /// The peg scope (tag 840); empty when the order has none (plain pegs send no scope).
        /// </summary>
        public string PegScope
        {
            get { return _pegScope ?? string.Empty; }
        }

        public double PegDifference
        {
            get { return _pegDifference; }
        }

        public string PegDifferenceAsString
        {
            get { return _pegDifferenceAsString ?? string.Empty; }
        }

        public bool IsPeggedTradeType
        {
            get { return _orderTypeAsString == OrderType.Pegged; }
        }

        public bool IsStopOrder
        {
            get { return _orderTypeAsString == OrderType.Stop || _orderTypeAsString == OrderType.Stop_limit; }
        }

        public bool IsRSPTradeType
        {
            // Either a previously-quoted order type or an exchange carrying the RSP alias marks
            // the order as RSP.
            get { return _orderTypeAsString == OrderType.Previously_quoted || HasExchangeAlias("RSP"); }
        }

        public bool IsParentOrder
        {
            get { return _isParentOrder; }
        }

        public bool IsIceberg
        {
            get { return _maxFloorSet && _maxFloorSize > 0; }
        }

        public bool IsHiddenOrder
        {
            get { return _maxFloorSet && _maxFloorSize == 0; }
        }

        public string IcebergPublicCode
        {
            get { return _icebergPublicCode ?? string.Empty; }
        }

        public bool IsIcebergParked
        {
            get { return _icebergParked; }
        }

        public string TradeReport
        {
            get { return _tradeReport ?? string.Empty; }
        }

        /// <summary>
        /// Off-book trade report (any trade report sub type other than "OC").
        /// </summary>
        public bool IsOffBook
        {
            // Any non-empty sub type other than "OC" counts as off book, so IsOffBook and
            // IsOffBook_OC are never both true.
            get { return !string.IsNullOrEmpty(_tradeReport) && _tradeReport != "OC"; }
        }

        /// <summary>
        /// On-book trade report (sub type "OC").
        /// </summary>
        public bool IsOffBook_OC
        {
            get { return _tradeReport == "OC"; }
        }

        public bool IsClientTradeReport
        {
            // Either the client-trade-report order type or the server status "U0" marks the order.
            get { return _orderTypeAsString == OrderType_ClientTradeReport.Type || _statusCode == "U0"; }
        }

        public string StopType
        {
            get { return _stopType; }
        }

        public string StopLevel
        {
            get { return _stopLevel; }
        }

        public string LimitLevel
        {
            get { return _limitLevel; }
        }

        public double StopDistance
        {
            get { return _stopDistance; }
        }

        public double LimitDistance
        {
            get { return _limitDistance; }
        }
        #endregion

        #region Time in force
        public string TimeInForceAsString
        {
            get { return _timeInForceAsString; }
        }

        public string L2IntraDayAuction
        {
            get { return _l2IntraDayAuction; }
        }

        public DateTime ExpirationTime
        {
            get { return _expirationTime; }
        }

        /// <summary>
        /// The expiry time (tag 126) exactly as the server sent it.
        /// </summary>
        public string ServerSideExpiryTime
        {
            get { return _serverSideExpiryTime; }
        }

        /// <summary>
        /// How long the order lasts: GTC, the expiry time of a GTD order, or DAY.
        /// </summary>
        public string Period
        {
            get
            {
                // Any other value, including null, shows as DAY. A GTD order without an expiry
                // shows an empty string.
                switch (_timeInForceAsString)
                {
                    case GeneralFunctionLibrary.TimeInForce.GoodTillCancel:
                        return "GTC";
                    case GeneralFunctionLibrary.TimeInForce.GoodTillDate:
                        return _expirationTime != DateTime.MinValue ? _expirationTime.ToString(Utils.DATETIME_FORMAT) : string.Empty;
                    default:
                        return "DAY";
                }
            }
        }
        #endregion

        #region Sizes
        public decimal SizeTotal
        {
            get { return _sizeTotal; }
            // Setting the total does not recompute the left or filled sizes.
            set { _sizeTotal = value; }
        }

        public string SizeAsString
        {
            get
            {
                // An iceberg shows its total and its visible floor joined by a backslash; other
                // orders show the total alone.
                return IsIceberg
                    ? Utils.SizeToString(_sizeTotal) + " \\ " + Utils.SizeToString(_maxFloorSize)
                    : Utils.SizeToString(_sizeTotal);
            }
        }

        public decimal MaxFloorSize
        {
            get { return _maxFloorSize; }
        }

        public decimal SizeFilled
        {
            get { return _sizeFilled; }
        }

        public string SizeFilledAsString
        {
            get { return Utils.SizeToString(_sizeFilled); }
        }

        public decimal SizeLeft
        {
            get { return _sizeLeft; }
        }

        public string SizeLeftAsString
        {
            get { return Utils.SizeToString(_sizeLeft); }
        }
        #endregion

        #region Prices
        public decimal PriceRaw
        {
            get { return _priceRaw; }
        }

        public decimal Price
        {
            get { return _price; }
            // Only the working price and its string change; PriceRaw keeps the received value
            // until the next report.
            set
            {
                _price = value;
                _priceString = value.ToString(CultureInfo.InvariantCulture);
            }
        }

        public string PriceAsString
        {
            get
            {
                // A pegged order is formatted even without a price string, and FormatPrice gets
                // this order as an extra argument. Other orders without a price show nothing.
                if (string.IsNullOrEmpty(_priceString) && !IsPeggedTradeType)
                    return string.Empty;
                return Utils.FormatPrice(_symbolSfx, _priceString, this);
            }
        }

        public decimal StopPrice
        {
            get { return _stopPrice; }
        }

        public string StopPriceAsString
        {
            // A zero or negative stop price shows as empty rather than as a formatted 0.
            get { return _stopPrice > 0 ? Utils.FormatPrice(_symbolSfx, _stopPriceString) : string.Empty; }
        }

        public decimal AveragePrice
        {
            get { return _averagePrice; }
        }

        public string AveragePriceAsString
        {
            get { return _averagePrice > 0 ? Utils.FormatAveragePrice(_symbolSfx, _averagePriceString) : string.Empty; }
        }

        /// <summary>
        /// True for working orders with a price, whose distance to the market is shown.
        /// </summary>
        public bool NeedsPricingInformation
        {
            get
            {
                // Needs a non-parent order with size left, a limit or stop price, and a working or
                // pending status: new, partially filled, replaced, pending new or pending replace.
                return !_isParentOrder && _sizeLeft > 0 && (_price != 0 || _stopPrice != 0)
                    && (_statusCode == "0" || _statusCode == "1" || _statusCode == "5" || _statusCode == "A" || _statusCode == "E");
            }
        }

        public decimal CurrentSymbolPrice
        {
            get { return _currentSymbolPrice; }
        }

        public double TicksDelta
        {
            get { return _ticksDelta; }
        }

        public string TicksDeltaAsString
        {
            // NaN shows as empty. Otherwise at most two decimals appear, in the user's culture:
            // 2.5 ticks shows as "2.5".
            get { return double.IsNaN(_ticksDelta) ? string.Empty : _ticksDelta.ToString("0.##", CultureInfo.CurrentCulture); }
        }

        /// <summary>
        /// Takes the latest market price of the symbol and works out how many ticks the order
        /// price (the stop price for stops) is away from it.
        /// </summary>
        public void SetCurrentSymbolPrice(decimal price, decimal tickSize)
        {
            // A stop order is measured from its stop price and any other order from its limit
            // price. Order 101.50, market 101.00, tick 0.25 gives (101.50 - 101.00) / 0.25 = 2
            // ticks above the market; a negative result means below it. A zero price or a tick
            // size that is not positive gives NaN and avoids dividing by zero.
            _currentSymbolPrice = price;
            var orderPrice = IsStopOrder ? _stopPrice : _price;
            if (price == 0 || orderPrice == 0 || tickSize <= 0)
                _ticksDelta = double.NaN;
            else
                _ticksDelta = (double)((orderPrice - price) / tickSize);
        }
        #endregion

        #region Times
        public string TransactionTime
        {
            get { return _transactionTime; }
        }

        public DateTime OrderDateTime
        {
            get { return _orderDateTime; }
        }

        public DateTime LastUpdate
        {
            get { return _lastUpdate; }
            // The setter lets callers stamp the update time without going through a report.
            set { _lastUpdate = value; }
        }
        #endregion

        #region Algorithmic orders
        public bool IsAlgoOrder
        {
            // True with either a parameter string or a parameter object, so an order built only
            // from a ticket can count as algorithmic once AlgorithmicTrade is set.
            get { return !string.IsNullOrEmpty(_algorithmicTradeParams) || _algorithmicTrade != null; }
        }

        /// <summary>
        /// The algorithmic parameters as sent (FIX AlgorithmicTradeParamsString, strategy XML).
        /// </summary>
        public string AlgorithmicTradeParams
        {
            get { return _algorithmicTradeParams; }
        }

        /// <summary>
        /// The parameters of an algorithmic order, read from AlgorithmicTradeParams by the strategy's
        /// order class. Setting a new value raises AlgorithmicParamsUpdated.
        /// </summary>
        public AlgorithmicTrade AlgorithmicTrade
        {
            get { return _algorithmicTrade; }
            set
            {
                // Only a different object raises the event; assigning the same object again does
                // not, while assigning null after an object does.
                if (ReferenceEquals(_algorithmicTrade, value))
                    return;
                _algorithmicTrade = value;
                var handler = AlgorithmicParamsUpdated;
                if (handler != null)
                    handler(this, new AlgoOrderUpdatedEventArgs(this));
            }
        }
        #endregion

        #region Helpers
        private static TradeDirection ParseDirection(string value)
        {
            int side;
            // Enum.IsDefined is passed a byte, which matches only while TradeDirection's
            // underlying type is byte. Numbers outside the enum return Ignore.
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out side) && Enum.IsDefined(typeof(TradeDirection), (byte)side))
                return (TradeDirection)side;
            return TradeDirection.Ignore;
        }

        private static double ParseDouble(string value)
        {
            double result;
            // Invariant parsing, so a decimal point is expected whatever the user's culture;
            // failure gives NaN.
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : double.NaN;
        }

        private static string GetSymbolName(FixMessage message)
        {
            string symbol, text;
            // symbol stays null when the report has no Symbol tag.
            message.TryGet(FixTag.Symbol, out symbol);
            // InstrSymbol wins: "ABC" with text "Alpha" gives "ABC : Alpha". A SecurityDesc is
            // used next unless it is "FUT", "OPT" or "MLEG", which leaves the symbol alone.
            if (message.TryGet(FixTag.InstrSymbol, out text) && !string.IsNullOrWhiteSpace(text))
                return symbol + " : " + text;
            if (message.TryGet(FixTag.SecurityDesc, out text) && !string.IsNullOrWhiteSpace(text) && text != "FUT" && text != "OPT" && text != "MLEG")
                return string.IsNullOrEmpty(symbol) ? text : symbol + " : " + text;
            return symbol;
        }

        /// <summary>
        /// A copy of the order without the listeners of this one.
        /// </summary>
        public object Clone()
        {
            // The copy is shallow, so reference fields such as the algorithmic trade object are
            // shared. Only the side is rebuilt.
            var clone = (BaseOrder)MemberwiseClone();
            clone._side = new OrderSide(_side.Direction);
            // Clearing both events keeps the copy from calling the original order's listeners.
            clone.OrderUpdateEvent = null;
            clone.AlgorithmicParamsUpdated = null;
            return clone;
        }

        public override string ToString()
        {
            // Uses invariant formatting and the price text as received: client order id, direction
            // name, symbol, total size@price, then the status code in brackets.
            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}@{4} [{5}]", _clientOrderId, Utils.GetDirectionName(Direction), _symbol, _sizeTotal, _priceString, _statusCode);
        }
        #endregion
    }
}
