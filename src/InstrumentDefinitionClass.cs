/*
 * Holds one instrument's definition and keeps it current from either Protobuf Instrument messages
 * or FIX messages. Each Process overload first runs a mapper over the message. The FIX overload
 * then passes every entry through ProcessTag, which stores raw values through SetField and records
 * each changed tag in a pending update object. Hybrid symbol regeneration is put off through
 * _generateHybridRequired until the whole message has been applied. When anything changed,
 * FieldsUpdated publishes a snapshot of the pending update to the update event and returns it.
 * Scaling factor changes go out through a weak-reference subscriber list, and price formatting
 * builds .NET format strings from tick-matrix decimal places.
 */
using CALRIRIX.Business.InstrumentDefinition.Core.Misc;
using CALRIRIX.Business.InstrumentDefinition.Interfaces;
using CALRIRIX.Business.InstrumentDefinition.Updates;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.Business.ScaleFactor;
using CALRIRIX.Business.SORLookupService;
using CALRIRIX.Business.TickMatricies.Core;
using CALRIRIX.Business.TradeBook;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace CALRIRIX.Business
{
    /// <summary>
    /// Subclasses specialise this class by overriding Type, TickMatrix, ProcessTag and
    /// MinDecimalPlaces, and by declaring a static FactoryKey that GetFactoryKey reads.
    /// </summary>
    public class InstrumentDefinitionClass : CALRIRIX.Business.InstrumentDefinition.InstrumentTypes.InstrumentDefinitionFields,
                  IInstrumentDefinitionClass, IInstrumentHandler
    {
        /// <summary>
        /// Pending change set for the FIX path: ProcessTag adds tags to it, and FieldsUpdated
        /// clones and clears it once per message.
        /// </summary>
        protected InstrumentDefinitionUpdate _update;
        /// <summary>
        /// Pending change set for the Protobuf path; setting the status to Deleted on a
        /// Protobuf-sourced instrument marks it final.
        /// </summary>
        protected CALRIRIX.Business.InstrumentDefinition.Updates.Interfaces.IInstrumentUpdate _noFixTagUpdate;
        /// <summary>
        /// Guards every read and write of _updateEventDlg, so FieldsUpdated takes a consistent
        /// snapshot while handlers are being added or removed.
        /// </summary>
        private readonly object _updateEventPadlock = new object(); // For lock

        private EventHandler<EventArgs<CALRIRIX.GeneralFunctionLibrary.IUpdate>> _updateEventDlg; //the event itself

        /// <summary>
        /// Created per instance on first use; Process reads and resets its NumberOfChanges counter
        /// after each message.
        /// </summary>
        private CALRIRIX.Business.InstrumentDefinition.Core.Misc.IInstrumetMapper<CALRIRIX.Protobuf.Models.Instrument> _mapperProbuf;
        /// <summary>
        /// Static, so one FIX mapper instance is shared by every instrument.
        /// </summary>
        private static CALRIRIX.Business.InstrumentDefinition.Core.Misc.IInstrumetMapper<CALRIRIX.GeneralFunctionLibrary.Fix.FixMessage> _fixMsgMapper;

        private IExchangeDefinitionService _exchangeDefinitionService;
        /// <summary>
        /// Consulted first by UpdateSegment; _exchangeDefinitionService is only asked when this
        /// lookup yields no segment.
        /// </summary>
        private ISegmentLookup _segmentLookup;
        /// <summary>
        /// Used only by GetPrimaryInstrument to resolve the parent path of the instrument.
        /// </summary>
        private ISorLookup _sorLookup;

        #region constructors
        /// <summary>
        /// A call that passes only a symbol binds to the single-parameter constructor below,
        /// because C# prefers the overload that needs no default arguments. This one is reached
        /// with no arguments or when at least one lookup is passed, and any lookup left out stays
        /// null.
        /// </summary>
        public InstrumentDefinitionClass(string strSymbol = null,
            ISegmentLookup segmentLookup = null,
            ISorLookup sorLookup = null,
            IExchangeDefinitionService exchangeDefinitionService = null)
        {
            // Both pending-update objects are given this instance.
            Init(strSymbol, new InstrumentDefinitionUpdate(this), new CALRIRIX.Business.InstrumentDefinition.Updates.NonFixTagInstrumentUpdate(this), segmentLookup, sorLookup, exchangeDefinitionService);
        }

        /// <summary>
        /// Wires the process-wide singleton lookups, so instruments built through the factory
        /// Create methods share them.
        /// </summary>
        public InstrumentDefinitionClass(string strSymbol)
        {
            Init(strSymbol,
                new InstrumentDefinitionUpdate(this),
                new CALRIRIX.Business.InstrumentDefinition.Updates.NonFixTagInstrumentUpdate(this),
                SegmentLookup.Instance,
                SORLookup.Instance,
                ExchangeDefinitionService.Instance(false));
        }

        /// <summary>
        /// The only place where the symbol, both pending-update objects and the lookups are
        /// assigned together.
        /// </summary>
        private void Init(string symbol,
            InstrumentDefinitionUpdate update,
            CALRIRIX.Business.InstrumentDefinition.Updates.NonFixTagInstrumentUpdate nonFixTagUpdate,
            ISegmentLookup segmentLookup,
            ISorLookup sorLookup,
            IExchangeDefinitionService exchangeDefinitionService)
        {
            Symbol = symbol;
            _update = update;
            _noFixTagUpdate = nonFixTagUpdate;
            _segmentLookup = segmentLookup;
            _sorLookup = sorLookup;
            _exchangeDefinitionService = exchangeDefinitionService;
        }

        /// <summary>
        /// Sets only the two services. The symbol, both update objects and the SOR lookup stay
        /// unset, so this instance suits only members that never touch them.
        /// </summary>
        public InstrumentDefinitionClass(IExchangeDefinitionService exchangeDefinitionService,
                                         ISegmentLookup segmentLookup)
        {
            _exchangeDefinitionService = exchangeDefinitionService;
            _segmentLookup = segmentLookup;
        }

        #endregion

        /// <summary>
        /// Built once and reused, so its change counter carries over between messages until Process
        /// zeroes it.
        /// </summary>
        public IInstrumetMapper<Protobuf.Models.Instrument> MapperProbuf
        {
            get
            {
                if (_mapperProbuf == null)
                    _mapperProbuf = new InstrumetFromProbufMapper();

                return _mapperProbuf;
            }
        }

        public static IInstrumetMapper<FixMessage> FixMsgMapper
        {
            get
            {
                if (_fixMsgMapper == null)
                    _fixMsgMapper = new InstrumetFromFixTagMapper();

                return _fixMsgMapper;
            }
        }

        /// <summary>
        /// After storing the status, a Deleted value on a Protobuf-sourced instrument finalises the
        /// Protobuf pending update. The FIX path handles deletion separately through the L2_Deleted
        /// tag.
        /// </summary>
        public override Protobuf.Models.Instrument.InstrumentStatus InstrumentStatus
        {
            get
            {
                return base.InstrumentStatus;
            }
            set
            {
                base.InstrumentStatus = value;
                if (InstrumentStatus == Protobuf.Models.Instrument.InstrumentStatus.Deleted
                    && this.DataSource == Source.Protobuf)
                {
                    _noFixTagUpdate.MakeFinalObject();
                }
            }
        }

        /// <summary>
        /// Also refreshes the cached currency object from the new code, so the two never disagree
        /// after a set.
        /// </summary>
        public override string BaseCur
        {
            get
            {
                return base.BaseCur;
            }
            set
            {
                base.BaseCur = value;
                _currency = CurrencyMappingFactory.Instance.GetCurrency(BaseCur);
            }
        }

        /// <summary>
        /// A new suffix can change the exchange segment, so the segment is looked up again at once.
        /// Hybrid links are only flagged here and are rebuilt once by Process after the rest of the
        /// message is applied.
        /// </summary>
        public override string SymbolSfx
        {
            get
            {
                return base.SymbolSfx;
            }
            set
            {
                base.SymbolSfx = value;
                UpdateSegment();
                _generateHybridRequired = true;
            }
        }

        /// <summary>
        /// The previous value is saved in OldScalingFactor before being overwritten, so
        /// ProcessScalingFactorTag can compare the two.
        /// </summary>
        public override string ScalingFactor
        {
            get
            {
                return _scalingFactor;
            }
            set
            {
                OldScalingFactor = _scalingFactor;
                _scalingFactor = value;
                ProcessScalingFactorTag(OldScalingFactor, _scalingFactor);
            }
        }

        /// <summary>
        /// Raw tag-to-string store; SetField locks on this dictionary while reading and changing
        /// it.
        /// </summary>
        protected Dictionary<FixTag, string> Values
        {
            get { return _values; }
        }
        private readonly Dictionary<FixTag, string> _values = new Dictionary<FixTag, string>();


        #region IInstrumentPreferences Members
        /// <summary>
        /// Name of instrument to be displayed.
        /// Some instrument dictionary implementations may supply a custom value without affecting the Name.
        /// </summary>
        public virtual string ShortName
        {
            get { return Name; }
        }

        /// <summary>
        /// Stay empty until GenerateHybridLinks runs for the first time.
        /// </summary>
        protected string _HybridSymbol = string.Empty;
        protected string _HybridSymbolSfx = string.Empty;

        public virtual InstrumentDefinitionType Type
        {
            get { return InstrumentDefinitionType.Unknown; }
        }

        /// <summary>
        /// With no exchange resolved, the instrument counts as visible.
        /// </summary>
        public bool CanView
        {
            get { return (Exchange == null || Exchange.VisibleInstruments); }
        }

        /// <summary>
        /// With no exchange resolved, short selling counts as disabled.
        /// </summary>
        public bool ShortSellEnabled
        {
            get { return null != Exchange && Exchange.ShortSellEnabled; }
        }

        /// <summary>
        /// returns the isin that should be displayed /
        /// traded, when there are multiple isins for this instrument
        /// </summary>
        public virtual string DisplayIsin
        {
            get { return Isin; }
        }

        /// <summary>
        /// Prefers BaseCur and falls back to the ISO code of Currency; the result is null or empty
        /// when neither is available.
        /// </summary>
        public string BaseCurrency
        {
            get
            {
                string baseCurrency = BaseCur;

                if (string.IsNullOrEmpty(baseCurrency) && Currency != null)
                {
                    baseCurrency = Currency.IsoCode;
                }

                return baseCurrency;
            }
        }

        /// <summary>
        /// SiteType markers are matched as case-sensitive substrings, so one value such as "B+P+"
        /// makes both IsBetting and IsPhysical true.
        /// </summary>
        public bool IsBetting
        {
            get { return (!string.IsNullOrEmpty(SiteType) && SiteType.Contains("B+")); }
        }

        public bool IsPhysical
        {
            get { return (!string.IsNullOrEmpty(SiteType) && SiteType.Contains("P+")); }
        }

        /// <summary>
        /// Either the "C+" or the "M+" marker counts as CFD.
        /// </summary>
        public bool IsCFD
        {
            get { return (!string.IsNullOrEmpty(SiteType) && (SiteType.Contains("C+") || SiteType.Contains("M+"))); }
        }

        /// <summary>
        /// True only when EMS is non-null and has a non-zero Length.
        /// </summary>
        public bool HasEMS
        {
            get
            {
                return (null != EMS && EMS.Length > 0);
            }
        }

        public virtual InstrumentDefinitionClass AltInstrument
        {
            get
            {
                switch (DataSource)
                {
                    case Source.Protobuf:
                        return InstrumentDefinitionService.Instance.SearchForAltInstrument(AltIdentifier);
                    default: break;
                }

                return InstrumentDefinitionService.Instance.SearchForAltInstrument(Symbol);
            }
        }

        public virtual SizeUnitType SizeUnitType
        {
            get { return SizeUnitType.Shares; }
        }

        /// <summary>
        /// Returns 1 when ScalingFactor is null or empty. When parsing fails, Decimal.TryParse
        /// leaves factor at zero, so the logged failure yields 0 rather than 1. Parsing uses the
        /// current culture.
        /// </summary>
        public decimal ScaleFactorFromFeed
        {
            get
            {
                decimal factor = decimal.One;
                if (!string.IsNullOrEmpty(ScalingFactor))
                {
                    if (!Decimal.TryParse(ScalingFactor, out factor))
                    {
                        _logger.Error("Scaling factor '{0}' could not be parsed.", ScalingFactor);
                    }
                }
                return factor;
            }
        }

        /// <summary>
        /// The change event fires on every assignment, even when the value is unchanged.
        /// </summary>
        public override double? LRPremiumFactor
        {
            get { return _LRPremiumFactor; }
            set 
            { 
                _LRPremiumFactor = value; 
                OnLimitedRiskPremiumFactorChanged();
            }
        }

        /// <summary>
        /// The "knockouts" prefix is matched without regard to case, and "knockouts V2" is
        /// excluded, so at most one of IsKnockout and IsKnockoutV2 is true. For example, "Knockouts
        /// Turbo" gives IsKnockout, and "KNOCKOUTS v2 Turbo" gives only IsKnockoutV2.
        /// </summary>
        public bool IsKnockout
        {
            get
            {
                return (!string.IsNullOrEmpty(InstrumentType) && InstrumentType.StartsWith("knockouts", StringComparison.OrdinalIgnoreCase) && !InstrumentType.StartsWith("knockouts V2", StringComparison.OrdinalIgnoreCase));
            }
        }

        public bool IsKnockoutV2
        {
            get
            {
                return (!string.IsNullOrEmpty(InstrumentType) && InstrumentType.StartsWith("knockouts V2", StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Builds on IsKnockout, so a V2 knockout whose symbol contains "BEAR" still returns false;
        /// the symbol match is case-sensitive.
        /// </summary>
        public bool IsBearKnockout
        {
            get
            {
                return (IsKnockout && !string.IsNullOrEmpty(Symbol) && Symbol.Contains("BEAR")); //Do not need to be case insensitivity as it's generated for the site
            }
        }

        public bool IsPutKnockout
        {
            get
            {
                return (IsKnockout && !string.IsNullOrEmpty(Symbol) && Symbol.Contains("PUT")); //Do not need to be case insensitivity as it's generated for the site
            }
        }

        /// <summary>
        /// A matrix is requested from the factory on every access, keyed by suffix, matrix name and
        /// currency; it may be null, which DecimalPlaces and MinDecimalPlaces handle.
        /// </summary>
        public virtual ITickMatrix TickMatrix
        {
            get
            {
                return TickMatrixFactory.GetGeneralMatrix(SymbolSfx, TickMatrixName, Currency);
            }
        }
        #endregion
        /// <summary>
        /// The base class always reports 100.
        /// </summary>
        public virtual decimal GetEmsPercentage()
        {
            return new Decimal(100);
        }

        /// <summary>
        /// Derives the hybrid symbol from the current Symbol; GenerateHybridLinks calls it through
        /// this virtual entry point.
        /// </summary>
        protected virtual void GenerateHybridSymbol()
        {
            GenerateHybridSymbol(Symbol);
        }

        /// <summary>
        /// Converts from 10^6 integer representation of price to floating point representation
        /// with number of significant decimal digits equal to the number of decimals to the instrument
        /// </summary>
        public virtual decimal ConvertPriceToDecimal(double value)
        {
            return value.ToDecimal();
        }

        public virtual IVolumeFormatter CreateVolumeFormatter()
        {
            return new VolumeFormatter(this);
        }

        /// <summary>
        /// Uses the tick matrix when one exists; otherwise the helper computes places with 10 as
        /// the second argument. Any exception is logged and 0 is returned.
        /// </summary>
        public virtual int DecimalPlaces(double price)
        {
            int iDec = 0;
            ITickMatrix tick = null;
            try
            {
                tick = TickMatrix;
                if (null == tick)
                {
                    return CALRIRIX.Business.InstrumentDefinition.Core.Misc.InstrumetHelperCls.CurDecimalPlaces(price, 10);
                }
                else
                {
                    return tick.DecimalPlaces(price);
                }
            }
            catch (Exception ex)
            {
                CALRIRIX.GeneralFunctionLibrary.Logger.Logger.LogError(ex.Message, ex);
            }
            return iDec;
        }

        /// <summary>
        /// Returns 0 when there is no tick matrix, when the price is NaN or infinite, and after any
        /// logged exception; otherwise returns the matrix's decimal places for the price.
        /// </summary>
        protected virtual int MinDecimalPlaces(double price, bool bOverride)
        {
            try
            {
                ITickMatrix tick = TickMatrix;
                if (tick == null)
                {
                    return 0;
                }
                else
                {
                    if (Double.IsNaN(price) || Double.IsInfinity(price))
                    {
                        return 0;
                    }
                    else
                    {
                        return tick.DecimalPlaces(price);
                    }
                }
            }
            catch (OverflowException ex)
            {
                CALRIRIX.GeneralFunctionLibrary.Logger.Logger.LogError("Failed to convert double to decimal.", ex);
            }
            catch (Exception ex)
            {
                CALRIRIX.GeneralFunctionLibrary.Logger.Logger.LogError(ex.Message, ex);
            }
            return 0;
        }

        /// <summary>
        /// The base version returns selectedPrice unchanged and ignores the other arguments; it is
        /// virtual so a subclass can supply its own estimate.
        /// </summary>
        public virtual double CalculateEstimatedCRPLevel(double selectedPrice, double selectedDistance, double crp, TradeDirection direction, PriceThresholds thresholds)
        {
            return selectedPrice;
        }

        /// <summary>
        /// Goes thru the main symbols and figures out which is the first instrument in its path
        /// </summary>
        public InstrumentDefinitionClass GetPrimaryInstrument()
        {
            // SOR_Value, when present, takes priority over Symbol as the path; null is returned
            // when both are empty.
            string instrumentPath = string.IsNullOrEmpty(SOR_Value) ? Symbol : SOR_Value;
            if (string.IsNullOrEmpty(instrumentPath)) return null;

            // Two-step lookup: first the parent key of the path, then the instrument object for
            // that key.
            string symbol = _sorLookup.GetParent(instrumentPath);
            var inst = _sorLookup.SymbolObjectToParentInstrument(symbol);
            return inst;
        }

        #region Object overrides
        /// <summary>
        /// The primary key doubles as the text form, so logs and debugger views show it.
        /// </summary>
        public override string ToString() => GetPrimaryKey();
        #endregion

        #region IInstrumentHybrid Members
        public bool Hybrid
        {
            get
            {
                // SymbolSfx must be set, since it is upper-cased before the suffix check.
                return SymbolSfx.ToUpper().EndsWith(ExchangeDefinition.HybridExchangeSuffix);
            }
        }

        public virtual string HybridSymbol
        {
            get
            {
                return _HybridSymbol;
            }
        }

        public virtual string HybridSymbolSfx
        {
            get
            {
                return _HybridSymbolSfx;
            }
        }
        /// <summary>
        /// The result falls back to Symbol, not fromSymbol, when fromSymbol is empty, the
        /// instrument is already hybrid, or there is no SOR value. The same fallback applies when
        /// fromSymbol has no dot or starts with one.
        /// </summary>
        protected void GenerateHybridSymbol(string fromSymbol)
        {
            if (string.IsNullOrEmpty(fromSymbol) || Hybrid || string.IsNullOrEmpty(SOR_Value))
            {
                _HybridSymbol = Symbol;
                return;
            }
            int inx = fromSymbol.LastIndexOf(".");
            if (0 < inx && inx < fromSymbol.Length) //-1=not found, 0=first char in string. min string lenght is 3, #.XX
            {
                string sub1 = fromSymbol.Substring(0, inx); //exclude the "."
                string sub2 = fromSymbol.Substring(inx + 1); // exclude the "."
                // The part after the last dot is lower-cased and appended, and ".ALL" is added.
                // For example, "ABC.L" splits at index 3 into "ABC" and "L", giving "ABCl.ALL",
                // while "ABC." gives "ABC.ALL".
                _HybridSymbol = string.Format("{0}{1}.ALL", sub1, sub2.ToLower());
            }
            else
                _HybridSymbol = Symbol;
        }

        /// <summary>
        /// Hybrid instruments and instruments without an SOR value keep their suffix as is. Any
        /// other suffix is upper-cased and gets ".ALL", so "l" becomes "L.ALL".
        /// </summary>
        protected virtual void GenerateHybridSymbolSfx()
        {
            if (Hybrid || string.IsNullOrEmpty(SOR_Value))
            {
                _HybridSymbolSfx = SymbolSfx;
            }
            else
                _HybridSymbolSfx = SymbolSfx.ToUpper() + ".ALL";
        }
        #endregion

        /// <summary>
        /// Processes incoming Protobuf message and updates any field of MVC model that is populated within message
        /// </summary>
        public virtual IUpdate Process(Protobuf.Models.Instrument message)
        {
            // The source is fixed by the first message only; later messages in the other format
            // leave DataSource unchanged.
            if (DataSource == Source.Unknown)
                DataSource = Source.Protobuf;            

                /// Goes thru each field in the existing message and updates fields
                /// in this InstrumentDefinition if the field is not empty.
                /// Note that this precludes removal of properties from a transmitted message
                MapperProbuf.Map(message, this);

            // Regenerating only after the whole message is mapped lets the hybrid symbol see the
            // final Symbol, SymbolSfx and SOR_Value together, and run once however many of them
            // changed.
            if (_generateHybridRequired == true)
            {
                _generateHybridRequired = false;
                GenerateHybridLinks();
            }
            // The counter is zeroed after publishing so the next message starts fresh. A message
            // with no changes returns null and fires no event.
            if (MapperProbuf.NumberOfChanges > 0)
            {
                var updatesProcessed = FieldsUpdated(_noFixTagUpdate);

                MapperProbuf.NumberOfChanges = 0;

                return updatesProcessed;
            }

            return null;
        }

        /// <summary>
        /// Goes thru each field in the existing message and updates fields
        /// in this InstrumentDefinitionOrigin if the field is also populated in the incoming message
        /// Note that this precludes removal of fix tag entries from an existing message
        /// </summary>
        private IUpdate FieldsUpdated(CALRIRIX.Business.InstrumentDefinition.Updates.Interfaces.IInstrumentUpdate update)
        {
            // Cloning before clearing gives the caller and the event handlers this message's
            // changes, while the pending object is emptied for reuse by the next message.
            var returnUpdate = update.Clone();
            update.Clear();

            EventHandler<EventArgs<IUpdate>> handler;
            // Copying the delegate under the lock means add or remove calls from other threads
            // cannot change the handler set mid-dispatch.
            lock (_updateEventPadlock)
            {
                handler = _updateEventDlg;
            }
            // Handlers receive the same clone that is returned to the caller.
            EventHelper.FireEventAsync(handler, returnUpdate);

            return returnUpdate;
        }

        /// <summary>
        /// Processes whole incoming FIX message and updates any field/tag in this MVC model that is populated within message
        /// </summary>
        public virtual IUpdate Process(FixMessage message)
        {
            if (DataSource == Source.Unknown)
                DataSource = Source.FixMessage;

            // The mapper runs first; afterwards every entry still goes through ProcessTag, which
            // records the tag-level changes in _update.
            FixMsgMapper.Map(message, this);

            foreach (var fix in message.Entries)
            {
                // Entries with a non-blank value go straight to ProcessTag. A blank complex entry
                // is serialised and passed on. Any other blank entry is only logged, so an empty
                // plain value never reaches SetField and never removes a stored tag.
                if (!string.IsNullOrWhiteSpace(fix.Value.Value))
                    ProcessTag(fix.Key, fix.Value.Value);
                else
                {
                    if (fix.Value is FixComplexEntry fixComplex)
                    {
                        StringBuilder value = new StringBuilder();
                        fixComplex.ToStringBuilder(value);

                        ProcessTag(fix.Key, value.ToString());
                    }
                    else
                        Logger.LogError(string.Format("Error processing FixTag {0}: value{1}. Whole msg {2}", fix.Key, fix.Value?.Value, message?.ToStringReadable()));
                }
            }

            // As in the Protobuf path, hybrid links are rebuilt once after all entries are
            // applied.
            if (_generateHybridRequired == true)
            {
                _generateHybridRequired = false;
                GenerateHybridLinks();
            }

            // This path detects changes through the count of pending tags, not through a mapper
            // counter.
            if (_update.Count > 0)
            {
                var updatesProcessed = FieldsUpdated(_update);

                return updatesProcessed;
            }

            return null;
        }

        #region Process helpers
        /// <summary>
        /// Returns true only when the stored value changed: a new tag with a non-empty value, a
        /// different value, or an empty value that removes an existing tag. The same value, or an
        /// empty value for an absent tag, returns false. A null value throws inside the try, is
        /// logged, and returns false.
        /// </summary>
        protected bool SetField(FixTag tag, string strValue)
        {
            try
            {
                lock (Values)
                {
                    if (Values.ContainsKey(tag))
                    {
                        if (strValue.Length > 0)
                        {    //Need to update
                            if (strValue != Values[tag])
                            {
                                Values[tag] = strValue;
                                return true;
                            }
                        }
                        else
                        {    //Need to remove the tag
                            Values.Remove(tag);
                            return true;
                        }
                    }
                    else
                    {
                        if (strValue.Length > 0)
                        {
                            Values[tag] = strValue;
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CALRIRIX.GeneralFunctionLibrary.Logger.Logger.Log(LogLevel.Error, "Error in SetField", ex);
            }
            return false;
        }

        /// <summary>
        /// Handles any non-fix tags
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="strValue"></param>
        protected virtual bool ProcessTag(string tag, string strValue)
        {

            switch (tag)
            {
                case "MsgType":
                case "TargetCompID":
                case "TargetSubID":
                    //should not get this fields
                    break;
                // "Y" marks the instrument Deleted and records BBYellowFlag as "Y". Only when that
                // flag is newly stored is the FIX pending update finalised.
                case "L2_Deleted":
                    if (strValue == "Y")
                    {                        
                        InstrumentStatus = Protobuf.Models.Instrument.InstrumentStatus.Deleted;

                        if (SetField(FixTag.BBYellowFlag, strValue))
                        {
                            _update.Add(FixTag.BBYellowFlag);
                            _update.MakeFinalObject();
                        }
                    }
                    break;
                case "SymbolSfx":
                    // Unlike the FixTag overload, this path also looks up the segment again and
                    // flags the hybrid links for rebuilding; Symbol is reported alongside the
                    // suffix.
                    if (SetField(FixTag.SymbolSfx, strValue))
                    {
                        UpdateSegment();

                        _update.Add(FixTag.SymbolSfx);
                        _update.Add(FixTag.Symbol);

                        _generateHybridRequired = true;
                    }
                    break;
                case "Currency":
                    if (SetField(FixTag.Currency, strValue))
                    {
                        _update.Add(FixTag.Currency);
                        try
                        {
                            // A currency that cannot be resolved is logged, but the Currency tag
                            // is still reported as changed.
                            _currency = CurrencyMappingFactory.Instance.GetCurrency(strValue);
                        }
                        catch (Exception ex)
                        {
                            GeneralFunctionLibrary.Logger.Logger.Log(LogLevel.Error, "Problem Assigning Currency", ex);
                        }
                    }
                    break;
                case "SOR_Flag":
                    if (SetField(FixTag.SOR_Flag, strValue))
                    {
                        _update.Add(FixTag.SOR_Flag);
                    }
                    break;
                default:
                    // A name is resolved through the shared cache first, then as a FixTag member
                    // name, then as a number. For example, "9999" is cast to FixTag even if no
                    // member has that value, and each newly resolved name is cached.
                    if (StringToFixLookupTable.Instance.TryGetValueSafe(tag, out FixTag fixTag) == false)
                    {
                        try
                        {
                            if (Enum.IsDefined(typeof(FixTag), tag))
                            {                               
                                fixTag = (FixTag)Enum.Parse(typeof(FixTag), tag);
                            }
                            else
                            {
                                fixTag = (FixTag)Convert.ToInt32(tag);
                            }
                            StringToFixLookupTable.Instance.AddSafe(tag, fixTag);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex);
                        }
                    }
                    // Names that resolve to Undefined are dropped without being stored.
                    if (fixTag != FixTag.Undefined)
                    {
                        if (SetField(fixTag, strValue))
                        {
                            _update.Add(fixTag);
                        }
                    }
                    break;
            }

            // Always true, whether or not anything changed; callers learn about changes through
            // the pending update.
            return true;
        }


        /// <summary>
        /// Handles any FIX tags
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="strValue"></param>
        protected virtual bool ProcessTag(FixTag tag, string strValue)
        {
            switch (tag)
            {
                case FixTag.MsgType:
                case FixTag.TargetCompID:
                case FixTag.TargetSubID:
                    //Do not need these fields
                    break;

                // Symbol is not stored in Values here; it only flags the hybrid links for
                // rebuilding after the message.
                case FixTag.Symbol:
                    _generateHybridRequired = true;
                    break;

                case FixTag.BBYellowFlag:
                    // The flag is never stored through SetField, so every "Y" is reported and
                    // finalises the update, even when it repeats.
                    if (strValue == "Y")
                    {
                         _update.Add(tag);
                        _update.MakeFinalObject();
                    }
                    break;
                case FixTag.SymbolSfx:
                    if (SetField(tag, strValue))
                    {
                        _update.Add(tag);
                        _update.Add(FixTag.Symbol);
                    }
                    break;
                case FixTag.Currency:
                    if (SetField(tag, strValue))
                    {
                        _update.Add(tag);
                        try
                        {
                            _currency = CurrencyMappingFactory.Instance.GetCurrency(strValue);
                        }
                        catch (Exception ex)
                        {
                            GeneralFunctionLibrary.Logger.Logger.Log(LogLevel.Error, "Problem Assigning Currency", ex);
                        }
                    }
                    break;
                case FixTag.LastUpdateTime:
                    if (SetField(tag, strValue))
                    {
                        // Unparsable text becomes 0, which is passed to UpdateVersionNumber.
                        UpdateVersionNumber(Convert.ToInt64(strValue.ConvertTo<long>(0)));
                        _update.Add(tag);
                    }
                    break;

                case FixTag.SOR_Flag:
                    if (SetField(tag, strValue))
                    {
                        _update.Add(tag);
                    }
                    break;
                case FixTag.SOR_Value: //Could not add Hybrid check as it only has the "ALL" value on the website
                    // A new SOR target can change the segment, and its value becomes the tick
                    // matrix name used by the base TickMatrix lookup.
                    if (SetField(tag, strValue))
                    {
                        UpdateSegment();

                        _update.Add(tag);

                        TickMatrixName = strValue;
                    }
                    break;

                default:
                    if (SetField(tag, strValue))
                    {
                        _update.Add(tag);
                    }
                    break;
            }
            return true;
        }
        #endregion

        #region Events
        /// <summary>
        /// Private, so only this class can subscribe; the lock pairs with the snapshot taken in
        /// FieldsUpdated.
        /// </summary>
        private event EventHandler<EventArgs<IUpdate>> UpdateEvent
        {
            add
            {
                lock (_updateEventPadlock)
                {
                    _updateEventDlg += value;
                }
            }

            remove
            {
                lock (_updateEventPadlock)
                {
                    _updateEventDlg -= value;
                }
            }
        }

        /// <summary>
        /// Holds weak references to the subscribed delegates, so a subscription alone does not keep
        /// a subscriber alive.
        /// </summary>
        private readonly LinkedList<WeakReference> _scalingFactorChangedInvocationList = new LinkedList<WeakReference>(); 

        /// <summary>
        /// Keyed on each delegate's target, this table keeps the delegate alive exactly as long as
        /// its target; otherwise a delegate created at subscription would be collected at once.
        /// Static handlers have no target and are keyed on the list, so they live as long as this
        /// instance.
        /// </summary>
        private readonly ConditionalWeakTable<object, List<Delegate>> _scalingFactorHandlerKeepAlive = new ConditionalWeakTable<object, List<Delegate>>();

        public event EventHandler<ScalingFactorUpdatedEventArgs> ScalingFactorChanged
        {
            add
            {
                // Null subscriptions are ignored.
                if (value == null)
                    return;

                lock (_scalingFactorChangedInvocationList)
                {
                    // While scanning, entries whose delegate has been collected are removed. A
                    // handler already present, by delegate equality of target and method, is not
                    // added twice.
                    var currentNode = _scalingFactorChangedInvocationList.First;
                    while (currentNode != null)
                    {
                        var currentHandler = currentNode.Value.Target as EventHandler<ScalingFactorUpdatedEventArgs>;
                        if (currentHandler == null)
                        {
                            // Clean-up node
                            var deleteNode = currentNode;
                            currentNode = currentNode.Next;
                            _scalingFactorChangedInvocationList.Remove(deleteNode);
                        }
                        else
                        {
                            if (currentHandler == value) 
                            {
                                return; // Already in list
                            }
                            currentNode = currentNode.Next;
                        }
                    }

                    _scalingFactorChangedInvocationList.AddLast(new WeakReference(value));
                    _scalingFactorHandlerKeepAlive.GetOrCreateValue(value.Target ?? _scalingFactorChangedInvocationList).Add(value);
                }
            }

            // Removes only the first matching live entry and its keep-alive reference; collected
            // entries are left for the next add to sweep.
            remove
            {
                if (value == null)
                    return;

                lock (_scalingFactorChangedInvocationList)
                {
                    var currentNode = _scalingFactorChangedInvocationList.First;
                    while (currentNode != null)
                    {
                        var currentHandler = currentNode.Value.Target as EventHandler<ScalingFactorUpdatedEventArgs>;
                        if (currentHandler == value)
                        {
                            _scalingFactorChangedInvocationList.Remove(currentNode);
                            if (_scalingFactorHandlerKeepAlive.TryGetValue(currentHandler.Target ?? _scalingFactorChangedInvocationList, out var kept))
                                kept.Remove(currentHandler);
                            return;
                        }
                        currentNode = currentNode.Next;
                    }
                }
            }
        }

        public event EventHandler LimitedRiskPremiumFactorChanged;
        /// <summary>
        /// Raised from the LRPremiumFactor setter on the thread that set the value.
        /// </summary>
        private void OnLimitedRiskPremiumFactorChanged()
        {
            if (LimitedRiskPremiumFactorChanged != null)
            {
                LimitedRiskPremiumFactorChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Every live handler runs synchronously while the list lock is held. Entries whose
        /// delegate has been collected are skipped here and removed on a later add.
        /// </summary>
        private void FireScalingFactorChanged(decimal scalingFactor)
        {
            lock (_scalingFactorChangedInvocationList)
            {
                foreach (var invocationItem in _scalingFactorChangedInvocationList)
                {
                    var handler = invocationItem.Target as EventHandler<ScalingFactorUpdatedEventArgs>;
                    if (handler != null)
                    {
                        handler(this, new ScalingFactorUpdatedEventArgs(Symbol, scalingFactor));
                    }
                }
            }
        }
        #endregion

        #region Process
        /// <summary>
        /// Fires only when both values parse and differ as decimals. For example, "1" to "100"
        /// fires with 100, while "1.0" to "1" does not because the decimals are equal. A null or
        /// unparsable old value, as on the first assignment, never fires.
        /// </summary>
        private void ProcessScalingFactorTag(string oldScalingFactor, string newScalingFactor)
        {
            if (Decimal.TryParse(oldScalingFactor, out decimal oldFactor) 
                &&
                Decimal.TryParse(newScalingFactor, out decimal newFactor))
            {
                if (oldFactor != newFactor)
                {
                    FireScalingFactorChanged(newFactor);
                }
            }
        }
        #endregion
        private void UpdateSegment()
        {
            // Clearing first ensures a failed lookup leaves no segment from the previous suffix;
            // the result may stay null when neither source knows the suffix.
            _exchangeSegment = null;
            _segmentLookup.TryGetValueSafe(SymbolSfx, out _exchangeSegment);
            if (_exchangeSegment == null)
            {
                if (_exchangeDefinitionService != null)
                {
                    _exchangeSegment = _exchangeDefinitionService.GetSegment(SymbolSfx);
                }
            }
        }
        private void GenerateHybridLinks()
        {
            // Symbol first, then suffix, matching the deferred rebuild in both Process overloads.
            GenerateHybridSymbol();
            GenerateHybridSymbolSfx();
        }

        internal string GetFactoryKey()
        {
            // Reads the public static FactoryKey declared by the runtime type, such as "CUR" for a
            // currency pair, through reflection. A type that declares no such property makes
            // GetProperty return null and the call throws.
            return this.GetType().GetProperty("FactoryKey").GetGetMethod().Invoke(null, null) as string;
        }

        public string FormatPriceAsString(double price)
        {
            // NaN is shown as "-"; other prices use the non-override format.
            if (Double.IsNaN(price))
                return "-";

            return FormatPriceAsString(price, false);
        }

        public string FormatPriceAsStringNoScaling(double Price, bool bOverride)
        {
            // Allows up to 10 decimals, and the minimum comes from MinDecimalPlaces with the given
            // override flag.
            string strFormatSpecifier = PriceFormatSpecifier(Price, 10, bOverride);
            return Price.ToString(strFormatSpecifier);
        }

        public string PriceFormatSpecifier(double price, int maxDecimals)
        {
            return PriceFormatSpecifier(price, maxDecimals, false);
        }

        /// <summary>
        /// Required zeros come from MinDecimalPlaces and optional '#' digits fill up to
        /// maxDecimals. For example, min 2 and max 10 give "0.00########", and min 0 and max 10
        /// give "0.##########". When min is at least max, no '#' is appended.
        /// </summary>
        public virtual string PriceFormatSpecifier(double price, int maxDecimals, bool bOverride)
        {
            StringBuilder buf = new StringBuilder("0");

            int minDecimals = MinDecimalPlaces(price, bOverride),
                decimals = minDecimals;

            if (decimals > 0)
            {
                buf.Append(".");
                if (decimals > 0)
                    buf.Append('0', decimals);
            }

            decimals = maxDecimals - minDecimals;
            if (decimals > 0)
            {
                if (minDecimals == 0)
                    buf.Append(".");

                buf.Append('#', decimals);
            }

            return buf.ToString();
        }

        protected virtual string FormatPriceAsString(double price, bool bOverride)
        {
            return price.ToString(PriceFormatSpecifier(price, 10, bOverride));
        }

        private static readonly ILogger _logger = new CALRIRIX.GeneralFunctionLibrary.Logger.Logger(typeof(InstrumentDefinitionClass));
        public static int AveragePriceDecimals = 4;
    }
}
