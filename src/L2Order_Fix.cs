using System;
using System.Globalization;
using CALRIRIX.Business.AccountManagement;
using CALRIRIX.Business.Hedging;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.Business.OrderManager.CommissionOverride;
using CALRIRIX.Business.Pricing.L1;
using CALRIRIX.Business.SORLookupService;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using OrderTypeFactory = CALRIRIX.Business.OrderManager.OrderTypes.ClassFactory;

namespace CALRIRIX.Business
{
    /// <summary>
    /// Order sent as a FIX message: NewOrderSingle (35=D) for a new order, replace (35=G) for an
    /// amend and cancel (35=F) for a delete. It is the exchange (DMA) order itself and the base of
    /// the OTC, bet-input, FX, future, RSP, algo, stacked and split orders, which override the
    /// message steps (CreateMessage, NewSingleOrder, OrderAmend, OrderCancel, SetStopsAndLimits,
    /// ProcessAccountDetails). Placeholders such as &lt;CLORDID&gt; and &lt;SYMBOL&gt; are filled
    /// later by L2Order and the order manager.
    /// </summary>
    public class L2Order_Fix : L2Order, IL2Order_Fix
    {
        #region Fields

        protected OrderType _OrderType;
        protected bool? _forceOpen;
        /// <summary>
        /// The trade-book record made for the order when it was last placed.
        /// </summary>
        protected BaseOrder _MyOrder;

        private readonly IExposureHedgeMsgLayer _exposureHedgeMessageLayer;
        private object _originalOrderDetails;
        private IAllocationIdentifier _accountProfile;
        private IAllocationIdentifier _subAccountProfile;
        private string _poaDecisionMaker;
        private string _accountSiteType;
        private bool _controlledRisk;
        private double _limitDistance = double.NaN;
        private double _stopDistance = double.NaN;
        private BaseOrder _parentOrder;
        private decimal _parentQuantity = decimal.MinValue;
        private PriceUpdateL1 _marketPrices;
        private EActionModes _actionMode = EActionModes.NewOrder;

        #endregion

        #region Events

        public event SingleParamDelegate<L2Order_Fix> AccountProfileChanged;

        public event SingleParamDelegate<L2Order_Fix> POAChanged;

        #endregion

        #region Constructors

        protected L2Order_Fix(IL2OrderManager orderManager, object orderDetails, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService)
            : base(orderManager, userManager, instrumentDefinitionService)
        {
            _originalOrderDetails = orderDetails;
            PrivateInit();
        }

        protected L2Order_Fix(IL2OrderManager orderManager, object orderDetails, IUserManager userManager, IInstrumentDefinitionHandler instrumentDefinitionHandler,
            IExposureHedgeMsgLayer exposureHedgeMessageLayer, IInstrumentDefinitionService instrumentDefinitionService, ISorLookup sorLookup)
            : base(orderManager, userManager, instrumentDefinitionHandler, instrumentDefinitionService, sorLookup)
        {
            _exposureHedgeMessageLayer = exposureHedgeMessageLayer;
            _originalOrderDetails = orderDetails;
            PrivateInit();
        }

        /// <summary>
        /// For orders that are built from no single details object (stacked orders).
        /// </summary>
        protected L2Order_Fix(L2OrderManager orderManager, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService)
            : this(orderManager, null, userManager, instrumentDefinitionService)
        {
        }

        #endregion

        #region Factory

        /// <summary>
        /// Takes what the more specific order kinds before it in the order manager's map have left:
        /// an instrument definition, a trade-book order or a wave request. Anything else gives null.
        /// </summary>
        internal static L2Order CreateInstance(L2OrderManager order_man, object order_details, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService)
        {
            if (order_details is InstrumentDefinitionClass || order_details is BaseOrder || order_details is WaveOrderRequest)
            {
                return new L2Order_Fix(order_man, order_details, userManager, instrumentDefinitionService);
            }

            return null;
        }

