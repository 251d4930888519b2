/*
 * Wraps a position-keeper entry's string attributes as a typed trade or working-order record. The
 * abstract PositionDefinition parses the shared attributes: prices, stop type, trade date and lock
 * state. WorkingOrderDefinition maps its own attribute names onto the abstract price, quantity,
 * stop and deal-type members. Changes to attributes pass through OnPropertyChanged. A Symbol, ISIN
 * or EPIC change looks the instrument up in the cache and copies its suffix, asset type and scale
 * factor into attributes. A StopLimitStatus change recomputes the lock flag.
 */
using System;
using System.Globalization;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using EnumTypes = CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.Business;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.Business.OrderManager.OrderTypes;
using CALRIRIX.Business.ScaleFactor;
using CALRIRIX.Business.Positions.Decorators;
using CALRIRIX.Business.Positions.PositionTypes;
using CALRIRIX.Business.Positions.Core;
using CALRIRIX.Business.Positions.Model;
using CALRIRIX.Business.Positions.XMLBinding;

namespace CALRIRIX.Business
{
    #region Deal Definition Classes
    /// <summary>
    /// Base for positions and working orders; the derived values below all read the raw attribute
    /// strings that subclasses expose.
    /// </summary>
    public abstract class PositionDefinition : MarginedPosKeeperEntry, IL2Object, IOrder, IPositionMarginRequest
    {
        /// <summary>
        /// This is the prefix of the symbols that require the CX behaviour on the grid
        /// </summary>
        private const string IGFX_CX = "CX";

        /// <summary>
        /// Read once in the constructor; it gates both IsPositionLocked and
        /// DisableCloseEditForIGFX.
        /// </summary>
        private readonly bool _isBetInputUser;

        /// <summary>
        /// Null until the cache lookup in OnPropertyChanged finds a match for the current EPIC.
        /// </summary>
        protected InstrumentDefinitionClass _instrument = null;
        /// <summary>
        /// The base currency conversion for this trade is not for the current API context, all positional
        /// data for this trade is effectively out of bounds.
        /// </summary>
        protected bool _isBaseCurrencyConversionValid;
        /// <summary>
        /// Subclasses return raw attribute text here; the Decimal properties below parse it with
        /// the invariant culture.
        /// </summary>
        public abstract string Price { get; }
        public abstract string Quantity { get; }
        public abstract string DealType { get; }

        public abstract string StopPrice { get; }
        public abstract string LimitPrice { get; }
        public abstract string StopType { get; }
        public abstract decimal StopDistance { get; }

        public abstract string Name { get; }

        /// <summary>
        /// userManager is dereferenced here, so it must not be null; only its IsBetInputUser value
        /// is kept.
        /// </summary>
        protected PositionDefinition(string strDealID, string strAccount, PosKeeperEntry entry, IUserManager userManager,
            IScaleFactorService scaleFactorService) : base(entry, scaleFactorService)
        {
            _strDealID = strDealID;
            _strAccount = strAccount;
            _isBetInputUser = userManager.IsBetInputUser;
        }

        /// <summary>
        /// After base initialisation, raising EPIC runs the instrument lookup for entries that
        /// already carry an EPIC attribute.
        /// </summary>
        public override void Initialise()
        {
            base.Initialise();

            if (HasAttribute("EPIC"))
                OnPropertyChanged("EPIC");
        }

        #region Properties
        /// <summary>
        /// False when either Instrument or its Exchange is null.
        /// </summary>
        public bool ShowPricesFromPermissions => Instrument != null && Instrument.Exchange != null ?
                    Instrument.Exchange.CanViewInstruments : false;

        public bool IsBaseCurrencyConversionValid
        {
            get { return _isBaseCurrencyConversionValid; }
        }

        /// <summary>
        /// Empty unless the instrument is OTC with an expiry, which is then formatted in the
        /// current culture's short date pattern.
        /// </summary>
        public string ContractExpiryDate 
        { 
            get 
            {
                if (Instrument is InstrumentDefinitionOTC &&
                    (Instrument as InstrumentDefinitionOTC).ExpireDate != null)
                    return ((DateTime)(Instrument as InstrumentDefinitionOTC).ExpireDate).ToShortDateString();
                else
                    return "";
            } 
        }
        /// <summary>
        /// Null or empty Price gives zero, while non-numeric text makes decimal.Parse throw.
        /// </summary>
        public decimal PriceDecimal
        {
            get
            {
                if (!String.IsNullOrEmpty(Price))
                    return decimal.Parse(Price, CultureInfo.InvariantCulture);
                else
                    return decimal.Zero;
            }
        }

