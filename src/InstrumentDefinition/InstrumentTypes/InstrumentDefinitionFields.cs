/*
 * Holds the descriptive and trading fields of an instrument definition, mostly as backing fields
 * behind get/set properties, with some virtual properties that derived instrument types can
 * override. Two setters do more than store a value: Symbol raises the hybrid-regeneration flag,
 * and nVersion pushes the new version to the owning exchange. The exchange is not stored directly
 * but is read through the protected exchange segment. GetPrimaryKey derives the key from the
 * identifier.
 */
using System;
using System.Text;
using CALRIRIX.Protobuf.Models;
using Instrument = CALRIRIX.Protobuf.Models.Instrument;

namespace CALRIRIX.Business.InstrumentDefinition.InstrumentTypes
{
    public class InstrumentDefinitionFields : IInstrumentDefinitionFields
    {
        //For attributes make sure that they are in the corresponding  Updatexxx.cs handler
        #region Attributes

        private InstrumentIdentifier _identifier = null;
        /// <summary>
        /// Identifier of the paired listing; InstrumentCreator sets it on both the main and the
        /// alternate listing so that each points at the other.
        /// </summary>
        private InstrumentIdentifier _altIdentifier = null;
        /// <summary>
        /// Stays Unknown until a source is assigned.
        /// </summary>
        private Source _dataSource = Source.Unknown;
        private string _RICCode = null;
        private string _MTFTicker = null;
        private string _symbolSfx = null;
        private string _hasKeyInvestorsInformationDocument = null;
        private string _instrumentType = null;
        /// <summary>
        /// Starts as an empty string rather than null, so Symbol and DisplaySymbol read as empty
        /// until a symbol is set.
        /// </summary>
        private string _strSymbol = string.Empty;
        private string _isin = null;
        private string _fixTagBaseCur = null;
        private string _country = null;
        /// <summary>
        /// Zero until set; assigning through nVersion rather than writing this field also updates
        /// the exchange.
        /// </summary>
        private long _nVersion = 0;
        private string _name = null;
        private string _securityDescription = null;
        private string _tickDenominator = null;
        private string _siteType = null;
        private string _EMS = null;
        private string _IDSource = null;
        private string _securityType = null;
        private string _securityExchange = null;
        private string _strategyDescription = null;
        private string _SOR_Value = null;
        private string _igInstrumentId = null;

        /// <summary>
        /// Set by the Symbol setter and by SetGeneralaHybridRequired; nothing in this class reads
        /// or clears it.
        /// </summary>
        protected bool _generateHybridRequired = false;
        protected string _scalingFactor = null;
        protected string _oldScalingFactor = null;
        /// <summary>
        /// Holds the enum's default value until it is assigned.
        /// </summary>
        private Instrument.InstrumentStatus _instrumentStatus;
        private string _tickMatrixName = string.Empty;
        /// <summary>
        /// Both this and the numerator stay at zero until a handler sets them.
        /// </summary>
        private decimal _denominator = 0;
        private decimal _numerator = 0;
        private bool _isOrderBook;
        private bool _isQuoteBook;
        private bool _isEnabledForRSP;

        protected Currency _currency = null;
        /// <summary>
        /// The only route to the exchange: Exchange and UpdateVersionNumber both go through this
        /// segment, and both yield nothing while it is null.
        /// </summary>
        protected ExchangeSegment _exchangeSegment = null;
        protected double? _LRPremiumFactor = null;
        /// <summary>
        /// Stays None until set, alongside a null premium factor.
        /// </summary>
        protected LimitedRiskPremiumFactorUnit _LRPremiumFactorUnit = LimitedRiskPremiumFactorUnit.None;

        /// <summary>
        /// Begins with a heading line; the setter can replace the whole builder, heading included.
        /// </summary>
        private StringBuilder _updateLog = new StringBuilder("List of this Instrument Updates:");

        private DateTime? _expireDate = null;
        /// <summary>
        /// Defaults to false, so an instrument counts as the main listing until it is marked
        /// otherwise.
        /// </summary>
        private bool _isAltInstrument = false;

        #endregion

        #region Fields

        public InstrumentIdentifier Identifier
        {
            get => _identifier;
            set => _identifier = value;
        }

        public Source DataSource { get => _dataSource; set => _dataSource = value; }
        public string RICCode
        {
            get => _RICCode;
            set => _RICCode = value;
        }

        public string MTFTicker
        {
            get => _MTFTicker;
            set => _MTFTicker = value;
        }

        /// <summary>
        /// This symbol is for displaying to user
        /// </summary>
        public virtual string DisplaySymbol
        {
            // Reads the same backing field as Symbol; an override may present a different value.
            get => _strSymbol;
        }

        /// <summary>
        /// The symbol is for matching against market data. This differs per market data provider L2 or FIXAPI.
        /// Please use the bespoke prefix depending on what the symbol is for.
        /// For this symbol you should use CAPS
        /// </summary>
        public virtual string Symbol
        {
            get => _strSymbol;
            // Any assignment marks the hybrid as needing regeneration, even when the new value
            // equals the old one.
            set
            {
                //Normaly the Symbol wont change but just incase
                _strSymbol = value; _generateHybridRequired = true;
            }
        }

        public virtual string SymbolSfx
        {
            get => _symbolSfx;
            set => _symbolSfx = value;
        }
    