        /// <summary>
        /// Exchange-traded equities (not RSP quote instruments) and HS instruments, on a tradable
        /// exchange.
        /// </summary>
        internal static Type TradableType(InstrumentDefinitionClass testobject)
        {
            bool exchangeTraded = (testobject is InstrumentDefinitionEquity && !(testobject is InstrumentDefinitionRSP))
                || testobject is InstrumentDefinitionHS;

            if (exchangeTraded && testobject.Exchange != null && testobject.Exchange.Tradable)
            {
                return typeof(L2Order_Fix);
            }

            return null;
        }

        #endregion

        #region Initialisation

        /// <summary>
        /// Loads the order from its details: an instrument starts a new order, a trade-book order is
        /// amended (a parent order as a parent, a child order as a wave), and a wave request starts a
        /// new child of its parent order. Other details are left to the subclasses.
        /// </summary>
        private void PrivateInit()
        {
            _limitDistance = double.NaN;
            _stopDistance = double.NaN;
            _parentQuantity = decimal.MinValue;
            _parentOrder = null;
            Quantity = decimal.MinValue;
            ActionMode = EActionModes.NewOrder;

            var waveRequest = _originalOrderDetails as WaveOrderRequest;
            var order = _originalOrderDetails as BaseOrder;
            var instrument = _originalOrderDetails as InstrumentDefinitionClass;

            if (waveRequest != null && waveRequest.Order != null)
            {
                BaseOrder parent = waveRequest.Order;
                _parentOrder = parent;
                _parentQuantity = parent.SizeTotal;
                Parent = false;
                PutInstrumentDefinition(parent.Symbol, parent.SymbolSfx);
                Side = new OrderSide(parent.Direction);
                SetAccountProfileWithoutTriggeringEvents(AccountFromOrder(parent.Account));
                Channel = parent.Channel;
                ResetOrderType();
                ActionMode = EActionModes.NewWave;
            }
            else if (order != null)
            {
                BaseOrder = order;
                Side = new OrderSide(order.Direction);
                Quantity = order.SizeTotal;
                _limitDistance = order.LimitDistance;
                _stopDistance = order.StopDistance;
                SetAccountProfileWithoutTriggeringEvents(AccountFromOrder(order.Account));
                Channel = order.Channel;
                if (!string.IsNullOrEmpty(order.Currency))
                {
                    Currency = order.Currency;
                }
                ResetOrderType();

                var child = order as ChildOrder;
                if (order.IsParentOrder)
                {
                    Parent = true;
                    _parentQuantity = order.SizeTotal;
                    ActionMode = EActionModes.AmendParent;
                }
                else if (child != null && !string.IsNullOrEmpty(child.ParentOrderId))
                {
                    _parentOrder = TradeBook.TradeBook.Instance.Repository.GetOrder(child.ParentOrderId);
                    if (_parentOrder != null)
                    {
                        _parentQuantity = _parentOrder.SizeTotal;
                    }
                    ActionMode = EActionModes.AmendWave;
                }
                else
                {
                    ActionMode = EActionModes.AmendOrder;
                }
            }
            else if (instrument != null)
            {
                Instrument = instrument;
                if (Instrument != null && Instrument.Currency != null)
                {
                    Currency = Instrument.Currency.IsoCode;
                }
                ResetOrderType();
                SetActionMode(BaseOrder == null);
            }
        }

        /// <summary>
        /// Undoes manual changes: forced values go back to their defaults and the order is loaded
        /// again from its original details, without side-change or knockout events.
        /// </summary>
        public override void InitialiseOrder()
        {
            bool wasResetting = _resetting;
            _resetting = true;
            try
            {
                RestoreForcedValues();
                PrivateInit();
            }
            finally
            {
                _resetting = wasResetting;
            }

            FireOrderChangedEvent();
            FireValidationChanged();
        }