        /// <summary>
        /// Maps the one-letter codes from StopType; any other value, including null (which does not
        /// match the empty-string case), throws NotSupportedException.
        /// </summary>
        public StopType StopTypeEx
        {
            get
            {
                switch (this.StopType)
                {
                    case "":
                        return Business.StopType.None;
                    case "N":
                        return Business.StopType.NonGuaranteed;
                    case "G":
                        return Business.StopType.Guaranteed;
                    case "T":
                        return Business.StopType.Trailing;
                    default:
                        throw new NotSupportedException(this.StopType);
                }
            }
        }

        /// <summary>
        /// A missing stop is signalled by decimal.MaxValue rather than zero, so callers must test
        /// for that sentinel.
        /// </summary>
        public decimal StopPriceDecimal
        {
            get
            {
                var strStopPrice = StopPrice;
                if (String.IsNullOrEmpty(strStopPrice))
                    return decimal.MaxValue;
                else
                    return decimal.Parse(strStopPrice, CultureInfo.InvariantCulture);
            }
        }
        public decimal LimitPriceDecimal
        {
            get
            {
                var strLimitPrice = LimitPrice;
                if (String.IsNullOrEmpty(strLimitPrice))
                    return decimal.MaxValue;
                else
                    return decimal.Parse(strLimitPrice, CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Only an exact, case-sensitive "S" counts; IsContract below checks for "C" in the same
        /// way, so any other DealType leaves both false.
        /// </summary>
        public bool IsShare
        {
            get
            {
                var strDealType = DealType;
                if (strDealType != null && strDealType == "S")
                    return true;
                else
                    return false;
            }
        }

        public bool IsContract
        {
            get
            {
                var strDealType = DealType;
                if (strDealType != null && strDealType == "C")
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// A missing flag means false; bool.Parse accepts "true" or "false" in any case and throws
        /// on other text such as "1".
        /// </summary>
        public bool IsDMA
        {
            get
            {
                var dmaFlag = GetAttribute("IsDMA");

                if (string.IsNullOrEmpty(dmaFlag))
                {
                    return false;
                }

                return bool.Parse(dmaFlag);
            }
        }

        /// <summary>
        /// Joins DealOpenDate and CreatedTime with a space, then tries the minute-precision format
        /// before the seconds format, so a time such as 14:30 matches the first and 14:30:05 the
        /// second; DateTime.MinValue signals that neither matched.
        /// </summary>
        public DateTime GetTradeDate()
        {
            IPoskeeperTimeService pkTimeService = new PoskeeperTimeService();
            var strOpen = GetAttribute("DealOpenDate");
            var strTime = GetAttribute("CreatedTime");
            var strTradeDateTime = strOpen + " " + strTime;

            DateTime dateTime;
            if (pkTimeService.TryParseDate(strTradeDateTime, "d-MMM-yy HH:mm", out dateTime))
            {
                return dateTime;
            }
            else if (pkTimeService.TryParseDate(strTradeDateTime, "d-MMM-yy HH:mm:ss", out dateTime))
            {
                return dateTime;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Strips the time part; the MinValue sentinel from GetTradeDate becomes null.
        /// </summary>
        public DateTime? Date
        {
            get
            {
                var dateTime = GetTradeDate();
                if (dateTime == DateTime.MinValue)
                    return null;

                return dateTime.Date;
            }
        }

        public TimeSpan? OrderTime
        {
            get
            {
                DateTime? dateTime = GetTradeDate();
                // DateTime.MinValue means neither format matched.
                if (dateTime == DateTime.MinValue)
                    return null;

                return ((DateTime)dateTime).TimeOfDay;
            }
        }

        public string Channel
        {
            get { return GetAttribute("Channel"); }
        }

        public string StopLimitStatus
        {
            get { return GetAttribute("StopLimitStatus"); }
        }

        public string Period
        {
            get { return GetAttribute("DisplayPrompt"); }
        }

        public Currency Currency
        {
            get { return OrderCurrency;}
        }

        public InstrumentDefinitionClass Instrument
        {
            get { return _instrument; }
            set
            {
                _instrument = value;
                OnPropertyChanged("Instrument");
            }
        }

        public bool Deleted
        {
            // True when the Deleted attribute is set.
            get { return !string.IsNullOrEmpty(GetAttribute<string>("Deleted")); }
        }

        /// <summary>
        /// Written by OnPropertyChanged from ScaleFactorService whenever the instrument resolves.
        /// </summary>
        public decimal ScaleFactor
        {
            get { return GetAttribute<decimal>("ScaleFactor"); }
        }

        /// <summary>
        /// True only for users who are not bet-input users and whose EPIC starts with the CX
        /// prefix.
        /// </summary>
        public bool DisableCloseEditForIGFX
        {
            get { return !_isBetInputUser && Symbol != null && Symbol.StartsWith(IGFX_CX); }
        }

        #endregion Properties

        public string GetPrimaryKey()
        {
            return _primaryKey;
        }

        /// <summary>
        /// Always false for these records.
        /// </summary>
        public bool SmartRouted
        {
            get { return false; }
        }
        private readonly string _strAccount = "";
        public string Account
        {
            get { return _strAccount; }
        }

        #region IOrder interface
        #region Private fields
        private readonly string _strDealID = "";
        #endregion Private fields

        /// <summary>
        /// Symbol is the EPIC attribute itself, which is why OnPropertyChanged treats "Symbol" and
        /// "EPIC" alike.
        /// </summary>
        public string Symbol => GetAttribute("EPIC");

        public string AssetType => GetAttribute("AssetType");

        public event TwoParamsDelegate<IOrder, IOrder> OrderUpdateEvent;

        public string DealID
        {
            get { return _strDealID; }
        }

        public string SymbolSfx
        {
            get { return GetAttribute<string>("SymbolSfx"); }
        }

        /// <summary>
        /// Requires both the stored lock flag and a bet-input user.
        /// </summary>
        public bool IsPositionLocked
        {
            get { return GetAttribute<bool>("PositionLocked") && _isBetInputUser; }
        }

        /// <summary>
        /// Clears the flag first, then sets it if the status equals a LockedTypes name ignoring
        /// case; for example "triggered" locks, while "Open" or null leaves it false.
        /// </summary>
        void CheckPositionLocked(string stopLimitStatus)
        {
            SetAttribute<bool>("PositionLocked", false);

            var names = Enum.GetNames(typeof (LockedTypes));

            foreach (var name in names)
            {
                if (string.Compare(name, stopLimitStatus, true) != 0)
                {
                    continue;
                }

                SetAttribute<bool>("PositionLocked", true);
                break;
            }
        }

        #endregion IOrder interface

        #region Overrides
        public override string ToString()
        {
            return GetPrimaryKey();
        }

        public override void Update(PosKeeperEntry entry)
        {
            base.Update(entry);
        }

        /// <summary>
        /// Lets callers rerun the OnPropertyChanged logic, for example passing "EPIC" to re-resolve
        /// the instrument.
        /// </summary>
        public void TouchProperty(string name)
        {
            OnPropertyChanged(name);
        }

        #endregion Overrides

        /// <summary>
        /// Handles side effects before notifying listeners through base, so they observe the
        /// refreshed attributes.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            if (propertyName == "Symbol" || propertyName == "ISIN" || propertyName == "EPIC")
            {
                InstrumentDefinitionClass v;
                // The lookup always uses Symbol (EPIC), even when ISIN is the name that changed; a
                // miss keeps the previous Instrument and attributes.
                InstrumentDefinitionService.Instance.TryGetInstrumentFromCache(Symbol, out v);

                if (v != null)
                {
                    // The setter raises "Instrument", which re-enters this method but matches no
                    // branch before reaching base.
                    Instrument = v;
                    SetAttribute("SymbolSfx", Instrument.SymbolSfx);
                    SetAttribute("AssetType", Instrument.InstrumentType);

                    // The scale factor depends on IsShare, so the DealType attribute affects the
                    // stored value.
                    var scaleFactor = ScaleFactorService.GetScaleFactorForInstrument(v, IsShare);
                    SetAttribute<decimal>("ScaleFactor", scaleFactor);
                }
            }

            if (propertyName == "StopLimitStatus")
            {
                this.CheckPositionLocked(StopLimitStatus);
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Names are matched case-insensitively against StopLimitStatus in CheckPositionLocked.
        /// </summary>
        private enum LockedTypes
        {
            Locked, Triggered, Grabbed
        }
    }

    /// <summary>
    /// device structure for working orders
    /// </summary>
    public class WorkingOrderDefinition : PositionDefinition
    {
        /// <summary>
        /// Used by GoodUntil to parse the expiry text.
        /// </summary>
        private readonly IPoskeeperTimeService _poskeeperTimeService = new PoskeeperTimeService();

        public WorkingOrderDefinition(string strDealID, string strAccount, PosKeeperEntry entry, IUserManager userManager,
                                      IScaleFactorService scaleFactorService) : base(strDealID, strAccount, entry, userManager, scaleFactorService)
        {
        }

        #region Properties
        /// <summary>
        /// Name, Price, StopPrice, LimitPrice and Quantity read the working-order attributes
        /// MarketName, OrderLevel, ContingentStop, ContingentLimit and OrderSize.
        /// </summary>
        public override string Name
        {
            get { return GetAttribute("MarketName"); }
        }

        public override string Price
        {
            get { return GetAttribute("OrderLevel"); }
        }

        public override string StopPrice
        {
            get { return GetAttribute("ContingentStop"); }
        }

        public override string LimitPrice
        {
            get { return GetAttribute("ContingentLimit"); }
        }

        public override string Quantity
        {
            get { return GetAttribute("OrderSize"); }
        }

        /// <summary>
        /// Unlike PriceDecimal, there is no empty check before the parse, so a missing or
        /// non-numeric OrderSize throws.
        /// </summary>
        public decimal QuantityDecimal
        {
            get { return decimal.Parse(Quantity, CultureInfo.InvariantCulture); }
        }

        public string QuantityOriginal
        {
            get { return OriginalOrderSize; }
        }

        /// <summary>
        /// NumberStyles.Number allows thousands separators, so "1,000" gives 1000; unparseable or
        /// missing text gives null.
        /// </summary>
        public decimal? QuantityOriginalDecimal
        {
            get
            {
                decimal qtyOriginal;
                if (decimal.TryParse(QuantityOriginal, NumberStyles.Number, CultureInfo.InvariantCulture, out qtyOriginal))
                    return qtyOriginal;

                return null;
            }
        }

        public string QuantityOriginalDisplay
        {
            get { return OriginalOrderSizeDisplay; }
        }

        public decimal? QuantityOriginalDisplayDecimal
        {
            get
            {
                decimal qtyOriginal;
                if (decimal.TryParse(QuantityOriginalDisplay, NumberStyles.Number, CultureInfo.InvariantCulture, out qtyOriginal))
                    return qtyOriginal;

                return null;
            }
        }

        public event EventHandler Amended;
        /// <summary>
        /// Copying the delegate to a local means an unsubscribe between the null check and the call
        /// cannot leave it null.
        /// </summary>
        public void OnAmended()
        {
            var amended = Amended;

            amended?.Invoke(this, EventArgs.Empty);
        }

        #endregion Properties

        public override string DealType
        {
            get { return GetAttribute("Unit"); }
        }

        public string LotSize
        {
            get { return GetAttribute("LotSize"); }
        }

        /// <summary>
        /// No stop type gives zero; otherwise it is the absolute stop level, so ContingentStop
        /// "-25" gives 25, and an empty level gives decimal.MaxValue.
        /// </summary>
        public override decimal StopDistance
        {
            get
            {
                return StopTypeEx == Business.StopType.None ? decimal.Zero : Math.Abs(StopPriceDecimal);
            }
        }

        /// <summary>
        /// Only the dd-MM-yy pattern is accepted; anything else gives null.
        /// </summary>
        public DateTime? CreatedDate
        {
            get
            {
                IPoskeeperTimeService pkTimeService = new PoskeeperTimeService();
                var strCreatedDate = GetAttribute("CreatedDate");

                DateTime dateTime;
                if (pkTimeService.TryParseDate(strCreatedDate, "dd-MM-yy", out dateTime))
                    return dateTime;

                return null;
            }
        }

        /// <summary>
        /// The GTC marker is checked first, then a dd/MM/yy HH:mm date; any other text throws, and
        /// so does GetTimeInForce, which reads this.
        /// </summary>
        public CALRIRIX.Business.Positions.Model.TimeInForce GoodUntil
        {
            get
            {
                string rawValue = GetAttribute("GoodUntil");

                if (rawValue == GoodTillCancelled.Value)
                {
                    return new GoodTillCancelled();
                }

                DateTime goodUntilDate;
                if (_poskeeperTimeService.TryParseDate(rawValue, "dd/MM/yy HH:mm", out goodUntilDate))
                {
                    return new GoodTillDate(goodUntilDate);
                }

                throw new InvalidOperationException("Could not parse " + rawValue);
            }
        }

        /// <summary>
        /// TransactionType "3" is guaranteed; "5" is trailing when TrailingStopIncrement parses
        /// above zero (for example "0.5"), otherwise non-guaranteed; any other type gives empty,
        /// which StopTypeEx reads as None.
        /// </summary>
        public override string StopType
        {
            get 
            {
                string transactionType = GetAttribute("TransactionType");

                if (transactionType != null)
                {
                    if (transactionType == "3")
                    {
                        return "G";
                    }
                    if (transactionType == "5")
                    {
                        double dblTrailingStepIncrement;

                        if (double.TryParse(TrailingStopIncrement, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dblTrailingStepIncrement) && dblTrailingStepIncrement > 0.0f)
                        {
                            return "T";
                        }
                        return "N";
                    }
                }

                return string.Empty; 
            } 
        }
        /// <summary>
        /// US maps to Stop and UL to Limit, with " - OCO" appended only when the OCO field is
        /// exactly "OCO"; other request types show empty.
        /// </summary>
        public string DisplayOrderType
        {
            get
            {
                string orderType = OrderType;
                if (!string.IsNullOrEmpty(orderType))
                {
                    if (orderType == "US")
                        return string.IsNullOrWhiteSpace(TALSANIAPartOfOTOOrOCO) || !TALSANIAPartOfOTOOrOCO.Equals("OCO") ?
                            "Stop" : "Stop - OCO";
                    else if (orderType == "UL")
                        return string.IsNullOrWhiteSpace(TALSANIAPartOfOTOOrOCO) || !TALSANIAPartOfOTOOrOCO.Equals("OCO") ?
                            "Limit" : "Limit - OCO";
                }
                return "";
            }
        }

        public string OrderType
        {
            get { return GetAttribute("RequestType"); }
        }

        /// <summary>
        /// Builds the OTC limit or stop order type through ClassFactory with this record; other
        /// request types, or a factory result of another type, give null.
        /// </summary>
        public CALRIRIX.Business.OrderManager.OrderType GetOrderType()
        {
            switch (OrderType)
            {
                case "UL":
                    return ClassFactory.CreateInstance(OrderType_LimitOTC.Type, this) as CALRIRIX.Business.OrderManager.OrderType;
                case "US":
                    return ClassFactory.CreateInstance(OrderType_StopOTC.Type, this) as CALRIRIX.Business.OrderManager.OrderType;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only the kind of expiry is carried over: a dated GoodUntil maps to the GFD type, and its
        /// date is not passed to the created model here.
        /// </summary>
        public CALRIRIX.Business.OrderManager.TimeInForce GetTimeInForce()
        {
            CALRIRIX.Business.Positions.Model.TimeInForce rawModel = GoodUntil;
            string type;
            if (rawModel is GoodTillCancelled)
            {
                type = TimeInForce<TimeInForceTypeGTC>.StaticType;
            }
            else if (rawModel is GoodTillDate)
            {
                type = TimeInForce<TimeInForceTypeGFD>.StaticType;
            }
            else
            {
                throw new NotSupportedException("Time in Force model " + rawModel);
            }
            var clientModel = CALRIRIX.Business.OrderManager.TimeInForces.ClassFactory.CreateInstance(type) as
                           CALRIRIX.Business.OrderManager.TimeInForce;
            return clientModel;
        }

        /// <summary>
        /// A CALL direction prices at Bid and a PUT at Ask, each multiplied by ScaleFactor; for
        /// example, Bid 1.2345 with scale 10000 gives 12345. A MaxValue quote or any other
        /// direction leaves CurrentPrice unchanged.
        /// </summary>
        protected override void UpdateCurrentPrice()
        {
            // update the current level
            var strTradeDir = Direction;
            if (strTradeDir != null)
            {
                if (strTradeDir == EnumHelper.GetEnumDescription((EnumTypes.TradeDirectionSymbol) EnumTypes.TradeDirectionSymbol.CALL))
                {
                    if (Bid != decimal.MaxValue)
                        CurrentPrice = Bid * ScaleFactor;
                } 
                else if (strTradeDir == EnumHelper.GetEnumDescription((EnumTypes.TradeDirectionSymbol) EnumTypes.TradeDirectionSymbol.PUT))
                {
                    if (Ask != decimal.MaxValue)
                        CurrentPrice = Ask * ScaleFactor;
                } 
            }
        }

        /// <summary>
        /// The deposit size is the order size, so it inherits QuantityDecimal's parse behaviour.
        /// </summary>
        public override decimal DepositSize
        {
            get
            {
                return QuantityDecimal;
            }
        }
    }
    #endregion Deal Definition Classes
}
