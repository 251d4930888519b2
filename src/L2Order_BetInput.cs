/*
 * Models a bet-input order on an OTC instrument and turns it into FIX tags. CreateInstance first
 * checks OrderSupported, then the private constructor sets settlement defaults, and PrivateInit
 * loads either a BetInputOrderRequest or a WorkingOrderDefinition and picks a new or amend action
 * mode. During placement, the overrides add the account, sub account, commission,
 * physical-settlement and stop/limit tags to the message built by the base class. The Order
 * property adds the site type, a timestamp, the channel and the knockout tags to the base message.
 * The physical-trade fields and validity flags feed Validate, and their setters report each change
 * through FireValidationChanged.
 */
using CALRIRIX.Business.AccountManagement;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.Business.Rest.Session;
using CALRIRIX.Business.TradeBook;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using EnumTypes = CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CommissionOverride = CALRIRIX.Business.OrderManager.CommissionOverride;
using System;

namespace CALRIRIX.Business
{
    /// <summary>
    /// Bet input order type implementation of OTC order type
    /// </summary>
    public class L2Order_BetInput : L2Order_OTC, IL2Order_BetInput
    {
        #region Private Fields
        private bool _crsOverride;
        private bool _flagAsInvalidUntilAnAccountIsSelected;
        /// <summary>
        /// When set, this profile is used ahead of MainAccountProfile for the FIX Account tag in
        /// ProcessAccountDetails; RestoreForcedValues sets it back to null.
        /// </summary>
        private IAllocationIdentifier _forcedAccountProfileToUse;
        private string _forcedSubAccount;
        /// <summary>
        /// Source of the Account tag when no forced profile is set, and of the originator id
        /// written in NewSingleOrder.
        /// </summary>
        private IAllocationIdentifier _mainAccountprofile;
        private string _subAccount;
        /// <summary>
        /// Turns on the settlement checks in Validate and the settlement tags in
        /// SetPhysicalTradeOverride.
        /// </summary>
        private bool _isPhysicalTrade;
        private string _linkedOrderId;
        private string _tradeDate;
        private string _settlementDate;
        private string _settlementOffset;
        private string _settlementStatus;
        private string _transactionType;
        /// <summary>
        /// Unlike the settlement-offset and trade-date flags, the constructor leaves this one
        /// false, so a physical trade fails Validate until the linked order id is marked valid.
        /// </summary>
        private bool _isLinkedOrderIdValid;
        private bool _isSettlementOffsetValid;
        private bool _isTradeDateValid;
        /// <summary>
        /// Starts at 0, which the Order getter treats as "no knockout", so no knockout tags are
        /// sent until a nonzero level is set.
        /// </summary>
        private double _knockoutLevel;

        private string _stackedCliOrdId;
        public string StackedClOrdId
        {
            get
            {
                return _stackedCliOrdId;
            }

            set
            {
                _stackedCliOrdId = value;
            }
        }