        /// <summary>
        /// Clears the values a user forces on the ticket: force-open, cap-check and open overrides.
        /// </summary>
        protected virtual void RestoreForcedValues()
        {
            _forceOpen = null;
            OverrideCapCheck = false;
            OpenOverride = false;
        }

        private IAllocationIdentifier AccountFromOrder(string account)
        {
            if (string.IsNullOrEmpty(account))
                return null;

            AccountDefinition definition = null;
            if (OrderManager != null && OrderManager.AccountMan != null)
            {
                definition = OrderManager.AccountMan.GetAccount(account);
            }

            return definition ?? new AccountDefinition(new[] { account, account, "N", "N" });
        }

        #endregion

        #region Order type

        /// <summary>
        /// Setting a new type re-feeds it the market prices and raises the order-changed and
        /// validation events.
        /// </summary>
        public OrderType Type
        {
            get { return _OrderType; }
            set
            {
                if (ReferenceEquals(_OrderType, value))
                    return;

                SetType(value);
                FireOrderChangedEvent();
                FireValidationChanged();
            }
        }

        /// <summary>
        /// Sets the type without raising events; the order follows the type's validation.
        /// </summary>
        protected void SetType(OrderType orderType)
        {
            if (_OrderType != null)
            {
                _OrderType.ValidationChanged -= OnOrderTypeValidationChanged;
            }

            _OrderType = orderType;

            if (_OrderType != null)
            {
                _OrderType.ValidationChanged += OnOrderTypeValidationChanged;
                UpdateMarketPrices();
            }
        }

        /// <summary>
        /// The type of the trade-book order being amended, otherwise the exchange's default order
        /// type for the instrument; null when neither is known.
        /// </summary>
        protected void ResetOrderType()
        {
            OrderType orderType = null;

            if (BaseOrder != null)
            {
                orderType = OrderTypeFactory.GetOrderTypeFromOrder(BaseOrder);
            }

            if (orderType == null && Instrument != null && Instrument.Exchange != null)
            {
                string orderTypeId = Instrument.Exchange.DefaultOrderTypeID;
                if (!string.IsNullOrEmpty(orderTypeId))
                {
                    orderType = OrderTypeFactory.CreateInstance(orderTypeId, Instrument) as OrderType;
                }
            }

            SetType(orderType);
        }

        private void OnOrderTypeValidationChanged(IValidatable validatable, bool isValid)
        {
            FireValidationChanged();
        }

        #endregion

        #region Market prices

        /// <summary>
        /// Latest level-1 prices of the instrument; setting them passes them on to the order type.
        /// </summary>
        public PriceUpdateL1 MarketPrices
        {
            get { return _marketPrices; }
            set
            {
                _marketPrices = value;
                UpdateMarketPrices();
            }
        }

        /// <summary>
        /// Market-priced order types take the bid and offer they send from the latest prices.
        /// </summary>
        protected virtual void UpdateMarketPrices()
        {
            var orderType = _OrderType as OrderType_Order;
            if (orderType != null && _marketPrices != null)
            {
                orderType.UpdatePrices(_marketPrices);
            }
        }

        #endregion

        #region Order state

        /// <summary>
        /// What the order was created from: an instrument, an order request, a trade-book order,
        /// a working order, a position or a wave request.
        /// </summary>
        protected object OriginalOrderDetails
        {
            get { return _originalOrderDetails; }
            set { _originalOrderDetails = value; }
        }

        public EActionModes ActionMode
        {
            get { return _actionMode; }
            set { _actionMode = value; }
        }

        /// <summary>
        /// True for the three amend modes.
        /// </summary>
        public bool IsAmend
        {
            get
            {
                return _actionMode == EActionModes.AmendOrder
                    || _actionMode == EActionModes.AmendParent
                    || _actionMode == EActionModes.AmendWave;
            }
        }

