/*
 * Builds OTC orders as FIX message text and sends them, adding stops, limits, trailing steps,
 * controlled-risk settings, currency and scale factor to the FIX order it extends. Placing or
 * deleting does not send straight away. The order id is parked in _pendingOrderID, the account is
 * added to _pendingAccountRequests, and an account-details lookup starts. Only the success
 * callback sets AccountType and the website id and then calls the base placement or
 * PlaceDeleteOrder; the failure callback just clears the pending state. PrivateInit fills the
 * fields from an OTC request or a working order at construction and on re-initialisation, and the
 * Order and OrderDelete properties assemble the text sent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using CALRIRIX.Business.BetInputAccountService;
using CALRIRIX.Business.Hedging;
using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.Business.ScaleFactor;
using CALRIRIX.Business.TradeBook;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Business.AccountManagement;
using CALRIRIX.Business.SORLookupService;

namespace CALRIRIX.Business
{
    /// <summary>
    /// OTC order type. CreateInstance builds it only when OrderSupported accepts the details. Stop,
    /// limit, trailing and currency setters raise change or validation events so listeners can
    /// react.
    /// </summary>
    public class L2Order_OTC : L2Order_Fix, IL2Order_OTC
    {
        /// <summary>
        /// Scale factor source. The manager-based constructor takes the service singleton and the
        /// other constructor takes an injected one; ScaleFactorFromFeed and ScaleFactorFromCache
        /// read from it.
        /// </summary>
        private readonly IScaleFactorService _scaleFactorService;
        /// <summary>
        /// Accounts with an outstanding details request, each held once. An account is added before
        /// the lookup and removed by either callback. A success callback for an account no longer
        /// in the list sends nothing.
        /// </summary>
        private readonly List<string> _pendingAccountRequests = new List<string>();
        /// <summary>
        /// Guards changes to the pending account list, since lookup callbacks can arrive on other
        /// threads.
        /// </summary>
        private readonly object _pendingAccountRequestsLock = new object();

        /// <summary>
        /// Sent as the risk premium factor on controlled-risk place and delete messages. A null
        /// value turns into an empty string through ToString.
        /// </summary>
        protected double? _limitedRiskPremiumFactor;
        protected LimitedRiskPremiumFactorUnit _limitedRiskPremiumFactorUnit = LimitedRiskPremiumFactorUnit.None;
        /// <summary>
        /// Backing field for Currency. PrivateInit clears it and then fills it from the OTC
        /// instrument's currency.
        /// </summary>
        protected string _currency = string.Empty;
        /// <summary>
        /// Backing field for TrailingStep. NaN means no trailing step, and TrailingStop treats NaN
        /// and 0 alike as off.
        /// </summary>
        protected double hi = double.NaN;
        /// <summary>
        /// Deal id of the working order this object was built from. When set, it takes priority
        /// over BaseOrder.DealID as the OrderID on amend and delete messages.
        /// </summary>
        protected string _originalWorkingOrderID;

        /// <summary>
        /// Current side price of the working order details, if Order level.
        /// </summary>
        protected double CurrentSidePrice
        {
            // Used as the trailing stop start price. The order type is checked in this order:
            // limit price, then stop price, then the market side of a plain order. Any other type
            // gives 0.
            get
            {
                // Priority order for the three most common valid values. All others defaulted to zero.
                // (limit, stop, bid/offer @ order)
                if (Type is IOrderType_LimitPrice)
                    return (Type as IOrderType_LimitPrice).LimitPrice;

                if (Type is IOrderType_StopPrice)
                    return (Type as IOrderType_StopPrice).StopPrice;

                var orderedType = Type as OrderType_Order;
                if (orderedType != null)
                {
                    // A buy takes the offer and a sell the bid. For example, bid 99.5 and offer
                    // 100 on a buy gives 100.
                    return Side.Direction == TradeDirection.Buy
                        ? orderedType.MarketOfferPrice
                        : orderedType.MarketBidPrice;
                }

                return 0;
            }
        }

        /// <summary>
        /// Raised by the StopDistance and LimitDistance setters with this order as the argument.
        /// Dispose clears their handlers.
        /// </summary>
        public event GeneralFunctionLibrary.Delegates.SingleParamDelegate<L2Order_OTC> StopDistanceChanged;
        public event GeneralFunctionLibrary.Delegates.SingleParamDelegate<L2Order_OTC> LimitDistanceChanged;

        /// <summary>
        /// Applies the OTC stop rules before the base checks. Any failure here returns false
        /// without running base.Validate.
        /// </summary>
        protected override bool Validate()
        {
            // A trailing step combined with controlled risk is rejected outright.
            if (TrailingStop && ControlledRisk)
                // Invalid state of 'order' detected, should not happen!
                return false;

            if (ControlledRisk)
            {
                // Only 'non-trailing' controlled risk orders (GSLO) can have Stop values.
                if (IsAmend && Math.Abs(StopDistance - 0d) < Double.Epsilon)
                    return false;

                // A controlled-risk order needs a real, non-zero stop distance whether it is new
                // or amended, so NaN or 0 fails here.
                if (Double.IsNaN(StopDistance) || StopDistance == 0d)
                    return false;
            }
            else if (IsTrailingStop)
            {
                // An order flagged by IsTrailingStop needs a real, non-zero step.
                if (Double.IsNaN(TrailingStep) || TrailingStep == 0)
                    return false;
            }

            return base.Validate();
        }

        /// <summary>
        /// Returns a message instead of an id when no order is selected. Otherwise it returns the
        /// new client order id at once, while the delete itself goes out only after the account
        /// lookup succeeds.
        /// </summary>
        public override string DeleteOrder()
        {
            if (BaseOrder == null) return "No order selected";
            string newOrderId = OrderManager.NewClientOrderID(Parent);

            SendAccountDetailsRequest(newOrderId, true);

            return newOrderId;
        }

        /// <summary>
        /// Stop type code stored in the trade book. It is T for a non-zero trailing step, otherwise
        /// G for controlled risk or N. Trailing takes priority, so a step of 2 together with
        /// ControlledRisk still gives T.
        /// </summary>
        public string GetStopType()
        {
            if (!Double.IsNaN(TrailingStep) && TrailingStep != 0)
                return "T";
            return (ControlledRisk) ? "G" : "N";
        }

        /// <summary>
        /// Delete path run by the lookup callback. It records the order in the trade book, builds
        /// the text through OrderDelete and the base processing, adds metadata and the OTC
        /// currency, then hands the result to the order manager under the given id.
        /// </summary>
        private void PlaceDeleteOrder(string strOrderID)
        {
            FireDeleteOrder(strOrderID);
            PreProcessOrder(strOrderID);
            string deleteOrder = OrderDelete;
            PrivateProcessOrder(ref deleteOrder);
            PostProcessOrder();

            // The processed text is parsed back into a message so the metadata and currency tags
            // can be added before it is turned into text again.
            FixMessage message = new FixMessage(deleteOrder);
            ProcessMetaData(message);
            ProcessOtcCurrency(message, Instrument as InstrumentDefinitionOTC);
            deleteOrder = message.ToString();
            if (OrderManager != null)
            {
                OrderManager.PlaceOrder(deleteOrder, Server, false, strOrderID);
            }
        }

        /// <summary>
        /// Adds the instrument's OTC currency tag. Nothing is set for a null instrument, which is
        /// what the caller's cast yields for a non-OTC instrument.
        /// </summary>
        public void ProcessOtcCurrency(FixMessage msg, InstrumentDefinitionOTC instrument)
        {
            if (instrument != null)
            {
                //For OTC declare the instrument currency.
                msg.Set(FixTag.EF_Currency, instrument.OTCCurrency);
            }
        }


        /// <summary>
        /// Builds the trade book record for this id from the current fields, including stop, limit
        /// and GetStopType. The record is kept in _MyOrder and added to the shared trade book
        /// repository.
        /// </summary>
        protected override void PreProcessOrder(string orderID)
        {
            var order = new Order(orderID,
                           Instrument,
                           false,
                           OrderManager.AccountMan.UserName,
                           AccountAsString(),
                           string.Empty,
                           Side,
                           Type,
                           Quantity,
                           false,
                           "A",
                           StopDistance,
                           LimitDistance,
                           GetStopType());
            _MyOrder = order;
            TradeBook.TradeBook.Instance.Repository.AddOrder(order);
        }

        /// <summary>
        /// Sets the price multiplier, then leaves sending to the account lookup. FX OTC and non-OTC
        /// instruments use 1, and other OTC instruments use their scale factor; for example, a
        /// factor of 0.01 gives 0.01.
        /// </summary>
        protected override void PlaceOrder(string strOrderID)
        {
            InstrumentDefinitionOTC otcInstrument = null;

            if (Instrument is InstrumentDefinitionOTC)
            {
                otcInstrument = Instrument as InstrumentDefinitionOTC;
            }

            PriceMultiplier = (otcInstrument == null || otcInstrument.IsFXOTC ? 1 : Convert.ToDouble((otcInstrument).ScaleFactor));

            SendAccountDetailsRequest(strOrderID, false);
        }

        /// <summary>
        /// Sends through the base placement directly, skipping the account lookup that PlaceOrder
        /// performs.
        /// </summary>
        protected void PlaceBaseOrder(string strOrderID)
        {
            base.PlaceOrder(strOrderID);
        }

        /// <summary>
        /// Shared start of place and delete. AccountType is cleared here and set again only by a
        /// successful lookup. The account is marked pending, the order id is stored, and the lookup
        /// is started with the place or delete success callback.
        /// </summary>
        private void SendAccountDetailsRequest(string orderID, bool isDelete)
        {
            AccountType = null;

            var account = AccountProfile.Account;
            var profile = AccountProfile as ProfileDefinition;
            // When the profile has a non-empty map, the first entry's account replaces the
            // profile's own account. A missing or empty map keeps AccountProfile.Account.
            if (profile != null && profile.map != null && profile.map.Count > 0)
            {
                //if its not null, there should be at least one element in the profile, should only be one..
                foreach (KeyValuePair<AccountDefinition, double> accountPair in profile.map)
                {
                    account = accountPair.Key.Account;
                    break;
                }
            }

            Logger.LogInfo("Sending account details request prior to OTC trade, account: " + account);

            lock (_pendingAccountRequestsLock)
            {
                if (!_pendingAccountRequests.Contains(account))
                {
                    _pendingAccountRequests.Add(account);
                }
            }

            // Only one order id is held at a time. A second request before a callback overwrites
            // it, and the callback sends whichever id is stored when it runs.
            _pendingOrderID = orderID;
            if (!isDelete)
                AccountRequester.Instance.GetDetailsForAccount(account, AccountFound, AccountNotFound);
            else
                AccountRequester.Instance.GetDetailsForAccount(account, AccountDeleteFound,
                                                               AccountNotFound);
        }

        /// <summary>
        /// Success callback for placing; it sends through the base PlaceOrder, not this class's
        /// override, so no new lookup starts.
        /// </summary>
        private void AccountFound(AccountManagement.AccountDetails account)
        {
            SetAccountTypeAndSendOrder(base.PlaceOrder, account);
        }

        /// <summary>
        /// Success callback for deleting; it sends through PlaceDeleteOrder.
        /// </summary>
        private void AccountDeleteFound(AccountManagement.AccountDetails account)
        {
            SetAccountTypeAndSendOrder(PlaceDeleteOrder, account);
        }

        private delegate void SendOrderDlg(string orderId);

        /// <summary>
        /// Shared success path for place and delete. Sending happens only when an order id is
        /// pending and the account is still in the pending list; the account is then removed from
        /// the list, so a later callback for it does nothing. _pendingOrderID is cleared
        /// afterwards, except on the early return inside the lock.
        /// </summary>
        private void SetAccountTypeAndSendOrder(SendOrderDlg sendOrder,
                                            AccountManagement.AccountDetails account)
        {
            // Message values are written with ToString in the current culture, so switching the
            // thread to en-GB writes 1.5 with a point rather than a comma.
            if (Thread.CurrentThread.CurrentCulture.Name != "en-GB")
            {
                var culture = new CultureInfo("en-GB");
                Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture = culture;
            }

            if (account != null)
            {
                Logger.LogInfo("Got account details for " + account.Account);
                if (!string.IsNullOrEmpty(_pendingOrderID) && _pendingAccountRequests.Contains(account.Account))
                {
                    // The membership check is repeated under the lock. If the entry disappeared in
                    // between, the method returns without sending and without clearing
                    // _pendingOrderID.
                    lock (_pendingAccountRequestsLock)
                    {
                        if (_pendingAccountRequests.Contains(account.Account))
                        {
                            _pendingAccountRequests.Remove(account.Account);
                        }
                        else
                        {
                            return;
                        }
                    }

                    // AccountType is used by SetMessageAccountType, and WebSiteID feeds the
                    // website id tag in CreateDeleteMessage.
                    AccountType = account.SiteType;
                    _accountSiteTypeSetFromDeleteMessageHell = account.WebSiteID;

                    // The delegate is copied before the null-conditional call, and it receives the
                    // stored id, not one passed to this callback.
                    var s = sendOrder;
                    s?.Invoke(_pendingOrderID);
                }
            }

            _pendingOrderID = string.Empty;
        }

        /// <summary>
        /// Failure path. It logs the error and drops the pending order id so nothing is sent, then
        /// removes the account from the pending list so a later request can add it again.
        /// </summary>
        private void AccountNotFound(string account)
        {
            Logger.LogError("Could not obtain details for account: " + account + ", unable to send trade!");
            _pendingOrderID = string.Empty;

            if (_pendingAccountRequests.Contains(account))
            {
                lock (_pendingAccountRequestsLock)
                {
                    if (_pendingAccountRequests.Contains(account))
                    {
                        _pendingAccountRequests.Remove(account);
                    }
                }
            }
        }

        /// <summary>
        /// Accepts an update only for a BaseOrder whose status code is 4, 5, 0, 1 or 2. Any other
        /// code or object type returns false.
        /// </summary>
        protected override bool ReplaceLastOrder(IOrder newOrder)
        {
            var order = newOrder as BaseOrder;

            if (order != null)
            {
                switch (order.StatusCode)
                {
                    case "4":
                    case "5":
                    case "0":
                    case "1":
                    case "2":
                        // Only details that came from a position are swapped for the new order;
                        // other details are kept, but the result is still true.
                        if (OriginalOrderDetails is PositionDefinition)
                        {
                            // our details of the position have been updated (quantity etc)
                            // create a new order off the back of the updated position
                            OriginalOrderDetails = newOrder;
                        }
                        // if we have an order id...we are an old trade, we just need to update the details;
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The handler is copied to a local first, so it cannot become null between the check and
        /// the call.
        /// </summary>
        protected void FireStopDistanceChanged()
        {
            var handler = StopDistanceChanged;
            handler?.Invoke(this);
        }

        protected void FireLimitDistanceChanged()
        {
            var handler = LimitDistanceChanged;
            handler?.Invoke(this);
        }

        /// <summary>
        /// MaxValue means the order is not backdated. Any other value adds a transaction time and
        /// the duplicate flag Y to the place message.
        /// </summary>
        private DateTime _backdatedDateAndTime = DateTime.MaxValue;
        /// <summary>
        /// Constructor used by CreateInstance; it takes the scale factor service singleton and then
        /// runs PrivateInit.
        /// </summary>
        protected L2Order_OTC(L2OrderManager orderManager, object order_details, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService)
            : base(orderManager,
                order_details,
                userManager,
                instrumentDefinitionService)
        {
            _scaleFactorService = ScaleFactorService.Instance;
            PrivateInit();
        }

        /// <summary>
        /// Constructor with every dependency injected, reached through CreateUnitTestInstance.
        /// </summary>
        protected L2Order_OTC(IL2OrderManager order_man,
                                        object order_details,
                                        IUserManager userManager,
                                        IInstrumentDefinitionHandler instrumentDefinitionHandler,
                                        IScaleFactorService scaleFactorService,
                                        IExposureHedgeMsgLayer exposureHedgeMessageLayer,
                                        IInstrumentDefinitionService instrumentDefinitionService,
                                        ISorLookup sorLookup)
            : base(order_man, order_details, userManager, instrumentDefinitionHandler, exposureHedgeMessageLayer, instrumentDefinitionService, sorLookup)
        {
            _scaleFactorService = scaleFactorService;
            PrivateInit();
        }

        /// <summary>
        /// Runs PrivateInit again after the base reset, so the OTC fields are rebuilt from
        /// OriginalOrderDetails.
        /// </summary>
        public override void InitialiseOrder()
        {
            base.InitialiseOrder();
            PrivateInit();
        }

        /// <summary>
        /// Resets the OTC flags and currency, then loads from the details. An OTC request supplies
        /// the instrument, currency and order type. A working order supplies the account, side,
        /// type, quantity, stop, limit, trailing settings and currency. Details of any other type
        /// leave everything reset.
        /// </summary>
        private void PrivateInit()
        {
            _forceOpen = false;
            ControlledRisk = false;
            hi = double.NaN; // no trailing step
            _currency = string.Empty;

            var orderDetail = OriginalOrderDetails as OTCOrderRequest;
            if (orderDetail != null)
            {
                Instrument = orderDetail.Instrument;
                if (Instrument is InstrumentDefinitionOTC)
                {
                    _currency = (Instrument as InstrumentDefinitionOTC).OTCCurrency;
                }

                ResetOrderType();
                // Amend mode when a BaseOrder already exists, otherwise new.
                ActionMode = (BaseOrder != null) ? EActionModes.AmendOrder : EActionModes.NewOrder;
            }
            else
            {
                var positionWorkInProgress = OriginalOrderDetails as WorkingOrderDefinition;
                if (positionWorkInProgress != null)
                {
                    var workingOrder = OriginalOrderDetails as WorkingOrderDefinition;
                    BaseOrder = OriginalOrderDetails as IOrder;
                    BaseOrder = BaseOrder;
                    _originalWorkingOrderID = workingOrder.DealID;
                    // Builds a profile from the working order's account alone, which
                    // SendAccountDetailsRequest later reads.
                    AccountProfile
                        = new AccountDefinition(
                            new[]
                                {
                                    workingOrder.Account,
                                    workingOrder.Account,
                                    "N", "N"
                                });

                    Side.Direction = workingOrder.bDirection ? TradeDirection.Buy : TradeDirection.Sell;
                    SetType(workingOrder.GetOrderType());
                    // decimal.Parse uses the current culture and throws on text that is not a
                    // number, so a bad quantity fails construction.
                    Quantity = decimal.Parse(workingOrder.Quantity);
                    _forceOpen = false;

                    double doubleAttempt;
                    // A limit price that fails to parse, or is 0 or below, is ignored and the
                    // limit distance stays as it was.
                    if (Double.TryParse(workingOrder.LimitPrice, out doubleAttempt) && doubleAttempt > 0)
                    {
                        LimitDistance = doubleAttempt;
                    }

                    if (Double.TryParse(workingOrder.StopPrice, out doubleAttempt) && doubleAttempt > 0)
                    {
                        StopDistance = doubleAttempt;
                    }

                    // The trailing distance is read only when the increment is positive, and then
                    // it overrides the stop price set just above. For example, stop 50, increment
                    // 2 and distance 10 give a step of 2 and a stop distance of 10.
                    if (Double.TryParse(workingOrder.TrailingStopIncrement, out doubleAttempt) && doubleAttempt > 0)
                    {
                        TrailingStep = doubleAttempt;

                        if (Double.TryParse(workingOrder.TrailingStopDistance, out doubleAttempt))
                        {
                            StopDistance = doubleAttempt;
                        }
                    }

                    // Stop type G turns on controlled risk and T turns on the trailing flag. Any
                    // other value leaves both off, as reset above.
                    if (workingOrder.StopType == "G")
                        ControlledRisk = true;
                    if (workingOrder.StopType == "T")
                        IsTrailingStop = true;

                    var currency = workingOrder.GetAttribute<Currency>("OrderCurrency");
                    Currency = currency.IsoCode;
                }

                // Same rule as for the OTC request branch: amend mode when a BaseOrder exists,
                // otherwise new.
                ActionMode = (BaseOrder != null) ? EActionModes.AmendOrder : EActionModes.NewOrder;
            }
        }

        /// <summary>
        /// Clears the pending accounts and the event handlers. Base disposal runs in the finally
        /// block even if clearing throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (_pendingAccountRequests != null) _pendingAccountRequests.Clear();
                    StopDistanceChanged = null;
                    LimitDistanceChanged = null;
                    LimitedRiskPremiumFactorChanged = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }


        /// <summary>
        /// Builds the full place or amend text. It uses a new single order without a BaseOrder and
        /// an amend with one, then adds stops and limits, quantity, type, side, scale factor,
        /// account type, corporate action and backdating. It throws ArgumentException when Type or
        /// Side is unset.
        /// </summary>
        public override string Order
        {
            get
            {
                FixMessage msg = CreateMessage();

                SetSizeUnitType(msg);
                CheckUnconditionalOrder(ref msg);

                if (BaseOrder == null)
                {
                    NewSingleOrder(ref msg);
                }
                else
                {
                    OrderAmend(ref msg);
                }

                SetStopsAndLimits(ref msg);

                msg.Set(FixTag.OrderQty, Quantity.ToString());
                if (Type != null)
                {
                    Type.ProcessFixMessage(ref msg, Instrument);
                    msg.Set(FixTag.AllocAccount, "XCON_TRADING");
                }
                else
                {
                    throw new ArgumentException("Type property not set");
                }

                if (Side.Direction != TradeDirection.None)
                {
                    Side.ProcessFixMessage(ref msg);
                }
                else
                {
                    throw new ArgumentException("Side property not set");
                }

                // An unset (minimum) or zero cached scale factor is sent as 1. For example, a
                // cached 0 gives 1, while a cached 100 gives 100.
                if (ScaleFactorFromCache.IsMinValue() || ScaleFactorFromCache == decimal.Zero)
                {
                    msg.Set(FixTag.Factor, "1");
                }
                else
                {
                    msg.Set(FixTag.Factor, ScaleFactorFromCache.ToString());
                }

                SetMessageAccountType(ref msg);

                if (!string.IsNullOrEmpty(CorporateAction))
                {
                    msg.Set(FixTag.CorporateAction, CorporateAction);
                }

                // The backdated time goes out as text in the yyyyMMdd-HH:mm:ss.fff form, together
                // with the duplicate flag Y.
                if (BackdatedDateAndTime != DateTime.MaxValue)
                {
                    msg.Set(FixTag.TransactTime, BackdatedDateAndTime.ToString("yyyyMMdd-HH:mm:ss.fff"));
                    msg.Set(FixTag.DupMessageFlag, "Y");
                }

                return msg.ToString();
            }
        }

        protected override string OrderDelete
        {
            get
            {
                //NB c# will call the polymorphic CreateDeleteMessage()
                var msg = CreateDeleteMessage();

                // Side is applied before OrderCancel, which then writes the cancel fields.
                Side.ProcessFixMessage(ref msg);
                OrderCancel(ref msg);

                return msg.ToString();
            }
        }

        /// <summary>
        /// Adds the OTC new-order fields on top of the base: handling instruction 0, a blank order
        /// id, the currency when set, the allocation account and the send time. OrderAmend calls
        /// this first and then replaces the blank order id.
        /// </summary>
        protected override void NewSingleOrder(ref FixMessage msg)
        {
            //NB c# will call the polymorphic function
            base.NewSingleOrder(ref msg);

            msg.Set(FixTag.HandlInst, "0"); //Indicative
            msg.Set(FixTag.OrderID, ""); //Always blank on place new order
            if (!string.IsNullOrEmpty(Currency))
            {
                msg.Set(FixTag.EF_Currency, Currency);
            }

            // For one user kind, the account comes from the profile and is left out, with a
            // critical log, when the profile is null. Other users get the static account when it
            // is not empty.
            if (UserManager.IsBrightpoolUser)
            {
                if (AccountProfile == null)
                    Logger.LogCritical("Cannot set dordalix account, profile null");
                else
                    msg.Set(FixTag.AllocAccountID, AccountProfile.Account);
            }
            else
            {
                // if user found with correct account info
                string account = UserManager.AccountStatic;
                if (!string.IsNullOrEmpty(account))
                {
                    msg.Set(FixTag.AllocAccountID, account);
                }
            }

            // The send time is whole seconds since the Unix epoch. The positive check only drops a
            // clock at or before the epoch.
            var orderSent = ((DateTimeOffset)DateTime.UtcNow).ToUnixTimeSeconds();
            if (orderSent > 0)
            {
                msg.Set(FixTag.OrderSentTime, orderSent.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Chooses one of three stop forms in priority order: trailing when a non-zero step exists,
        /// then controlled risk, then plain. The limit is added in all three cases when it is not
        /// NaN. With AbsoluteStopLimit, the absolute stop and limit are sent in place of the
        /// distances.
        /// </summary>
        protected override void SetStopsAndLimits(ref FixMessage msg)
        {
            if (TrailingStop)
            {
                msg.Set(FixTag.StopType, "0"); // special order for OTC, Unit String
                msg.Set(FixTag.TrailingStepValue, TrailingStep.ToString());
                msg.Set(FixTag.TrailingStopDistance, StopDistance.ToString());
                // The trailing start is CurrentSidePrice, which is 0 for types it does not handle.
                msg.Set(FixTag.TrailingStopStartPrice, CurrentSidePrice.ToString());
            }
            else if (ControlledRisk)
            {
                msg.Set(FixTag.StopType, "1"); // special order for OTC, Limited Risk
                msg.Set(FixTag.RiskLimitPremiumFactor, _limitedRiskPremiumFactor.ToString());
                msg.Set(FixTag.Stop2Level, AbsoluteStopLimit
                        ? AbsStopDistance.ToString()
                        : StopDistance.ToString());
            }
            else
            {
                // A plain stop is left out when it is NaN, but stop type 0 is always sent.
                double dist = AbsoluteStopLimit ? AbsStopDistance : StopDistance;
                if (!double.IsNaN(dist))
                {
                    msg.Set(FixTag.Stop2Level, dist.ToString());
                }
                msg.Set(FixTag.StopType, "0"); // special order for OTC, Unit String
            }

            // The limit follows the same absolute-or-distance choice as the stop.
            double limit = AbsoluteStopLimit ? AbsLimitDistance : LimitDistance;
            if (!double.IsNaN(limit))
            {
                msg.Set(FixTag.ProfitLevel, limit.ToString());
            }
        }

        /// <summary>
        /// Builds the amend as a new single order, then sets OrderID to the original working
        /// order's deal id, or to BaseOrder's deal id when there is none.
        /// </summary>
        protected override void OrderAmend(ref FixMessage msg)
        {
            NewSingleOrder(ref msg);

            if (_originalWorkingOrderID != null)
            {
                msg.Set(FixTag.OrderID, _originalWorkingOrderID);
            }
            else if (BaseOrder != null)
            {
                msg.Set(FixTag.OrderID, BaseOrder.DealID);
            }
        }

        /// <summary>
        /// Starts the delete message with the type fields, the send time and the website id from
        /// the last successful lookup, which is added only when it is not blank.
        /// </summary>
        protected override FixMessage CreateDeleteMessage()
        {
            FixMessage msg = CreateMessage();
            if (Type != null)
            {
                Type.ProcessFixMessage(ref msg, Instrument);
            }

            var sentTime = ((DateTimeOffset)DateTime.UtcNow).ToUnixTimeSeconds();
            if (sentTime > 0)
            {
                msg.Set(FixTag.OrderSentTime, sentTime.ToString(CultureInfo.InvariantCulture));
            }

            if (_accountSiteTypeSetFromDeleteMessageHell != null && !String.IsNullOrWhiteSpace(_accountSiteTypeSetFromDeleteMessageHell))
                msg.Set(FixTag.AllocAccountWebsiteId, _accountSiteTypeSetFromDeleteMessageHell);
            return msg;
        }

        /// <summary>
        /// Calls the base NewSingleOrder, not the override, so the OTC new-order fields such as
        /// currency and allocation account are not added. It then sets the delete-specific type,
        /// handling and request id, the stop type, quantity and order id.
        /// </summary>
        protected override void OrderCancel(ref FixMessage msg)
        {
            base.NewSingleOrder(ref msg);

            msg.Set(FixTag.OrderType, "UD"); // HACK: Hard coded for OTC.
            msg.Set(FixTag.HandlInst, "1"); //Executed
            msg.Set(FixTag.EF_RfqReqID, "1"); // delete

            if (ControlledRisk)
            {
                msg.Set(FixTag.StopType, "1"); // limit risk
                msg.Set(FixTag.RiskLimitPremiumFactor, _limitedRiskPremiumFactor.ToString());
            }
            else
            {
                msg.Set(FixTag.StopType, "0"); // unit
            }

            msg.Set(FixTag.OrderQty, Quantity.ToString());

            // An empty working order id also falls through to BaseOrder here, whereas OrderAmend
            // checks only for null.
            if (!string.IsNullOrEmpty(_originalWorkingOrderID))
            {
                msg.Set(FixTag.OrderID, _originalWorkingOrderID);
            }
            else if (BaseOrder != null)
            {
                msg.Set(FixTag.OrderID, BaseOrder.DealID);
            }

            CheckUnconditionalOrder(ref msg);
            SetMessageAccountType(ref msg);
        }

        /// <summary>
        /// Bet-input and Dordalix users get the MiFID II client id on both place and delete.
        /// </summary>
        protected void CheckUnconditionalOrder(ref FixMessage msg)
        {
            if (UserManager.IsBetInputUser || UserManager.IsBrightpoolUser) msg.Set(FixTag.MIFID2ClientID, BetInputUser);
        }

        /// <summary>
        /// Writes the account type from the lookup, or logs an error when none is set. The
        /// profile's website id is added when not blank; on deletes it is set after the one from
        /// CreateDeleteMessage.
        /// </summary>
        private void SetMessageAccountType(ref FixMessage msg)
        {
            if (AccountType != null)
            {
                msg.Set(FixTag.AllocAccountAccountType, AccountType);
            }
            else
            {
                Logger.LogError("Unknown account type for otc order, tag " + FixTag.AllocAccountAccountType +" will be blank!");
            }

            if (AccountProfile != null && !String.IsNullOrWhiteSpace(AccountProfile.WebsiteId))
                msg.Set(FixTag.AllocAccountWebsiteId, AccountProfile.WebsiteId);
        }

        /// <summary>
        /// Factory that returns null for details OrderSupported rejects.
        /// </summary>
        internal static L2Order CreateInstance(L2OrderManager order_man,
                                                            object order_details,
                                                            IUserManager userManager,
                                                            IInstrumentDefinitionService instrumentDefinitionService)
        {
            if (OrderSupported(order_details))
            {
                return new L2Order_OTC(order_man, order_details, userManager, instrumentDefinitionService);
            }

            return null;
        }

        public static L2Order_OTC CreateUnitTestInstance(IL2OrderManager order_man,
                                                            object order_details,
                                                            IUserManager userManager,
                                                            IInstrumentDefinitionHandler instrumentDefinitionHandler,
                                                            IScaleFactorService scaleFactorService,
                                                            IExposureHedgeMsgLayer exposureHedgeMessageLayer,
                                                            IInstrumentDefinitionService instrumentDefinitionService,
                                                            ISorLookup sorLookup)
        {
            return new L2Order_OTC(order_man, order_details, userManager, instrumentDefinitionHandler, scaleFactorService, exposureHedgeMessageLayer, instrumentDefinitionService, sorLookup);
        }

        /// <summary>
        /// Accepts a working order, an OTC BaseOrder, an OTC instrument, or an OTC request whose
        /// instrument is OTC. Anything else, including null, gives false.
        /// </summary>
        internal static bool OrderSupported(object order_details)
        {
            if (order_details is WorkingOrderDefinition)
            {
                return true;
            }

            if (order_details is BaseOrder)
            {
                var order = order_details as BaseOrder;
                if (order.IsOTC)
                {
                    return true;
                }
            }

            if (order_details is InstrumentDefinitionOTC)
            {
                return true;
            }

            if (order_details is OTCOrderRequest)
            {
                var request = order_details as OTCOrderRequest;
                if (request.Instrument is InstrumentDefinitionOTC)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// An equity can still trade through this class when its alternate instrument is a tradable
        /// OTC instrument. The RENVOLIO type never is.
        /// </summary>
        internal static Type TradableType(InstrumentDefinitionClass testobject)
        {
            // An OTC instrument qualifies only when its exchange is marked tradable; otherwise the
            // later checks still run.
            if (testobject is InstrumentDefinitionOTC)
            {
                if (testobject.Exchange.Tradable)
                {
                    return typeof (L2Order_OTC);
                }
            }

            var igmtfinst = testobject as InstrumentDefinitionRENVOLIO;
            if (igmtfinst != null)
            {
                return null;
            }

            var eqinst = testobject as InstrumentDefinitionEquity;
            if (eqinst != null)
            {
                // For an equity, the alternate instrument decides: it must be OTC and on a
                // tradable exchange.
                var otcinst = eqinst.AltInstrument as InstrumentDefinitionOTC;
                if (otcinst != null)
                {
                    if (otcinst.Exchange.Tradable)
                    {
                        return typeof(L2Order_OTC);
                    }
                }
            }

            return null;
        }

        public DateTime BackdatedDateAndTime
        {
            get { return _backdatedDateAndTime; }
            set { _backdatedDateAndTime = value; }
        }

        /// <summary>
        /// Absolute stop value, sent in place of StopDistance when AbsoluteStopLimit is true.
        /// </summary>
        public double AbsStopDistance
        {
            get { return absStopDistance; }
            set { absStopDistance = value; }
        }

        /// <summary>
        /// Absolute limit value, sent in place of LimitDistance when AbsoluteStopLimit is true.
        /// </summary>
        public double AbsLimitDistance
        {
            get { return absLimitDistance; }
            set { absLimitDistance = value; }
        }

        /// <summary>
        /// Every set raises LimitDistanceChanged, including sets made by PrivateInit during
        /// construction.
        /// </summary>
        public override double LimitDistance
        {
            get { return base.LimitDistance; }
            set
            {
                base.LimitDistance = value;
                FireLimitDistanceChanged();
            }
        }

        /// <summary>
        /// Every set raises StopDistanceChanged, including the trailing distance set by
        /// PrivateInit.
        /// </summary>
        public override double StopDistance
        {
            get { return base.StopDistance; }
            set
            {
                base.StopDistance = value;
                FireStopDistanceChanged();
            }
        }

        /// <summary>
        /// Stored in hi, and every set raises the validation change. NaN or 0 mean no trailing
        /// step.
        /// </summary>
        public virtual double TrailingStep
        {
            get { return hi; }
            set
            {
                hi = value;
                FireValidationChanged();
            }
        }

        /// <summary>
        /// True only for a real, non-zero step. For example, NaN or 0 give false and 0.5 gives
        /// true. This is separate from IsTrailingStop, so the two can disagree.
        /// </summary>
        public bool TrailingStop
        {
            get
            {
                if (Double.IsNaN(TrailingStep)) return false;
                if (TrailingStep == 0) return false;
                return true;
            }
        }

        private bool _istrailingStop;
        /// <summary>
        /// Flag set from a working order's T stop type. Validate uses it to require a step, while
        /// the messages rely on TrailingStop.
        /// </summary>
        public bool IsTrailingStop
        {
            get {
                return _istrailingStop;
            }
            set
            {
                _istrailingStop = value;
                FireValidationChanged();
            }
        }

        public event EventHandler LimitedRiskPremiumFactorChanged;
        /// <summary>
        /// Re-raises the base notification with this order as the sender and empty arguments.
        /// </summary>
        protected override void OnLimitedRiskPremiumFactorChanged(Object sender, EventArgs eventArgs)
        {
            if (LimitedRiskPremiumFactorChanged != null)
            {
                // Passing empty EventArgs as this is specific to L2Order_OTC
                LimitedRiskPremiumFactorChanged(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Sent as the currency tag on new and amend messages when not empty; every set raises the
        /// validation change.
        /// </summary>
        public override string Currency
        {
            get { return _currency; }
            set
            {
                _currency = value;
                FireValidationChanged();
            }
        }

        /// <summary>
        /// Live scale factor looked up by symbol, suffix and share flag; ScaleOTCPrice divides by
        /// it.
        /// </summary>
        public virtual decimal ScaleFactorFromFeed
        {
            get
            {
                return _scaleFactorService.GetScaleFactorForInstrument(Symbol, SymbolSfx, IsShare);
            }
        }

        /// <summary>
        /// Cached scale factor looked up by symbol only, sent as the factor tag in the Order
        /// message.
        /// </summary>
        public decimal ScaleFactorFromCache
        {
            get { return _scaleFactorService.GetSFFromCache(Symbol); }
        }

        /// <summary>
        /// Returns the value unchanged when the instrument or order is null, when the value is NaN,
        /// or for betting instruments. Otherwise it takes the singleton service's scaled value and
        /// returns it as is for FX or shares; for other instruments it divides by the order's feed
        /// factor, so scaled 5000 with feed factor 100 gives 50.
        /// </summary>
        public static double ScaleOTCPrice(InstrumentDefinitionOTC otcInstrument, L2Order_OTC otcOrder, double value)
        {
            if (otcInstrument != null && otcOrder != null &&  !Double.IsNaN(value))
            {
                if (otcInstrument.IsBetting)
                {
                    return value * 1d;
                }


                double scaledValue =
                    ScaleFactorService.Instance.GetScaledValueForInstrument(otcInstrument.Symbol, otcInstrument.SymbolSfx,
                                                                            value, otcInstrument.IsShare);

                //if its OTC fx then we dont touch it as lightstreamer dont have scale factors for fx and everything is in pips or percents...
                //if its a share then we dont touch it
                //otherwise we divide OUT the scale factor
                //sf 1/1000, value 152300...152.30
                //152300 * (1/1000) --> 152.30
                if (otcInstrument.IsFXOTC || otcInstrument.IsShare) return scaledValue;

                // A feed factor of 0 makes the reciprocal infinite, so a positive value comes back
                // as infinity rather than throwing.
                scaledValue *= Convert.ToDouble(1.00 / Convert.ToDouble(otcOrder.ScaleFactorFromFeed));

                return scaledValue;
            }

            return value;
        }

        /// <summary>
        /// Raises the validation change only when the value actually changes.
        /// </summary>
        public bool AbsoluteStopLimit
        {
            get
            {
                return _absoluteStopLimit;
            }
            set
            {
                if (_absoluteStopLimit != value)
                {
                    _absoluteStopLimit = value;
                    FireValidationChanged();
                }
            }
        }

        /// <summary>
        /// Order id waiting for the account lookup; each callback empties it, except the early
        /// return inside the lock.
        /// </summary>
        private string _pendingOrderID;
        private bool _absoluteStopLimit;

        private double absLimitDistance;
        private double absStopDistance;
        private string accountType;

        /// <summary>
        /// Site type from the account lookup, sent as the account type tag. It is cleared at the
        /// start of each lookup.
        /// </summary>
        public string AccountType
        {
            get { return accountType; }
            set { accountType = value; }
        }

        private string _corporateAction;

        /// <summary>
        /// Added to the place message only when not empty.
        /// </summary>
        public string CorporateAction
        {
            get { return _corporateAction; }
            set { _corporateAction = value; }
        }

        /// <summary>
        /// Website id from the last successful lookup, read only by CreateDeleteMessage.
        /// </summary>
        private string _accountSiteTypeSetFromDeleteMessageHell;
    }
}
