/*
 * Represents an over-the-counter instrument whose fields arrive as FIX tags or protobuf messages.
 * Process runs the OTC mapper and then base processing, and the ProcessTag override parses
 * OTC-specific tags into private fields such as deal type, period, the currency map and strike
 * price. Those fields drive display names, size units, scale-factor lookups and price formatting,
 * so ProductNameId must be processed before anything that depends on IsShare is read. Static
 * helpers resolve a DMA instrument to its OTC parent, directly or through AltInstrument, to read
 * scale factor and lot size, and they log failures rather than throw. Create tries the binary
 * subclass first and falls back to this class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CALRIRIX.Business.InstrumentDefinition.Core.Misc;
using CALRIRIX.Business.InstrumentDefinition.Updates;
using CALRIRIX.Business.InstrumentDefinition.Updates.Interfaces;
using CALRIRIX.Business.ScaleFactor;
using CALRIRIX.Business.TickMatricies.Core;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.Business.InstrumentDefinition.Interfaces;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.Protobuf.Models;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.Business.InstrumentDefinition.Core;

namespace CALRIRIX.Business
{
    public class InstrumentDefinitionOTC : InstrumentDefinitionClass
        , ICompoundInstrument<string, CurrencyIdentifier>
    {
        private const string TEXT_CURRENCIES = "Currencies";

        /// <summary>
        /// Keyed by the position of each currency in the comma-separated Currency tag, as a string
        /// ("0", "2", ...); it is rebuilt on every Currency tag and is null when that tag is empty.
        /// </summary>
        private Dictionary<string, CurrencyIdentifier> _currencyCommodityMap;
        private bool _isMarketOrderAllowed;
        private bool _traillingStopsEnabled;
        private PositionDefinition _sourcePosition;
        /// <summary>
        /// Raw lot size text; LotSize and LotSizeRaw parse it with invariant culture on every read.
        /// </summary>
        private string _fix_Lot_Size;
        /// <summary>
        /// FIX text holding a NoBarriers repeating group; Knockout parses it again on every read.
        /// </summary>
        private string _knockoutRepeatingGroup;

        #region Statics


        /// <summary>
        /// Convenience constructor that passes the shared Instance services to the main
        /// constructor.
        /// </summary>
        public InstrumentDefinitionOTC(string strSymbol) :
            this(strSymbol,
                ScaleFactorService.Instance,                
                SegmentLookup.Instance,
                CALRIRIX.Business.SORLookupService.SORLookup.Instance,
                ExchangeDefinitionService.Instance(false))
        {
            _scaleFactorService = ScaleFactorService.Instance;
        }

        /// <summary>
        /// Takes the services explicitly so they can be substituted; the scale factor service is
        /// kept for ScaleFactor.
        /// </summary>
        public InstrumentDefinitionOTC(string strSymbol,
            IScaleFactorService scaleFactorService,
            ISegmentLookup segmentLookup,
            CALRIRIX.Business.SORLookupService.ISorLookup sorLookup,
            IExchangeDefinitionService exchangeDefinitionService)
            : base(strSymbol, segmentLookup, sorLookup, exchangeDefinitionService)
        {
            _scaleFactorService = scaleFactorService;
        }

        public static string FactoryKey
		{
			get
			{
				return "OTC";
            }
        }

        /// <summary>
        /// The binary subclass returns null for symbols without a binary prefix, so any other
        /// symbol becomes a plain OTC instrument.
        /// </summary>
        internal static IInstrumentHandler Create(string strSymbol, string instrumentType)
        {
            IInstrumentHandler handler = InstrumentDefinitionOTCBinary.Create(strSymbol, instrumentType);
            if (handler == null)
            {
                handler = new InstrumentDefinitionOTC(strSymbol);
            }
            return handler;
        }

        #endregion

        #region Fix Only Parameters

        public string KnockoutRepeatingGroup
        {
            get => _knockoutRepeatingGroup;
            set => _knockoutRepeatingGroup = value;
        }

        public string Fix_Lot_Size
        {
            get => _fix_Lot_Size;
            set => _fix_Lot_Size = value;
        }
        
        public bool TraillingStopsEnabled
        {
            get => _traillingStopsEnabled;
            set => _traillingStopsEnabled = value;
        }
        
        public bool IsFXOTC
        {
            get
            {
                // Case-sensitive substring test, so "SPOTFX" counts but "fx" does not.
                return Exchange != null && Exchange.ExchangeID != null && Exchange.ExchangeID.Contains("FX");
            }
        }
        
        #endregion

        #region Instrument Data Fields

        #region InstrumentDefinition Members

        /// <summary>
        /// Category, group, market, deal type and period are filled from the '#'-separated
        /// ProductNameId tag, and they keep their previous values when that tag has fewer than six
        /// parts.
        /// </summary>
        private string _strCategory = "";
        private string _strCurrency = string.Empty;
        private string _strGroup = "";
        private string _strMarket = "";
        private string _strDealType = "";
        private string _strPeriod = "";
        private double _strikePrice = 0d;

        #endregion

        public override string DisplaySymbol
		{
			get
			{
				return Name;
			}
		}

        public override string ShortName
		{
			get
			{
                // Adds the period in brackets unless it is empty, UNDATED or DEC29 (compared
                // upper-cased). For example, Name "FTSE", period "Mar" and suffix "X" give
                // "FTSE[Mar] (X)", while period "Dec29" gives "FTSE (X)".
                if (_strPeriod.Length > 0)
                {
                    string period = _strPeriod.ToUpper();
                    if (period != "UNDATED" && period != "DEC29")
                        return Name + "[" + _strPeriod + "] (" + this.SymbolSfx + ")";
                }

                return Name + " (" + this.SymbolSfx + ")";
            }
        }

        public override InstrumentDefinitionType Type
		{
			get
			{
				return InstrumentDefinitionType.OTC_Contract;
			}
		}

        public override string DisplayIsin
        {
            get { return null; }
        }

        public virtual string AltSymbol
        {
            get { return Isin; }
        }

        public string DisplayPeriod
        {
            get { return this._strPeriod; }
        }

        public string DealType
        {
            get
            {
                return this._strDealType;
            }
        }

        public bool IsCurrency
        {
            get
            {
                // Exact, case-sensitive match against "Currencies".
                return (InstrumentType == TEXT_CURRENCIES);
            }
        }

        public string OTCCurrency
        {
            get
            {
                return this._strCurrency;
            }
        }

        //C = Contracts
        //S = Shares (Also known as quanto)
        public bool IsShare
        {
            get
            {
                // Deal type is the sixth part of ProductNameId, so IsShare and IsContract are both
                // false until that tag has been processed.
                return ("S" == this._strDealType);
            }
        }

        public bool IsContract
        {
            get
            {
                return ("C" == this._strDealType);
            }
        }

        public double StrikePrice
        {
            // Stays 0 until a StrikePrice tag parses; a failed parse also leaves 0, because
            // TryParse writes its default value.
            get => _strikePrice;
        }
        

        public PositionDefinition SourcePosition
        {
            get
            {
                return this._sourcePosition;
            }
            set
            {
                this._sourcePosition = value;
            }
        }

        public override IUpdate Process(FixMessage message)
        {
            // OTC-specific mapping is applied before the base processing of the same message.
            FixMsgMapper.MapOTC(message, this);
            return base.Process(message);
        }

        public override IUpdate Process(Instrument message)
        {
            // Same order as the FIX overload: OTC mapping first, then base processing.
            MapperProbuf.MapOTC(message, this);
            
            return base.Process(message);
        }

        public override ITickMatrix TickMatrix
        {
            get
            {
                // A matrix is fetched on every read, and ScaleFactor queries the scale factor
                // service each time.
                return TickMatrixFactory.GetOTCMatrix(SymbolSfx, TickMatrixName, this.Currency, this.ScaleFactor);
            }
        }

        public override SizeUnitType SizeUnitType
        {
            get
            {
                // Order matters: betting wins over CFD, and a CFD with deal type S reports shares
                // before the general CFD case reports contracts. Anything else defers to the base.
                if (IsBetting)
                {
                    return SizeUnitType.AmountPerPointAbbreviation;
                }
                if (IsCFD && IsShare)
                {
                    return SizeUnitType.Shares;
                }

                if (IsCFD)
                {
                    return SizeUnitType.Contracts;
                }
                return base.SizeUnitType;
            }
        }

        protected override bool ProcessTag(FixTag tag, string strValue)
        {
            switch (tag)
            {
                // we don't want the symbol to be processed since it's synthesised in a different way
                case FixTag.Symbol:
                    // Returning true marks the tag as handled, so base processing never stores the
                    // received symbol.
                    return true;
                case FixTag.SecurityId:
                    {
                        // An empty SecurityId is ignored, which keeps the previous value and
                        // records no update.
                        if (!string.IsNullOrEmpty(strValue))
                        {
                            if (SetField(tag, strValue))
                            {
                                _update.Add(tag);
                            }
                        }
                        
                        return true;
                    }
                case FixTag.ProductNameId:
                    {
                        if (SetField(tag, strValue))
                        {
                            _update.Add(tag);
                        }
                        // Expects at least six '#'-separated parts: market, group, category,
                        // period, an unused fifth part and deal type. For example, "M#G#C#MAR#X#S"
                        // makes this a share. Fewer parts leave the fields unchanged, although the
                        // raw value is still stored above.
                        string[] aProductName = strValue.Split('#');
                        if (aProductName.GetLength(0) >= 6)
                        {
                            this._strMarket = aProductName[0];
                            this._strGroup = aProductName[1];
                            this._strCategory = aProductName[2];
                            this._strPeriod = aProductName[3];
                            this._strDealType = aProductName[5];
                        }
                        return true;
                    }
                case FixTag.ExchangeRate:
                    {

                        if (SetField(tag, strValue))
                        {
                            _update.Add(tag);
                        }

                        return true;
                    }
                case FixTag.Currency:
                    {
                        // Reads the list in pairs and takes the currency at each even index. For
                        // example, "GBP,A,USD,B" maps "0" to GBP and "2" to USD.
                        int iCounter = 0;
                        Currency oTemp = null;
                        Dictionary<string, CurrencyIdentifier> tempDictionary = null;
                        if (!string.IsNullOrEmpty(strValue))
                        {
                            string[] aValues = strValue.Split(',');
                            while (iCounter < aValues.Length)
                            {
                                string strCurrency = aValues[iCounter];
                                string strMarket = Convert.ToString(iCounter);
                                try
                                {
                                    // If the lookup throws, oTemp is null for this pair.
                                    oTemp = CurrencyMappingFactory.Instance.GetCurrency(strCurrency);
                                }
                                catch (Exception ex)
                                {
                                    oTemp = null;
                                    Logger.Log(LogLevel.ERROR, "Problem Assigning Currency", ex);
                                }

                                // Only the first pair sets the instrument's own currency and flags
                                // a Currency update; a failed lookup leaves Currency null here.
                                if (iCounter == 0)
                                {
                                    this._strCurrency = strCurrency;
                                    _update.Add(FixTag.Currency);
                                    this.Currency = oTemp;
                                }
                                if (tempDictionary == null)
                                {
                                    tempDictionary = new Dictionary<string, CurrencyIdentifier>();
                                }
                                if (!tempDictionary.ContainsKey(strMarket))
                                {
                                    tempDictionary.Add(strMarket, CurrencyIdentifier.BuildCurrencyIdentifier(oTemp, strCurrency));
                                }
                                else
                                {
                                    Logger.Log(LogLevel.ERROR, "Duplicate Market Commodity in Instrument: " + this.Symbol);
                                }

                                iCounter += 2;
                            }
                        }
                        // The raw value is stored without adding to the update, and the map is
                        // replaced even for an empty value, which leaves it null.
                        SetField(tag, strValue);
                        this._currencyCommodityMap = tempDictionary;
                        return true;
                    }
                case FixTag.ExpireDate:
                    {
                        if (SetField(tag, strValue))
                        {
                            _update.Add(tag);
                        }

                        // On parse failure ExpireDate is cleared; the error is logged only for
                        // non-share deals.
                        if (InstrumetHelperCls.TryToGetExpireDate(strValue, out var expireDate))
                        {
                            this.ExpireDate = expireDate;
                        }
                        else
                        {
                            if (!IsShare)
                            {
                                string error = $@"Unexpected OTC instrument definition expiry date. Symbol = '{Symbol}', SymbolSfx = '{SymbolSfx}', Received = '{strValue}', Expected Format = 'yyyy-MM-dd'";
                                Logger.LogError(error);
                            }
                                
                            this.ExpireDate = null;
                        }
                        
                        return true;
                    }
                case FixTag.MarketOrderAccepted:
                    {
                        // Only an exact "Y" allows market orders; any other value, including a
                        // lowercase "y", disallows them.
                        this.IsMarketOrderAllowed = strValue == "Y";
                        return true;
                    }
                    
                case FixTag.StrikePrice:
                    {
                        //As this is CFD (non option), strike price is 0
                        if (!double.TryParse(strValue, out _strikePrice))
                            Logger.LogError($"Error processing strike price value {strValue}");
                        return true;
                    }
                default:
                    // Every other tag uses the base handling.
                    return base.ProcessTag(tag, strValue);
            }
        }

        #endregion

        #region Formatting Calls
        
        public override decimal ConvertPriceToDecimal(double value)
        {
            // Divides by the scale factor, so with ScaleFactor 100 the value 12345 becomes 123.45;
            // FormatPriceAsString applies the inverse multiplication.
            return value.ToDecimal() / ScaleFactor;
        }

        public override int DecimalPlaces(double price)
        {
            // Share deals take their decimal places from AltInstrument when one is set;
            // non-shares, or shares without one, use the base rule.
            var RNS = this.IsShare ? this.AltInstrument : null;
            if (RNS != null)
            {
                return RNS.DecimalPlaces(price);
            }
            return base.DecimalPlaces(price);
        }

        public override string PriceFormatSpecifier(double price, int maxDecimals, bool bOverride)
        {
            // Same AltInstrument delegation for shares as in DecimalPlaces.
            var RNS = this.IsShare ? this.AltInstrument : null;
            if (RNS != null)
            {
                return RNS.PriceFormatSpecifier(price, maxDecimals, bOverride);
            }
            return base.PriceFormatSpecifier(price, maxDecimals, bOverride);
        }


        protected override string FormatPriceAsString(double price, bool bOverride)
        {
            // Scales before choosing the format, so the specifier fits the displayed value. For
            // example, 1.2345 with ScaleFactor 100 is formatted as 123.45, allowing up to 10
            // decimals.
            price = price * Convert.ToDouble(ScaleFactor);

            string priceFormat = PriceFormatSpecifier(price, 10, bOverride);
            return price.ToString(priceFormat);
        }

        #endregion

        #region Binary Instrument

        public decimal LotSize		
        {
            get
            {
                // Betting instruments always report 1. Otherwise a parse failure is logged and
                // decimal.MinValue is returned, so callers must check for it. Only a decimal point
                // is allowed: "0.5" parses, but "1,000" and "-1" do not.
                if (IsBetting) return decimal.One;
                decimal lotSize;
                if (decimal.TryParse(Fix_Lot_Size, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out lotSize))
                {
                    return lotSize;
                }

                Logger.LogError(string.Format("Failed to parse LotSize for NON Betting instrument. Tag {0} couldn't be parsed.", FixTag.MinOrderQuantity));

                return decimal.MinValue;
            }
        }

        /// <summary>
        /// Same parse as LotSize but falls back to 1 instead of MinValue; failures are not logged
        /// for RENVOLIO instruments.
        /// </summary>
        private decimal LotSizeRaw
        {
            get
            {
                //If this is binary, send a 1, as lotsize is not important
                //and is first used to display on the betting tooltip
                if (IsBetting) return decimal.One;

                decimal lotSize;
                if (!decimal.TryParse(Fix_Lot_Size, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out lotSize))
                {
                    if (SecurityExchange != InstrumentDefinitionRENVOLIO.FactoryKey)
                    {
                        _logger.Error("Cannot parse lot size tag {0} value {1}", FixTag.MinOrderQuantity, Fix_Lot_Size);
                    }

                    lotSize = 1;
                }

                return lotSize;
            }
        }


       
        public bool IsMarketOrderAllowed
        {
            get
            {
                return _isMarketOrderAllowed;
            }
            set
            {
                _isMarketOrderAllowed = value;
            }
        }

        #endregion

        public Dictionary<string, CurrencyIdentifier> CompoundInstrumentDictionary
        {
            get
            {                
                return this._currencyCommodityMap;
            }
        }

        public string PeriodPrompt
        {
            get
            {
                // Combines the fourth dot-separated symbol part, the period formatted from
                // StrategyDescription and the site type without '+' signs. For example, symbol
                // "A.B.C.D" and site type "Daily+10" give "D - <period> - Daily10".
                string[] s = Symbol.Split('.');

                //removing the + sign and everything that follows ie. +10
                string contextString = SiteType;
                if(!string.IsNullOrEmpty(contextString))
                {
                    // Each pass removes one '+' and joins the text on either side of it; a
                    // trailing '+' is simply dropped.
                    while(contextString.Contains("+"))
                    {
                        int pos = contextString.IndexOf("+");
                        contextString = String.Format("{0}{1}", 
                            contextString.Substring(0, pos), 
                            (pos < contextString.Length - 1) 
                                ? contextString.Substring(pos+1) 
                                : String.Empty);
                    }
                }

                return string.Format("{0} - {1}{2}",
                    (s.Length > 3) ? s[3] : String.Empty,
                    PeriodFormatter.ParseAndFormatPeriod(StrategyDescription),
                    !String.IsNullOrEmpty(contextString) ? String.Format(" - {0}", contextString) : String.Empty);
            }
        }

        #region Price Computation

        public override double CalculateEstimatedCRPLevel(double selectedPrice, double selectedDistance, double crp, TradeDirection direction, PriceThresholds thresholds)
        {
            // Both the CRP and the distance are scaled, while selectedPrice is used as given. For
            // example, a buy limit at 100 with crp 0.5, distance 2 and ScaleFactor 100 gives 100 +
            // 50 + 200 = 350.
            double crpPrice = crp * Convert.ToDouble(this.ScaleFactor);
            double crpDistance = selectedDistance * Convert.ToDouble(this.ScaleFactor);

            // Buy adds the CRP and sell subtracts it; limits move the distance in the same
            // direction as the CRP, and stops move it the opposite way. Other thresholds fall back
            // to the base calculation.
            if (direction == TradeDirection.TRADE_DIRECTION_BUY)
            {
                if (thresholds == PriceThresholds.Limit)
                    return selectedPrice + crpPrice + crpDistance;
                if (thresholds == PriceThresholds.Stop)
                    return selectedPrice + crpPrice - crpDistance;
            }
            else
            {
                if (thresholds == PriceThresholds.Limit)
                    return selectedPrice - crpPrice - crpDistance;
                if (thresholds == PriceThresholds.Stop)
                    return selectedPrice - crpPrice + crpDistance;
            }

            return base.CalculateEstimatedCRPLevel(selectedPrice, selectedDistance, crp, direction, thresholds);
        }
        #endregion
        
        public double Knockout 
        {
            get 
            { 
                // NaN means no knockout: the group is empty, has no NoBarriers entry, or has no
                // entry carrying KnockoutPriceLevel.
                const double defaultVal = double.NaN; 
                double res = defaultVal;
                if (!String.IsNullOrEmpty(KnockoutRepeatingGroup))
                {
                    FixMessage complexKnockout = new FixMessage();
                    complexKnockout.Parse(KnockoutRepeatingGroup);
                    if (complexKnockout.Entries.ContainsKey(FixTag.NoBarriers))
                    {
                        FixComplexEntry noBarriers = (FixComplexEntry)complexKnockout.Entries[FixTag.NoBarriers];
                        if (noBarriers != null && noBarriers.Entries.Count > 0)
                        {
                            // Each barrier entry that has a level is parsed in turn, so the last
                            // one wins; a level that fails to parse sets res to 0, because
                            // TryParse writes its default value.
                            noBarriers.Entries.ForEach(x =>
                                                           {
                                                               if(x.Dictionary.ContainsKey(FixTag.KnockoutPriceLevel))
                                                                   Double.TryParse(x.Dictionary[FixTag.KnockoutPriceLevel].ToString(), out res);
                                                           });
                        }
                    }
                }
                return res;
            }
        }

        internal static string[] GetSymbolProperties(string strSymbol)
        {
            // Binary detection uses part 0 of this split.
            return strSymbol.Split('.');
        }

        public decimal ScaleFactor
        {
            get
            {                
                // Looked up on every read, with IsShare as part of the key, so the result depends
                // on ProductNameId having been processed.
                return _scaleFactorService.GetScaleFactorForInstrument(Symbol, SymbolSfx, IsShare);
            }
        }

        private static readonly Logger _logger = new Logger(typeof(InstrumentDefinitionOTC));
        
        private readonly ScaleFactor.IScaleFactorService _scaleFactorService;

        public static InstrumentDefinitionClass MainInstrument(InstrumentDefinitionClass instrument,
            IInstrumentDefinitionService instrumentDefinitionService)
        {
            /*******************************************************************
             If this is a DMA instrument, we need to find the OTC instrument as 
             this is the parent that contains the ScaleFactor and lot size
             *******************************************************************/
            InstrumentDefinitionClass OTCInstrument = null;
            try
            {
                // Looks up by display symbol, then resolves to the OTC instrument that carries
                // scale factor and lot size; exceptions are logged and not rethrown.
                instrumentDefinitionService.GetInstrument(new InstrumentIdentifier()
                { Value = InstrumetHelperCls.GetDisplaySymbolFromInstrument(instrument), Type = InstrumentIdentifier.IdentifierType.Display },
                    out OTCInstrument);

                if (OTCInstrument != null)
                {
                    OTCInstrument = FindOTCInstrument(OTCInstrument);
                }
                else
                    _logger.Error(instrument != null
                        ? "Main Instrument not found. Instrument is: " + instrument.Symbol
                        : "Main Instrument not found. Instrument is null");
            }
            catch (Exception ex)
            {
                _logger.Error(instrument != null
                    ? $"Failed to find Main Instrument for: {instrument.Symbol} {Environment.NewLine} {ex}"
                    : $"Failed to find Main Instrument. Instrument is null. {Environment.NewLine} {ex}");
            }

            return OTCInstrument;
        }

        private static InstrumentDefinitionClass FindOTCInstrument(InstrumentDefinitionClass instrument)
        {
            if (instrument == null)
                return null;
            // An OTC instrument is returned as is. Otherwise AltInstrument is returned if it is
            // OTC and null if it is not; with no AltInstrument, the original non-OTC instrument is
            // returned after logging.
            var tempInstrument = instrument as InstrumentDefinitionOTC;
            if (tempInstrument == null)
            {
                //if the instrument type isn't OTC, see if the alternative is
                if (instrument.AltInstrument != null)
                {
                    instrument = instrument.AltInstrument as InstrumentDefinitionOTC;
                }
                else
                    _logger.Error("DMA Instrument does not have an Alternative OTC instrument configured.");
            }

            return instrument;
        }

        #region Business Logic Methods

        public static decimal TryGetScalingFactorFromInstrument(InstrumentDefinitionClass instrument, IInstrumentDefinitionService instrumentDefinitionService)
        {
            // Defaults to 1, so a failed lookup leaves prices unscaled; it reads the feed's scale
            // factor rather than the service-based ScaleFactor.
            decimal value = 1;

            try
            {
                var mainInstrument = MainInstrument(instrument, instrumentDefinitionService);
                if (mainInstrument != null)
                    value = mainInstrument.ScaleFactorFromFeed;
            }
            catch (Exception ex)
            {
                if (instrument != null)
                {
                    _logger.Error("Failed to get ScalingFactor for instrument {0} {1} {2}", instrument.Symbol, Environment.NewLine, ex);
                }
                else
                {
                    _logger.Error("Failed to get ScalingFactor {0} {1}", Environment.NewLine, ex);
                }
            }

            return value;
        }


        public static decimal TryGetLotSizeFromInstrument(InstrumentDefinitionClass instrument, IInstrumentDefinitionService instrumentDefinitionService)
        {
            // Defaults to 0 when no OTC instrument is found, including when resolution returns a
            // non-OTC instrument. A found instrument yields LotSizeRaw, which falls back to 1 on
            // unparseable text.
            decimal value = default;

            try
            {
                var OTCInstrument = MainInstrument(instrument, instrumentDefinitionService) as InstrumentDefinitionOTC;
                if (OTCInstrument != null)
                {
                    value = OTCInstrument.LotSizeRaw;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to get LotSize for instrument {0} {1} {2}", instrument?.Symbol ?? String.Empty, Environment.NewLine, ex);
            }

            return value;
        }
        #endregion
    }
}