        /// <summary>
        /// Chooses the new or amend mode that fits the order: a wave when it has a parent order, a
        /// parent when it is one, otherwise a plain order.
        /// </summary>
        public void SetActionMode(bool isNew)
        {
            if (_parentOrder != null)
                ActionMode = isNew ? EActionModes.NewWave : EActionModes.AmendWave;
            else if (Parent)
                ActionMode = isNew ? EActionModes.NewParent : EActionModes.AmendParent;
            else
                ActionMode = isNew ? EActionModes.NewOrder : EActionModes.AmendOrder;
        }

        /// <summary>
        /// Null leaves force-open unset, so the tag is not sent.
        /// </summary>
        public bool? ForceOpen
        {
            get { return _forceOpen; }
            set
            {
                _forceOpen = value;
                FireValidationChanged();
            }
        }

        /// <summary>
        /// Guaranteed (limited-risk) stop.
        /// </summary>
        public bool ControlledRisk
        {
            get { return _controlledRisk; }
            set
            {
                _controlledRisk = value;
                FireValidationChanged();
            }
        }

        /// <summary>
        /// NaN means no limit.
        /// </summary>
        public virtual double LimitDistance
        {
            get { return _limitDistance; }
            set
            {
                _limitDistance = value;
                FireValidationChanged();
            }
        }

        /// <summary>
        /// NaN means no stop.
        /// </summary>
        public virtual double StopDistance
        {
            get { return _stopDistance; }
            set
            {
                _stopDistance = value;
                FireValidationChanged();
            }
        }

        /// <summary>
        /// The parent order of a wave (child) order.
        /// </summary>
        public BaseOrder ParentOrder
        {
            get { return _parentOrder; }
            set
            {
                _parentOrder = value;
                FireValidationChanged();
            }
        }

        /// <summary>
        /// Size of the parent order; decimal.MinValue when there is none.
        /// </summary>
        public decimal ParentQuantity
        {
            get { return _parentQuantity; }
            set
            {
                _parentQuantity = value;
                FireValidationChanged();
            }
        }

        /// <summary>
        /// Set when this order built its own parent order (BuildAttachedParentOrder).
        /// </summary>
        public bool BAttached { get; set; }

        public string Channel { get; set; }

        public bool NotContributingToPriceDiscovery { get; set; }

        public CommissionType CommissionType { get; set; }

        public double CommissionAmount { get; set; }

        public string CommissionComment { get; set; }

        #endregion

        #region Account and power of attorney

        /// <summary>
        /// The account or allocation profile the order is booked to; null books it to the master
        /// account.
        /// </summary>
        public IAllocationIdentifier AccountProfile
        {
            get { return _accountProfile; }
            set
            {
                if (SetAccountProfileWithoutTriggeringEvents(value))
                {
                    RaiseAccountProfileChangedEvents();
                }
            }
        }

        /// <summary>
        /// The sub account (power of attorney) the order is placed for.
        /// </summary>
        public IAllocationIdentifier SubAccountProfile
        {
            get { return _subAccountProfile; }
            set
            {
                if (SetPOAWithoutTriggeringEvents(value))
                {
                    RaisePOAChangedEvents();
                }
            }
        }

        public string POADecisionMaker
        {
            get { return _poaDecisionMaker; }
            set
            {
                if (_poaDecisionMaker != value)
                {
                    _poaDecisionMaker = value;
                    RaisePOAChangedEvents();
                }
            }
        }

        /// <summary>
        /// An explicitly set site type, otherwise the site type of the booked account.
        /// </summary>
        public virtual string AccountSiteType
        {
            get
            {
                if (_accountSiteType != null)
                    return _accountSiteType;

                if (_accountProfile == null)
                    return null;

                string siteType = _accountProfile.SiteType;
                if (string.IsNullOrEmpty(siteType) && OrderManager != null && OrderManager.AccountMan != null)
                {
                    AccountDefinition account = OrderManager.AccountMan.GetAccount(_accountProfile.Account);
                    if (account != null)
                        siteType = account.SiteType;
                }

                return string.IsNullOrEmpty(siteType) ? null : siteType;
            }
            set { _accountSiteType = value; }
        }