        public string HasKeyInvestorsInformationDocument
        {
            get => _hasKeyInvestorsInformationDocument;
            set => _hasKeyInvestorsInformationDocument = value;
        }

        /// <summary>
        /// This is used as a fallback logic if the currency doesnt exist on the exchange
        /// </summary>
        public string InstrumentType
        {
            get => _instrumentType;
            set => _instrumentType = value;
        }

        public string Isin
        {
            get => _isin;
            set => _isin = value;
        }

        public virtual string BaseCur
        {
            get => _fixTagBaseCur;
            set => _fixTagBaseCur = value;
        }

        public virtual string Country
        {
            get => _country;
            set => _country = value;
        }

        public long nVersion
        {
            get => _nVersion;
            set
            {
                // Every assignment, including a repeat of the same value, is forwarded to the
                // owning exchange through UpdateVersionNumber.
                _nVersion = value;
                UpdateVersionNumber(_nVersion);
            }
        }

        public virtual string Name
        {
            get => _name;
            set => _name = value;
        }

        public string SecurityDescription
        {
            get => _securityDescription;
            set => _securityDescription = value;
        }

        public string TickDenominator
        {
            get => _tickDenominator;
            set => _tickDenominator = value;
        }

        public string SiteType
        {
            get => _siteType;
            set => _siteType = value;
        }

        public string EMS
        {
            get => _EMS;
            set => _EMS = value;
        }
    
        public string IDSource
        {
            get => _IDSource;
            set => _IDSource = value;
        }

        public string SecurityType
        {
            get => _securityType;
            set => _securityType = value;
        }

        public string SecurityExchange
        {
            get => _securityExchange;
            set => _securityExchange = value;
        }

        public string StrategyDescription
        {
            get => _strategyDescription;
            set => _strategyDescription = value;
        }
    

        public ExchangeDefinition Exchange
        {
            // Null when no exchange segment is assigned. Otherwise it is whatever exchange the
            // segment points at now, so the value follows later changes to the segment.
            get => _exchangeSegment == null ? null : _exchangeSegment.Exchange;
        }
    

        public string SOR_Value
        {
            get => _SOR_Value;
            set => _SOR_Value = value;
        }
    

        public virtual string ScalingFactor
        {
            get => _scalingFactor;
            set => _scalingFactor = value;
        }
    

        public bool IsOrderBook
        {
            get => _isOrderBook;
            set => _isOrderBook = value;
        }

        public bool IsQuoteBook
        {
            get => _isQuoteBook;
            set => _isQuoteBook = value;
        }
    

        public bool IsEnabledForRSP
        {
            get => _isEnabledForRSP;
            set => _isEnabledForRSP = value;
        }

        public virtual double? LRPremiumFactor
        {
            get => _LRPremiumFactor;
            set => _LRPremiumFactor = value;
        }
    

        public virtual LimitedRiskPremiumFactorUnit LRPremiumFactorUnit
        {
            get => _LRPremiumFactorUnit;
            set => _LRPremiumFactorUnit = value;
        }
    

        public decimal Denominator
        {
            get => _denominator;
            set => _denominator = value;
        }

        public decimal Numerator
        {
            get => _numerator;
            set => _numerator = value;
        }
    

        /// <summary>
        /// Set by InstrumentCreator before Process runs: false for the main listing and true for
        /// the alternate.
        /// </summary>
        public bool IsAltInstrument
        {
            get => _isAltInstrument;
            set => _isAltInstrument = value;
        }
    
        public string IgInstrumentId { get => _igInstrumentId; set => _igInstrumentId = value; }
        protected string OldScalingFactor { get => _oldScalingFactor; set => _oldScalingFactor = value; }


        //  Will never be shown to client side as the instrument will expired and be deleted
        //  but we can use it to identify pastsettlement
        public virtual Instrument.InstrumentStatus InstrumentStatus
        {
            get => _instrumentStatus;
            set => _instrumentStatus = value;
        }
    
        /// <summary>
        /// Defaults to an empty string, not null.
        /// </summary>
        public string TickMatrixName { get => _tickMatrixName; set => _tickMatrixName = value; }

        public virtual Currency Currency
        {
            get => _currency;
            set => _currency = value;
        }

        public DateTime? ExpireDate
        {
            get => _expireDate;
            set => _expireDate = value;
        }

        public InstrumentIdentifier AltIdentifier
        {
            get => _altIdentifier;
            set => _altIdentifier = value;
        }

        public StringBuilder UpdateLog
        {
            get => _updateLog;
            set => _updateLog = value;
        }


        #endregion

        /// <summary>
        /// Returns the identifier's Value, or null when no identifier is assigned, so callers that
        /// key on it must cope with null.
        /// </summary>
        public string GetPrimaryKey() => Identifier?.Value;


        #region Methods
        /// <summary>
        /// Marks the hybrid for regeneration without changing the symbol; nothing here resets the
        /// flag.
        /// </summary>
        public void SetGeneralaHybridRequired()
        {
            _generateHybridRequired = true;
        }

        protected void UpdateVersionNumber(long value)
        {
            // With no exchange segment, Exchange is null and the ?. call skips the version update
            // without error.
            var segmentDef = Exchange;

            segmentDef?.UpdateVersionNumber(value);
        }


        #endregion
    }
}