        public override string Order
        {
            get
            {
                string order = base.Order;
                FixMessage message = new FixMessage(order);

                // A missing site type does not stop the message; it is logged and the tag is left
                // out.
                if (this.AccountSiteType != null)
                {
                    message.Set(FixString.L2XINT_AccountSiteType, this.AccountSiteType);
                }
                else
                {
                    Logger.LogError($"Unknown account site type for otc order, tag {FixString.L2XINT_AccountSiteType} will be blank!");
                }

                // Whole seconds since the Unix epoch in UTC, written with the invariant culture so
                // the digits do not depend on the machine locale.
                var timestamp = ((DateTimeOffset)DateTime.UtcNow).ToUnixTimeSeconds();
                if (timestamp > 0)
                {
                    message.Set(FixString.L2XINT_BetInputTimestamp, timestamp.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                if (!string.IsNullOrEmpty(Channel))
                {
                    message.Set(FixString.L2XINT_BetinputChannel, Channel);
                }
                // Both NaN and 0 mean "no knockout". When a level is set, the Price tag is
                // replaced by the distance from the quote price to the knockout level, but only if
                // GetKnockoutPriceDiff returns text.
                if (!double.IsNaN(KnockoutLevel) && KnockoutLevel != 0)
                {
                    message.Set(FixString.L2XINT_KnockoutLevel, KnockoutLevel.ToString());

                    string knockoutPriceDiff = GetKnockoutPriceDiff(this);
                    if (!string.IsNullOrEmpty(knockoutPriceDiff))
                    {
                        KnockoutPriceDiff = knockoutPriceDiff;
                        message.Set(FixString.Price, KnockoutPriceDiff);
                    }
                }

                return message.ToString();
            }
        }

        /// <summary>
        /// Returns the absolute distance between the at-quote optional price and the knockout level
        /// as invariant text. For example, an optional price of 105.5 and a knockout of 100 give
        /// "5.5". It returns an empty string when the order type is not OrderType_AtQuote or the
        /// optional price is NaN, and the Order getter then leaves Price unchanged.
        /// </summary>
        public static string GetKnockoutPriceDiff(L2Order_BetInput order)
        {
            OrderType_AtQuote atQuoteOrder = order.Type as OrderType_AtQuote;
            if (atQuoteOrder != null && !double.IsNaN(atQuoteOrder.OptionalPrice))
            {
                double diff = Math.Abs(atQuoteOrder.OptionalPrice - order.KnockoutLevel);
                return diff.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            return string.Empty;
        }

        /// <summary>
        /// The subaccount (a string usually admin provided) to use for this order.
        /// </summary>
        public string SubAccount
        {
            get { return _subAccount; }
            set
            {
                // Events fire only when the new text differs from the stored text, so setting the
                // same sub account again raises nothing.
                if (SetSubAccountWithoutRaisingEvents(value))
                    RaisePOAChangedEvents();
            }
        }

        /// <summary>
        /// The main account to use for a trade
        /// </summary>
        public IAllocationIdentifier MainAccountProfile
        {
            get { return _mainAccountprofile; }
            set { _mainAccountprofile = value; }
        }

        /// <summary>
        /// Used to force a sub account
        /// </summary>
        public string ForcedSubAccount
        {
            set { _forcedSubAccount = value; }
        }

        /// <summary>
        /// Used to flag the order as invalid until an account is selected
        /// </summary>
        public bool FlagAsInvalidUntilAnAccountIsSelected
        {
            get { return _flagAsInvalidUntilAnAccountIsSelected; }
            set { _flagAsInvalidUntilAnAccountIsSelected = value; }
        }

        /// <summary>
        /// Force the OTC to use a profile rather than the logical profile
        /// </summary>
        public IAllocationIdentifier ForcedAccountProfileToUse
        {
            set { _forcedAccountProfileToUse = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether order is a physical trade.
        /// </summary>
        public bool IsPhysicalTrade
        {
            // Changing this flag adds or drops the settlement conditions in Validate, so listeners
            // are told to re-validate.
            get
            {
                return _isPhysicalTrade;
            }
            set
            {
                _isPhysicalTrade = value;
                FireValidationChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value of linked order id.
        /// </summary>
        public string LinkedOrderId
        {
            get
            {
                return _linkedOrderId;
            }
            set
            {
                _linkedOrderId = value;
                FireValidationChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value of trade date.
        /// </summary>
        public string TradeDate
        {
            get
            {
                return _tradeDate;
            }
            set
            {
                _tradeDate = value;
                FireValidationChanged();
            }
        }

        /// <summary>
        /// No validation event is raised here. Its value is sent in the settlement-offset tag only
        /// when TransactionType is "O".
        /// </summary>
        public string SettlementDate
        {
            get
            {
                return _settlementDate;
            }
            set
            {
                _settlementDate = value;
            }
        }

        /// <summary>
        /// Gets or sets a value of settlement offset if transaction type is non open order.
        /// </summary>
        public string SettlementOffset
        {
            get
            {
                return _settlementOffset;
            }
            set
            {
                _settlementOffset = value;
                FireValidationChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value of settlement status.
        /// </summary>
        public string SettlementStatus
        {
            get
            {
                return _settlementStatus;
            }
            set
            {
                _settlementStatus = value;
                FireValidationChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value of transaction type.
        /// </summary>
        public string TransactionType
        {
            get
            {
                return _transactionType;
            }
            // No validation event is raised here. The value decides in SetPhysicalTradeOverride
            // whether SettlementDate or SettlementOffset goes into the settlement-offset tag.
            set
            {
                _transactionType = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if linked order id is valid.
        /// </summary>
        public bool IsLinkedOrderIdValid
        {
            get
            {
                return _isLinkedOrderIdValid;
            }
            set
            {
                _isLinkedOrderIdValid = value;
                FireValidationChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if settlement offset is valid.
        /// </summary>
        public bool IsSettlementOffsetValid
        {
            get
            {
                return _isSettlementOffsetValid;
            }
            set
            {
                _isSettlementOffsetValid = value;
                FireValidationChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if trade date is valid.
        /// </summary>
        public bool IsTradeDateValid
        {
            get
            {
                return _isTradeDateValid;
            }
            set
            {
                _isTradeDateValid = value;
                FireValidationChanged();
            }
        }

        /// <summary>
        /// Gets the period only.
        /// </summary>
        public string Period
        {
            // Computed on each read from the instrument's strategy description, so Instrument must
            // be set before this is read.
            get
            {
                return PeriodFormatter.ParseAndFormatPeriodSimple(Instrument.StrategyDescription);
            }
        }

        /// <summary>
        /// CRS Override
        /// </summary>
        public bool CRSOverride
        {
            get
            {
                return _crsOverride;
            }
            set
            {
                _crsOverride = value;
            }
        }

        /// <summary>
        /// Gets or sets whether transaction reports are excluded. The fix message carries "Y" when excluded, "N" otherwise.
        /// </summary>
        public bool ExcludeTransactionReport { get; set; }

        /// <summary>
        /// Gets or sets the knockout level of bet order.
        /// </summary>
        public double KnockoutLevel
        {
            get
            {
                return _knockoutLevel;
            }
            // Stores the value and raises KnockoutChanged only when it differs by at least
            // double.Epsilon, so an equal assignment is silent. A NaN value makes the comparison
            // false, so NaN is never stored.
            set
            {
                if (Math.Abs(_knockoutLevel - value) >= double.Epsilon)
                {
                    _knockoutLevel = value;
                    Fire_KnockoutChanged();
                }
            }
        }

        /// <summary>
        /// Difference between atQuote order and knock out potential price
        /// </summary>
        public string KnockoutPriceDiff { get; set; }

        #endregion

        #region Events

        public event SingleParamDelegate<double> KnockoutChanged;

        /// <summary>
        /// Copies the delegate to a local before calling it, so a handler that unsubscribes in the
        /// meantime does not cause a null call. Nothing is raised while the base order's _resetting
        /// flag is set.
        /// </summary>
        private void Fire_KnockoutChanged()
        {
            var handler = KnockoutChanged;

            if (!_resetting)
                if (handler != null) handler(KnockoutLevel);
        }

        #endregion

        #region Private Constructor
        /// <summary>
        /// Private constructor. Constructor instantiated through the OrderFactory. OrderFactory ensures that Create method is passed a valid order_details object before it allows Orders to be created from those object types.
        /// </summary>
        /// <param name="orderManager">The Order Manager instantiating this order</param>
        /// <param name="orderDetails">The object containing the required details for this order object.</param>
        private L2Order_BetInput(L2OrderManager orderManager, object orderDetails, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService) : base(orderManager, orderDetails, userManager, instrumentDefinitionService)
        {
            // Default settlement state for a new bet input: today's local date as yyyy-MM-dd, an
            // offset of "2", status "UNSETTLED" and transaction type "O". The offset and trade
            // date start out valid; the linked order id does not.
            _subAccount = string.Empty;
            _linkedOrderId = string.Empty;
            _tradeDate = DateTime.Now.Date.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            _settlementOffset = "2";
            _settlementStatus = "UNSETTLED";
            _transactionType = "O";

            _isSettlementOffsetValid = true;
            _isTradeDateValid = true;
            // Runs after the field defaults so that PrivateInit can load the order details on top
            // of them.
            PrivateInit();
        }
        #endregion

        #region Order Creation and initialisation

        /// <summary>
        /// Creates a bet input order when the order details are supported.
        /// </summary>
        internal static L2Order CreateInstance(L2OrderManager order_man, object order_details, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService)
        {
            // Returns null rather than throwing for details this type cannot handle, so the caller
            // can try another order type.
            if (OrderSupported(order_details))
                return new L2Order_BetInput(order_man, order_details, userManager, instrumentDefinitionService);

            return null;
        }

        /// <summary>
        /// Returns whether the given order details can be handled by this order type.
        /// </summary>
        internal static bool OrderSupported(object order_details)
        {
            // Accepts a BetInputOrderRequest, or any trade-book BaseOrder whose IsBetInput flag is
            // set.
            if (order_details is BetInputOrderRequest)
                return true;

            TradeBook.DataModel.BaseOrder baseOrder = order_details as TradeBook.DataModel.BaseOrder;
            return baseOrder != null && baseOrder.IsBetInput;
        }

        /// <summary>
        /// Returns the order type able to trade the given instrument, or null.
        /// </summary>
        internal static Type TradableType(InstrumentDefinitionClass testobject)
        {
            // Needs both an OTC instrument definition and an exchange marked tradable; for
            // anything else it returns null.
            if (testobject is InstrumentDefinitionOTC && testobject.Exchange.Tradable)
                return typeof(L2Order_BetInput);

            return null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Resets the forced-open, controlled-risk and premium-factor state, then fills the order
        /// from OriginalOrderDetails. A BetInputOrderRequest supplies the instrument and its OTC
        /// currency. A WorkingOrderDefinition supplies account, side, type, quantity and distances.
        /// In both paths, a non-null BaseOrder selects amend mode and a null one selects new-order
        /// mode.
        /// </summary>
        private void PrivateInit()
        {
            _forceOpen = false;
            ControlledRisk = false;
            hi = double.NaN;
            _limitedRiskPremiumFactor = double.NaN;
            _currency = string.Empty;

            if (OriginalOrderDetails is BetInputOrderRequest)
            {
                BetInputOrderRequest split_details = OriginalOrderDetails as BetInputOrderRequest;
                Instrument = split_details.Instrument;

                // Only OTC instruments carry a currency here; for any other instrument, _currency
                // stays the empty string set above.
                if (Instrument is InstrumentDefinitionOTC)
                {
                    InstrumentDefinitionOTC instrumentOTC = Instrument as InstrumentDefinitionOTC;
                    _currency = instrumentOTC.OTCCurrency;
                }
                ResetOrderType();

                if (BaseOrder != null)
                {
                    ActionMode = EActionModes.AmendOrder;
                }
                else
                {
                    ActionMode = EActionModes.NewOrder;
                }
            }
            else
            {
                if (OriginalOrderDetails is WorkingOrderDefinition)
                {
                    WorkingOrderDefinition details = OriginalOrderDetails as WorkingOrderDefinition;
                    BaseOrder = OriginalOrderDetails as IOrder;
                    BaseOrder = BaseOrder;
                    _originalWorkingOrderID = details.DealID;
                    // The working order's account is used for both account fields, with "N" for
                    // the remaining two fields.
                    AccountProfile = new AccountDefinition(new[] { details.Account, details.Account, "N", "N" });

                    Side.Direction = details.bDirection ? EnumTypes.TradeDirection.EBuy : EnumTypes.TradeDirection.ESell;
                    SetType(details.GetOrderType());
                    // decimal.Parse throws if the quantity text is not a number, so a malformed
                    // working order fails here.
                    Quantity = decimal.Parse(details.Quantity);
                    _forceOpen = false;
                    double price;
                    // A limit or stop distance is copied only when its text parses and is
                    // positive; otherwise the current distance is kept.
                    if (double.TryParse(details.LimitPrice, out price) && price > 0)
                        LimitDistance = price;
                    if (double.TryParse(details.StopPrice, out price) && price > 0)
                        StopDistance = price;
                    // A positive trailing increment marks a trailing stop. In that case the
                    // trailing distance, if it parses, replaces the StopDistance set just above,
                    // with no positivity check.
                    if (double.TryParse(details.TrailingStopIncrement, out price) && price > 0)
                    {
                        TrailingStep = price;
                        if (double.TryParse(details.TrailingStopDistance, out price))
                            StopDistance = price;
                    }
                    // Stop type "G" turns on ControlledRisk, which sends SetStopsAndLimits down
                    // its controlled-risk branch.
                    if (details.StopType == "G")
                        ControlledRisk = true;
                }

                if (BaseOrder != null)
                {
                    ActionMode = EActionModes.AmendOrder;
                }
                else
                {
                    ActionMode = EActionModes.NewOrder;
                }
            }
        }
        #endregion

        #region Order initialisation

        /// <summary>
        /// Reset function that undoes the actions of a manual init protocol
        /// </summary>
        public override void InitialiseOrder()
        {
            // The base reset runs first and PrivateInit then applies this type's values, so values
            // loaded from the order details win over base defaults.
            base.InitialiseOrder();
            PrivateInit();
        }

        /// <summary>
        /// Undoes the manual initialisation so that the order moves to a valid state
        /// </summary>
        protected override void RestoreForcedValues()
        {
            base.RestoreForcedValues();

            // Clears the forced overrides so ProcessAccountDetails falls back to
            // MainAccountProfile.
            _forcedSubAccount = null;
            _forcedAccountProfileToUse = null;
        }

        #endregion

        #region Account and Sub Account changing

        /// <summary>
        /// Sets the sub account without raising events.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private bool SetSubAccountWithoutRaisingEvents(string value)
        {
            // Uses ordinary string equality, so null and empty count as different values.
            bool hasChanged = false;
            if (_subAccount != value)
            {
                _subAccount = value;
                hasChanged = true;
            }
            return hasChanged;
        }

        /// <summary>
        /// Raises the sub account changed events.
        /// </summary>
        private void RaiseSubAccountChangedEvents()
        {
            this.Fire_AccountProfileChanged();
            FireOrderChangedEvent();
        }

        public void SetPOAWithEvents(IAllocationIdentifier subAccountProfile)
        {
            // The profile is set first and the events raised afterwards, so listeners see the new
            // value.
            SetPOAWithoutTriggeringEvents(subAccountProfile);
            RaisePOAChangedEvents();
        }

        public void SetAccountProfileAndSubAccountWithEvents(IAllocationIdentifier accountP, string subAcc)
        {
            // Both values are stored before any event is raised, so listeners see the pair
            // together. An account change raises only the account events, even if the sub account
            // also changed. The sub-account events are raised only when the account itself did not
            // change.
            bool accountHasChanged = SetAccountProfileWithoutTriggeringEvents(accountP);
            bool subAccountHasChanged = SetSubAccountWithoutRaisingEvents(subAcc);

            if (accountHasChanged)
            {
                RaiseAccountProfileChangedEvents();
            }
            else if (subAccountHasChanged)
            {
                RaiseSubAccountChangedEvents();
            }
        }
        #endregion

        #region Validation

        /// <summary>
        /// Returns whether the order is valid or not
        /// </summary>
        /// <returns>True if the order is valid, false otherwise</returns>
        protected override bool Validate()
        {
            // While this flag is set, every other check is skipped and the order stays invalid.
            if (_flagAsInvalidUntilAnAccountIsSelected)
                return false;

            bool accountProfileIsValid = AccountProfile != null && !string.IsNullOrEmpty(AccountProfile.Account);
            bool subAccountProfileIsValid = SubAccountProfile != null && !string.IsNullOrEmpty(SubAccountProfile.Account);
            bool subAccountStringIsValid = !string.IsNullOrEmpty(SubAccount);
            // Non-physical trades pass this check automatically. A physical trade also needs all
            // three settlement flags to be true and the session to allow trade correction.
            bool settlementOfBetIsValid = !IsPhysicalTrade || (IsLinkedOrderIdValid && IsSettlementOffsetValid && IsTradeDateValid && MainSessionView.SessionState.CanCorrectTrade);

            // The base validation is called last, so it runs only when all of this type's checks
            // have passed.
            return accountProfileIsValid && subAccountProfileIsValid && subAccountStringIsValid && settlementOfBetIsValid && base.Validate();
        }
        #endregion

        #region Order Sequence

        /// <summary>
        /// Public wrappers that let outside callers run the protected pre- and post-processing
        /// steps directly.
        /// </summary>
        public void PreProcessOrderPublic(string orderID)
        {
            this.PreProcessOrder(orderID);
        }

        public void PostProcessOrderPublic()
        {
            this.PostProcessOrder();
        }

        protected override void PreProcessOrder(string orderID)
        {
            // Builds a trade-book order record from the current sub account, account text,
            // bet-input user, side, type, quantity, distances and stop type. That record is kept
            // in _MyOrder and added to the shared trade-book repository.
            Order ord = new Order(orderID, this.Instrument, false, this.SubAccount, this.AccountAsString(), this.BetInputUser, this.Side, this.Type, this.Quantity, false, "A", StopDistance, LimitDistance, GetStopType());
            _MyOrder = ord;
            TradeBook.TradeBook.Instance.Repository.AddOrder(ord);
        }
        #endregion

        #region Fix Construction

        /// <summary>
        /// Builds the standard part of a newordersingle fix message. More specific animations should override this and add in their particular protocols
        /// </summary>
        /// <param name="msg">The message to be added to</param>
        protected override void NewSingleOrder(ref FixMessage msg)
        {
            // The base message is built first and then extended. The originator id is set only
            // when MainAccountProfile is an AccountDefinition.
            base.NewSingleOrder(ref msg);

            if (MainAccountProfile is AccountDefinition)
            {
                AccountDefinition def = MainAccountProfile as AccountDefinition;
                msg.Set(FixString.LogiMarketOriginatorId, def.Account);
            }

            CheckUnconditionalOrder(ref msg);
            // The exclude-transaction-report tag is always written, as "Y" or "N".
            msg.Set(FixString.L2XINT_ExcludeTransactionReport, ExcludeTransactionReport ? "Y" : "N");
            // Setting this flag here lets a later SetCapOverride call add the cap-override tag for
            // this order.
            OverrideCapCheck = true;
        }

        #endregion

        #region Account and Profile
        protected override void ProcessAccountDetails(ref FixMessage msg)
        {

            // The forced profile takes precedence. If neither profile is an AccountDefinition,
            // including when both are null, the message cannot be built and an exception is
            // thrown.
            if ((_forcedAccountProfileToUse ?? MainAccountProfile) is AccountDefinition)
            {
                AccountDefinition def = ((_forcedAccountProfileToUse ?? MainAccountProfile) as AccountDefinition);
                msg.Set(FixString.Account, def.Account);
            }
            else
            {
                throw new Exception("Account ID has not been set for this trade");
            }

            // The sub account text serves as both the profile name and its account, with 100
            // passed as the third constructor argument.
            ProfileDefinition profile = new ProfileDefinition(this.SubAccount, new AccountDefinition(this.SubAccount), 100);

            msg.Set(FixString.L2XINT_SubAccount, this.SubAccount);

            // The position-code tags are merged in only when the profile reports a positive
            // cumulative quantity.
            if (profile.CumulativeQuantity > 0)
            {
                msg.Set(profile.ToFixMessage(FixString.PositionCode));
            }
        }


        protected override void SetCapOverride(FixMessage msg)
        {
            // The cap-override tag is written as "Y" only when both UserManager.IGUser and
            // OverrideCapCheck are true; otherwise the message is left as is.
            if (UserManager.IGUser)
            {
                if (OverrideCapCheck)
                {
                    msg.Set(FixString.L2XINT_CapOverride, "Y");
                }
            }

        }

        protected override void SetCRSOverride(FixMessage msg, double? LRPremiumFactor)
        {
            // With no premium factor, no CRS tag is added. A value such as 0.25 is written as
            // "0.25" whatever the machine locale.
            if (LRPremiumFactor.HasValue)
            {
                msg.Set(FixString.L2XINT_CRSPremiumFactor, LRPremiumFactor.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Each override branch first clears any earlier override tags, so switching types never
        /// leaves stale values. NoCommissionOverride only clears them. A type that matches no
        /// branch leaves the message untouched.
        /// </summary>
        protected override void SetCommissionOverride(FixMessage msg)
        {
            if (CommissionType == CommissionOverride.CommissionType.NoCommissionOverride)
            {
                RemoveCommissionOverrideFromMessage(msg);
            }
            else if (CommissionType == CommissionOverride.CommissionType.CommissionAmount)
            {
                RemoveCommissionOverrideFromMessage(msg);
                msg.Set(FixString.L2XINT_CommissionOverrideType, "0");
                // Money amounts always have two decimals, for example 12.5 becomes "12.50".
                msg.Set(FixString.L2XINT_CommissionOverrideValue, CommissionAmount.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
                msg.Set(FixString.L2XINT_CommissionOverrideComment, CommissionComment);
            }
            else if (CommissionType == CommissionOverride.CommissionType.BasisPoints)
            {
                RemoveCommissionOverrideFromMessage(msg);
                msg.Set(FixString.L2XINT_CommissionOverrideType, "1");
                // Basis points keep two to six decimals, for example 2 becomes "2.00" and
                // 3.1234567 becomes "3.123457".
                msg.Set(FixString.L2XINT_CommissionOverrideValue, CommissionAmount.ToString("0.00####", System.Globalization.CultureInfo.InvariantCulture));
                msg.Set(FixString.L2XINT_CommissionOverrideComment, CommissionComment);
            }
            else if (CommissionType == CommissionOverride.CommissionType.ElectronicTemplate)
            {
                RemoveCommissionOverrideFromMessage(msg);
                msg.Set(FixString.L2XINT_CommissionOverrideType, "2");
                // The electronic-template override carries the fixed value "/EC" instead of an
                // amount.
                msg.Set(FixString.L2XINT_CommissionOverrideValue, "/EC");
                msg.Set(FixString.L2XINT_CommissionOverrideComment, CommissionComment);
            }
            else if (CommissionType == CommissionOverride.CommissionType.OverrideCommissionAndCharges)
            {
                RemoveCommissionOverrideFromMessage(msg);
                msg.Set(FixString.L2XINT_CommissionOverrideType, "3");
                msg.Set(FixString.L2XINT_CommissionOverrideValue, string.Empty);
                msg.Set(FixString.L2XINT_CommissionOverrideComment, CommissionComment);
            }
            else if (CommissionType == CommissionOverride.CommissionType.OverrideCommission)
            {
                RemoveCommissionOverrideFromMessage(msg);
                msg.Set(FixString.L2XINT_CommissionOverrideType, "4");
                msg.Set(FixString.L2XINT_CommissionOverrideValue, string.Empty);
                msg.Set(FixString.L2XINT_CommissionOverrideComment, CommissionComment);
            }
        }

        public override void SetPhysicalTradeOverride(FixMessage msg)
        {
            base.SetPhysicalTradeOverride(msg);

            // The settlement tags are removed before the physical check, so an order switched back
            // to non-physical sends none of them.
            RemovePhysicalTradeFromMessage(msg);

            if (!_isPhysicalTrade)
                return;

            msg.Set(FixString.TradeDate, TradeDate);
            msg.Set(FixString.L2XINT_SettlementStatus, SettlementStatus);
            // For transaction type "O", the settlement-offset tag carries SettlementDate; for any
            // other type it carries SettlementOffset.
            msg.Set(FixString.L2XINT_SettlementOffset, TransactionType == "O" ? SettlementDate : SettlementOffset);
            msg.Set(FixString.L2XINT_LinkedClOrderID, LinkedOrderId);
            msg.Set(FixString.L2XINT_TransactionType, TransactionType);
        }

        protected override void RemoveCommissionOverrideFromMessage(FixMessage msg)
        {
            // Each tag is checked for existence before it is removed, so the method can be called
            // on a message that never had an override.
            if (msg.Exists(FixString.L2XINT_CommissionOverrideType))
                msg.Remove(FixString.L2XINT_CommissionOverrideType);

            if (msg.Exists(FixString.L2XINT_CommissionOverrideValue))
                msg.Remove(FixString.L2XINT_CommissionOverrideValue);

            if (msg.Exists(FixString.L2XINT_CommissionOverrideComment))
                msg.Remove(FixString.L2XINT_CommissionOverrideComment);
        }

        /// <summary>
        /// Removes the five settlement tags that SetPhysicalTradeOverride writes, in the same way
        /// as the commission helper.
        /// </summary>
        private static void RemovePhysicalTradeFromMessage(FixMessage msg)
        {
            if (msg.Exists(FixString.TradeDate))
                msg.Remove(FixString.TradeDate);

            if (msg.Exists(FixString.L2XINT_SettlementStatus))
                msg.Remove(FixString.L2XINT_SettlementStatus);

            if (msg.Exists(FixString.L2XINT_SettlementOffset))
                msg.Remove(FixString.L2XINT_SettlementOffset);

            if (msg.Exists(FixString.L2XINT_LinkedClOrderID))
                msg.Remove(FixString.L2XINT_LinkedClOrderID);

            if (msg.Exists(FixString.L2XINT_TransactionType))
                msg.Remove(FixString.L2XINT_TransactionType);
        }
        #endregion

        #region Stop/Limits

        /// <summary>
        /// Setting stops and limits
        /// </summary>
        /// <param name="msg"></param>
        protected override void SetStopsAndLimits(ref FixMessage msg)
        {
            //Trailing stop
            if (TrailingStop == true)
            {
                msg.Set(FixString.TrailingStop, "0");
                msg.Set(FixString.L2XINT_TrailingStopSize, TrailingStep.ToString());
                msg.Set(FixString.L2XINT_TrailingStopDistance, StopDistance.ToString());
                // The trailing stop is sent with its step, its distance and the current price on
                // the order's side.
                msg.Set(FixString.L2XINT_TrailingStopCurr, CurrentSidePrice.ToString());
            }
            else if (ControlledRisk == true)
            {
                msg.Set(FixString.TrailingStop, "1"); //Controlled Risk
                // Controlled risk sends the premium factor as the cap-loss threshold. PrivateInit
                // sets that factor to NaN, so this is "NaN" unless it has been set since.
                msg.Set(FixString.CapLossThreshold, _limitedRiskPremiumFactor.ToString()); //Controlled Risk
                if (AbsoluteStopLimit == true)
                {
                    if (msg.Entries.ContainsKey(FixString.L2XINT_AbsoluteStartPriceStop))
                    {
                        msg.Entries.Remove(FixString.L2XINT_AbsoluteStartPriceStop);
                    }
                    // The absolute distance is divided by the feed scale factor. For example,
                    // 12500 with a scale factor of 10000 gives 1.25.
                    msg.Set(FixString.L2XINT_AbsoluteStopPrice, (AbsStopDistance * (1.0 / Convert.ToDouble(ScaleFactorFromFeed))).ToString(System.Globalization.CultureInfo.InvariantCulture)); //Set stop as abs distance
                }
                else
                {
                    if (msg.Entries.ContainsKey(FixString.L2XINT_AbsoluteStopPrice))
                    {
                        msg.Entries.Remove(FixString.L2XINT_AbsoluteStopPrice);
                    }
                    msg.Set(FixString.L2XINT_AbsoluteStartPriceStop, StopDistance.ToString(System.Globalization.CultureInfo.InvariantCulture)); //regular stop
                }
            }
            else
            {
                //Abs stops and limits
                if (AbsoluteStopLimit == true && !double.IsNaN(AbsStopDistance) && AbsStopDistance > 0)
                {
                    if (msg.Entries.ContainsKey(FixString.L2XINT_AbsoluteStartPriceStop))
                    {
                        msg.Entries.Remove(FixString.L2XINT_AbsoluteStartPriceStop);
                    }
                    msg.Set(FixString.L2XINT_AbsoluteStopPrice, (AbsStopDistance * (1.0 / Convert.ToDouble(ScaleFactorFromFeed))).ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                //Regular stops
                else if(AbsoluteStopLimit == false && !double.IsNaN(StopDistance) && StopDistance > 0)
                {
                    if (msg.Entries.ContainsKey(FixString.L2XINT_AbsoluteStopPrice))
                    {
                        msg.Entries.Remove(FixString.L2XINT_AbsoluteStopPrice);
                    }
                    msg.Set(FixString.L2XINT_AbsoluteStartPriceStop, StopDistance.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    if (msg.Entries.ContainsKey(FixString.L2XINT_AbsoluteStopPrice))
                    {
                        msg.Entries.Remove(FixString.L2XINT_AbsoluteStopPrice);
                    }
                    if (msg.Entries.ContainsKey(FixString.L2XINT_AbsoluteStartPriceStop))
                    {
                        msg.Entries.Remove(FixString.L2XINT_AbsoluteStartPriceStop);
                    }
                }
                // In the plain-stop case the trailing-stop tag is set to null.
                msg.Set(FixString.TrailingStop, null);
            }

            //Abs limit
            if (AbsoluteStopLimit == true && !double.IsNaN(AbsLimitDistance) && AbsLimitDistance > 0)
            {
                if (msg.Entries.ContainsKey(FixString.L2XINT_AbsoluteStartPriceLimit))
                {
                    msg.Entries.Remove(FixString.L2XINT_AbsoluteStartPriceLimit);
                }
                msg.Set(
                    FixString.L2XINT_AbsoluteLimitPrice,
                    (AbsLimitDistance * (1.0 / Convert.ToDouble(ScaleFactorFromFeed))).ToString(
                        System.Globalization.CultureInfo.InvariantCulture));
            }
            //Regular limit
            else if(AbsoluteStopLimit == false && !double.IsNaN(LimitDistance) && LimitDistance > 0)
            {
                if (msg.Entries.ContainsKey(FixString.L2XINT_AbsoluteLimitPrice))
                {
                    msg.Entries.Remove(FixString.L2XINT_AbsoluteLimitPrice);
                }
                msg.Set(FixString.L2XINT_AbsoluteStartPriceLimit, LimitDistance.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            else
            {
                if (msg.Entries.ContainsKey(FixString.L2XINT_AbsoluteLimitPrice))
                {
                    msg.Entries.Remove(FixString.L2XINT_AbsoluteLimitPrice);
                }
                if (msg.Entries.ContainsKey(FixString.L2XINT_AbsoluteStartPriceLimit))
                {
                    msg.Entries.Remove(FixString.L2XINT_AbsoluteStartPriceLimit);
                }
            }
        }
        #endregion

        /// <summary>
        /// Place an order in this type and data format onto the market
        /// </summary>
        protected override void PlaceOrder(string strOrderID)
        {
            InstrumentDefinitionOTC instrumentOTC = null;
            if (Instrument is InstrumentDefinitionOTC)
            {
                instrumentOTC = Instrument as InstrumentDefinitionOTC;
            }

            // PriceMultiplier is the instrument's scale factor for OTC instruments that are
            // neither FX nor shares. It is 1 for those two kinds and for non-OTC instruments.
            PriceMultiplier = instrumentOTC != null && !instrumentOTC.IsFXOTC && !instrumentOTC.IsShare ? Convert.ToDouble(instrumentOTC.ScaleFactor) : 1;

            // The multiplier is set before the base placement runs, so the base placement sees the
            // value for this order.
            this.PlaceBaseOrder(strOrderID);
        }
    }
}