        /// <summary>
        /// The booked account, or the master account when none is chosen.
        /// </summary>
        public string AccountAsString()
        {
            if (_accountProfile != null && !string.IsNullOrEmpty(_accountProfile.Account))
                return _accountProfile.Account;

            return OrderManager != null ? OrderManager.UserAccount : string.Empty;
        }

        /// <summary>
        /// Returns true when the profile changed.
        /// </summary>
        protected bool SetAccountProfileWithoutTriggeringEvents(IAllocationIdentifier accountProfile)
        {
            if (ReferenceEquals(_accountProfile, accountProfile))
                return false;

            _accountProfile = accountProfile;
            return true;
        }

        /// <summary>
        /// Returns true when the sub account changed.
        /// </summary>
        protected bool SetPOAWithoutTriggeringEvents(IAllocationIdentifier subAccountProfile)
        {
            if (ReferenceEquals(_subAccountProfile, subAccountProfile))
                return false;

            _subAccountProfile = subAccountProfile;
            return true;
        }

        public void RaiseAccountProfileChangedEvents()
        {
            Fire_AccountProfileChanged();
            FireOrderChangedEvent();
            FireValidationChanged();
        }

        public void RaisePOAChangedEvents()
        {
            var handler = POAChanged;
            if (handler != null)
                handler(this);
            FireOrderChangedEvent();
            FireValidationChanged();
        }

        protected void Fire_AccountProfileChanged()
        {
            var handler = AccountProfileChanged;
            if (handler != null)
                handler(this);
        }

        #endregion

        #region Validation

        /// <summary>
        /// Needs an instrument, a side, a positive quantity and a valid order type.
        /// </summary>
        protected override bool Validate()
        {
            if (Instrument == null)
                return false;

            if (Side == null || Side.Direction == TradeDirection.None)
                return false;

            if (Quantity.IsMinValue() || Quantity <= decimal.Zero)
                return false;

            if (Type == null || !Type.IsValid)
                return false;

            return base.Validate();
        }

        #endregion

        #region Placing

        internal override string Server
        {
            get
            {
                if (OrderManager != null && OrderManager.AccountMan != null)
                    return OrderManager.AccountMan.TradeServerName;

                return UserManager.TradeServerName;
            }
        }

        /// <summary>
        /// Places the order under the given id, or a new one. An invalid order is not sent and
        /// gives the error text instead of an id.
        /// </summary>
        public override string PlaceOrderWithOptionalOrderId(string orderId = null)
        {
            if (!IsValid)
                return "Unable to send order, order invalid";

            // Numbers in the message are written in the GB format, as for every other order.
            Pricing.Common.Utils.SetLocaleToGB();

            BuildAttachedParentOrder();

            string clientOrderID = orderId ?? OrderManager.NewClientOrderID(Parent);
            PlaceOrder(clientOrderID);

            return clientOrderID;
        }

        /// <summary>
        /// Try form of PlaceOrderWithOptionalOrderId: false with a message when the order is invalid
        /// or cannot be sent.
        /// </summary>
        public bool TryPlaceOrder(out string orderRef, out string message)
        {
            orderRef = null;
            if (!IsValid)
            {
                message = "Unable to send order, order invalid";
                return false;
            }

            try
            {
                orderRef = PlaceOrderWithOptionalOrderId();
                message = string.Empty;
                return !string.IsNullOrEmpty(orderRef);
            }
            catch (Exception ex)
            {
                GeneralFunctionLibrary.Logger.Logger.LogError("Unable to send order", ex);
                message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Deletes the order being followed under a new client order id.
        /// </summary>
        public override string DeleteOrder()
        {
            if (BaseOrder == null)
                return "No order selected";

            string newOrderId = OrderManager.NewClientOrderID(Parent);
            DeleteOrder(newOrderId);
            return newOrderId;
        }

        /// <summary>
        /// When a parent size is given and no parent exists, a parent order of that size is recorded
        /// in the trade book and this order becomes its first wave.
        /// </summary>
        protected virtual void BuildAttachedParentOrder()
        {
            if (_parentOrder != null || _parentQuantity.IsMinValue() || MathsHelper.DecimalsEqual(_parentQuantity, decimal.Zero)
                || Quantity.IsMinValue() || MathsHelper.DecimalsEqual(Quantity, decimal.Zero))
                return;

            string parentId = OrderManager.NewClientOrderID(true);
            BaseOrder parentOrder = new Order(parentId, Instrument, false, OrderManager.AccountMan.UserName,
                AccountAsString(), Side, null, _parentQuantity, false, "A", StopDistance, LimitDistance);
            BAttached = true;
            TradeBook.TradeBook.Instance.Repository.AddOrder(parentOrder);
            ParentOrder = parentOrder;
        }

        /// <summary>
        /// Records a new order in the trade book before it is sent: a wave as a child of its parent
        /// order, any other new order as an order of its own. Amends change an order already there.
        /// </summary>
        protected override void PreProcessOrder(string orderID)
        {
            _MyOrder = null;
            if (BaseOrder != null)
                return;

            var parent = _parentOrder as Order;
            if (parent != null)
            {
                _MyOrder = new ChildOrder(orderID, parent, Type, Quantity, "A");
            }
            else
            {
                _MyOrder = new Order(orderID, Instrument, false, OrderManager.AccountMan.UserName, AccountAsString(), Side, Type,
                    Quantity, false, "A", StopDistance, LimitDistance, AccountSiteType);
            }

            TradeBook.TradeBook.Instance.Repository.AddOrder(_MyOrder);
        }

        /// <summary>
        /// After the message of a new order is built, the order follows its trade-book record, so
        /// its status can be read and later changes are amends.
        /// </summary>
        protected override void PostProcessOrder()
        {
            if (BaseOrder == null && _MyOrder != null)
            {
                BaseOrder = _MyOrder;
                SetActionMode(false);
            }
        }

        #endregion

        #region FIX message

        /// <summary>
        /// New order or amend: the header, the new-order or amend fields, stops and limits, the
        /// quantity, the order type (OrdType, TimeInForce, prices) and the side.
        /// </summary>
        public override string Order
        {
            get
            {
                FixMessage msg = CreateMessage();

                if (BaseOrder == null)
                {
                    NewSingleOrder(ref msg);
                }
                else
                {
                    OrderAmend(ref msg);
                }

                SetStopsAndLimits(ref msg);
                SetSizeUnitType(msg);

                msg.Set(FixTag.OrderQty, Quantity.ToString(CultureInfo.InvariantCulture));

                if (Type == null)
                    throw new ArgumentException("Type property not set");
                Type.ProcessFixMessage(ref msg, Instrument);

                if (Side == null || Side.Direction == TradeDirection.None)
                    throw new ArgumentException("Side property not set");
                Side.ProcessFixMessage(ref msg);

                return msg.ToString();
            }
        }

        protected override string OrderDelete
        {
            get
            {
                FixMessage msg = CreateDeleteMessage();

                Side.ProcessFixMessage(ref msg);
                OrderCancel(ref msg);

                return msg.ToString();
            }
        }

        /// <summary>
        /// The header and instrument fields every message of the order carries.
        /// </summary>
        protected virtual FixMessage CreateMessage()
        {
            FixMessage msg = new FixMessage();

            msg.Set(FixTag.MsgType, "D");
            msg.Set(FixTag.SenderCompID, "<USERNAME>");
            msg.Set(FixTag.ClOrdID, "<CLORDID>");
            msg.Set(FixTag.SendingTime, "<SENDING_TIME>");
            msg.Set(FixTag.TransactTime, "<TRANSACTION_TIME>");
            msg.Set(FixTag.L2ClientVersion, "<L2VERSION>");
            msg.Set(FixTag.Symbol, "<SYMBOL>");
            msg.Set(FixTag.SymbolSfx, "<SYMBOLSFX>");
            msg.Set(FixTag.SettlType, "4");

            InstrumentDefinitionClass instrument = Instrument;
            if (instrument != null)
            {
                if (instrument.Exchange != null)
                    msg.Set(FixTag.TargetCompID, instrument.Exchange.ExchangeID);
                SetIfAny(msg, FixTag.SecurityID, instrument.Isin);
                SetIfAny(msg, FixTag.IDSource, instrument.IDSource);
                SetIfAny(msg, FixTag.SecurityType, instrument.SecurityType);
                SetIfAny(msg, FixTag.SecurityExchange, instrument.SecurityExchange);
                SetIfAny(msg, FixTag.ExDestination, instrument.SymbolSfx);
            }

            return msg;
        }

        /// <summary>
        /// The message a delete starts from.
        /// </summary>
        protected virtual FixMessage CreateDeleteMessage()
        {
            FixMessage msg = CreateMessage();
            msg.Set(FixTag.MsgType, "F");
            return msg;
        }

        /// <summary>
        /// NewOrderSingle fields: automated handling, the account, currency, force-open, and for a
        /// parent or wave order the parent's id and size.
        /// </summary>
        protected virtual void NewSingleOrder(ref FixMessage msg)
        {
            msg.Set(FixTag.MsgType, "D");
            msg.Set(FixTag.HandlInst, "1");

            ProcessAccountDetails(ref msg);

            string currency = Currency;
            if (string.IsNullOrEmpty(currency) && Instrument != null && Instrument.Currency != null)
                currency = Instrument.Currency.IsoCode;
            SetIfAny(msg, FixTag.Currency, currency);

            if (_forceOpen.HasValue && !UserManager.NoForceOpen)
                msg.Set(FixTag.ForceOpen, FixValueConvert.From(_forceOpen.Value, false));

            if (_parentOrder != null)
                SetIfAny(msg, FixTag.ParentClOrdID, _parentOrder.ClientOrderId);

            if ((Parent || _parentOrder != null) && !_parentQuantity.IsMinValue())
                msg.Set(FixTag.ParentQty, _parentQuantity.ToString(CultureInfo.InvariantCulture));

            if (NotContributingToPriceDiscovery)
                msg.Set(FixTag.NotContributingToPriceDiscovery, "Y");
        }

        /// <summary>
        /// An amend is a replace (35=G) of the order being followed, with the new-order fields.
        /// </summary>
        protected virtual void OrderAmend(ref FixMessage msg)
        {
            NewSingleOrder(ref msg);

            msg.Set(FixTag.MsgType, "G");
            SetOriginalOrderIds(msg);
        }

        /// <summary>
        /// A cancel (35=F) of the order being followed, for its size, booked to its account.
        /// </summary>
        protected virtual void OrderCancel(ref FixMessage msg)
        {
            msg.Set(FixTag.MsgType, "F");
            SetOriginalOrderIds(msg);

            BaseOrder order = BaseOrder as BaseOrder;
            decimal quantity = order != null ? order.SizeTotal : Quantity;
            if (!quantity.IsMinValue())
                msg.Set(FixTag.OrderQty, quantity.ToString(CultureInfo.InvariantCulture));

            if (_parentOrder != null)
                SetIfAny(msg, FixTag.ParentClOrdID, _parentOrder.ClientOrderId);

            SetIfAny(msg, FixTag.Account, order != null && !string.IsNullOrEmpty(order.Account) ? order.Account : AccountAsString());
        }

        /// <summary>
        /// Exchange orders carry no attached stops or limits; OTC orders add theirs here.
        /// </summary>
        protected virtual void SetStopsAndLimits(ref FixMessage msg)
        {
        }

        /// <summary>
        /// The account: an allocation profile is sent as allocation entries under the master
        /// account, a single account as itself, no choice as the master account. A sub account and
        /// a power-of-attorney decision maker are added when set.
        /// </summary>
        protected virtual void ProcessAccountDetails(ref FixMessage msg)
        {
            var profile = _accountProfile as ProfileDefinition;
            if (profile != null && profile.map != null && profile.map.Count > 0)
            {
                msg.Set(profile.ToFixMessage(FixTag.ProfileAllocs));
                msg.Set(FixTag.Account, "<MASTER_ACCOUNT>");
            }
            else if (_accountProfile != null && !string.IsNullOrEmpty(_accountProfile.Account))
            {
                msg.Set(FixTag.Account, _accountProfile.Account);
            }
            else
            {
                msg.Set(FixTag.Account, "<MASTER_ACCOUNT>");
            }

            if (_subAccountProfile != null)
                SetIfAny(msg, FixTag.SubAccountRef, _subAccountProfile.Account);

            SetIfAny(msg, FixTag.PoA, _poaDecisionMaker);
        }

        /// <summary>
        /// Commission override of an exchange order: FIX Commission and CommType (the type's code),
        /// the charges flag for the two override types and the comment.
        /// </summary>
        protected override void SetCommissionOverride(FixMessage msg)
        {
            RemoveCommissionOverrideFromMessage(msg);

            if (CommissionType == CommissionType.NoCommissionOverride)
                return;

            msg.Set(FixTag.CommType, CommissionType.GetEnumDescription());

            string format;
            switch (CommissionType)
            {
                case CommissionType.CommissionAmount:
                    format = CommissionAmountStringFormat.CommissionAmount;
                    break;
                case CommissionType.BasisPoints:
                    format = CommissionAmountStringFormat.BasisPoints;
                    break;
                case CommissionType.ElectronicTemplate:
                    format = CommissionAmountStringFormat.ElectronicTemplate;
                    break;
                case CommissionType.OverrideCommissionAndCharges:
                    format = CommissionAmountStringFormat.OverrideCommissionAndCharges;
                    msg.Set(FixTag.CommissionCharges, CommissionCharges.OverrideCommissionAndCharges.GetEnumDescription());
                    break;
                default:
                    format = CommissionAmountStringFormat.OverrideCommission;
                    msg.Set(FixTag.CommissionCharges, CommissionCharges.OverrideCommission.GetEnumDescription());
                    break;
            }

            msg.Set(FixTag.Commission, CommissionAmount.ToString(format, CultureInfo.InvariantCulture));
            SetIfAny(msg, FixTag.L2XINT_CommissionOverrideComment, CommissionComment);
        }

        protected override void RemoveCommissionOverrideFromMessage(FixMessage msg)
        {
            msg.TryRemove(FixTag.Commission);
            msg.TryRemove(FixTag.CommType);
            msg.TryRemove(FixTag.CommissionCharges);
            msg.TryRemove(FixTag.L2XINT_CommissionOverrideComment);
        }

        /// <summary>
        /// OrigClOrdID and OrderID of the order being amended or cancelled.
        /// </summary>
        private void SetOriginalOrderIds(FixMessage msg)
        {
            BaseOrder order = BaseOrder as BaseOrder;
            if (order != null)
            {
                SetIfAny(msg, FixTag.OrigClientOrderID, order.ClientOrderId);
                SetIfAny(msg, FixTag.OrderID, string.IsNullOrEmpty(order.OrderId) ? order.DealID : order.OrderId);
            }
            else if (BaseOrder != null)
            {
                SetIfAny(msg, FixTag.OrderID, BaseOrder.DealID);
            }
        }

        private static void SetIfAny(FixMessage msg, FixTag tag, string value)
        {
            if (!string.IsNullOrEmpty(value))
                msg.Set(tag, value);
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_OrderType != null)
                {
                    _OrderType.ValidationChanged -= OnOrderTypeValidationChanged;
                }
                AccountProfileChanged = null;
                POAChanged = null;
                _marketPrices = null;
            }

            base.Dispose(disposing);
        }
    }
}
