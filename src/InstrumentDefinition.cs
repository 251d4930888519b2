using CALRIRIX.Business.ScaleFactor;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using CALRIRIX.GeneralFunctionLibrary.Strings;
using CALRIRIX.Business.OrderManager;
using CALRIRIX.Business.SORLookupService;
using CALRIRIX.Business.TickMatricies.Core;
using CALRIRIX.Business.TradeBook.DataModel;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace CALRIRIX.Business
{
	/// <summary>
	/// Base for all instrument kinds. Reference data lives in a tag-to-string map filled from feed
	/// messages or definition files; most properties are views over that map, and subclasses
	/// override the virtual members for kind-specific behaviour.
	/// </summary>
	public abstract class InstrumentDefinition : IFixObject, IL2Object
	{
		public static int AveragePriceDecimals = 4;

		protected readonly InstrumentDefinitionUpdate _update;
		private readonly Dictionary<FixTag, string> _values;
		private readonly string _strSymbol = string.Empty;
		/// <summary>
		/// Record separator character that divides tags and values in the flat definition string
		/// read by Process(string, string) and written by GetTags.
		/// </summary>
		private readonly char _tagDivider = (char)30;
		private Currency _currency;
		protected ExchangeSegment _exchangeSegment;

		protected string _HybridSymbol = string.Empty;
		protected string _HybridSymbolSfx = string.Empty;
		protected bool _generateHybridRequired;
		private string _tickMatrixName = string.Empty;
		private static readonly Logger _logger = new Logger(typeof(InstrumentDefinition));
		private readonly object _updateEventPadlock = new object();
		private EventHandler<EventArgs<IUpdate>> _updateEventDlg;
		/// <summary>
		/// Handlers are held weakly, so subscribers that are collected drop out without
		/// unsubscribing; dead entries are pruned when a new handler is added.
		/// </summary>
		private readonly LinkedList<WeakReference> _scalingFactorChangedInvocationList = new LinkedList<WeakReference>();
		/// <summary>
		/// Keeps each handler delegate alive for as long as its target object lives; static
		/// handlers are kept for the lifetime of this instrument.
		/// </summary>
		private readonly ConditionalWeakTable<object, List<Delegate>> _scalingFactorHandlerOwners = new ConditionalWeakTable<object, List<Delegate>>();

		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="strSymbol"></param>
		protected InstrumentDefinition(string strSymbol)
		{
			_strSymbol = strSymbol;
			_values = new Dictionary<FixTag, string>();
			_update = new InstrumentDefinitionUpdate(this);
		}
		#endregion //Constructor

		#region Instrument Properties
		public virtual string DisplaySymbol
		{
			get
			{
				return _strSymbol;
			}
		}

		#region RICCode
		/// <summary>
		/// The RIC code of the instrument...
		/// </summary>
		public string RICCode
		{
			get
			{
				return GetField(FixTag.L2_REUTERS_INSTRUMENT_CODE);
			}
		}
		#endregion //RICCode

		#region MtfTicker

		/// <summary>
		/// The MTF ticker from Brightpool
		/// </summary>
		public string MTFTicker
		{
			get
			{
				return GetField(FixTag.L2_EXTERNAL_SYMBOL);
			}
		}

		#endregion MtfTicker

		#region Symbol
		/// <summary>
		/// The API_Symbol of the instrument...
		/// </summary>
		public virtual string Symbol
		{
			get
			{
				return _strSymbol;
			}
		}
		#endregion

		#region SymbolSfx
		/// <summary>
		/// The Symbol Suffix that is used in the server cache...
		/// </summary>
		public virtual string SymbolSfx
		{
			get
			{
				return GetField(FixTag.SYMBOL_SUFFIX);
			}
		}
		#endregion //SymbolSfx

		#region HasKeyInvestorsInformationDocument

		/// <summary>
		/// Gets wether this instrument has a Key investors information dcoument ...
		/// </summary>
		public string HasKeyInvestorsInformationDocument
		{
			get
			{
				return GetField(FixTag.L2_IS_THIS_INN_T25);
			}
		}

		#endregion //HasKeyInvestorsInformationDocument

		#region ShortName

		public virtual string ShortName
		{
			get { return Name; }
		}

		#endregion //ShortName

		#region Type
		/// <summary>
		/// The instrument type of the object /see InstrumentDefinitionType
		/// </summary>
		public virtual InstrumentDefinitionType Type
		{
			get
			{
				return InstrumentDefinitionType.Unknown;
			}
		}
		#endregion

		#region InstrumentType
		public string InstrumentType
		{
			get
			{
				string strValue = GetField(FixTag.L2_INSTR_GROUP);
				return strValue;
			}
		}
		#endregion //InstrumentType

		#region CanView
		/// <summary>
		/// Gets whether or not the instrument can be viewed
		/// </summary>
		public bool CanView
		{
			get
			{
				if (Exchange == null)
				{
					return true;
				}
				return Exchange.VisibleInstruments;
			}
		}
		#endregion //CanView

		#region ShortSellAllowed

		#region ShortSellEnabled
		/// <summary>
		/// Gets whether or not short selling is permitted on the instrument
		/// </summary>
		public bool ShortSellEnabled
		{
			get
			{
				var exchange = Exchange;
				return exchange == null ? false : exchange.ShortSellEnabled;
			}
		}
		#endregion //ShortSellEnabled
		#endregion //ShortSellAllowed

		#region ISIN
		/// <summary>
		/// The ISIN of the Instrument
		/// </summary>
		public string Isin
		{
			get
			{
				return GetField(FixTag.SECURITY_ID);
			}
		}

		#endregion

		#region DisplayIsin

		/// <summary>
		/// The ISIN for display purposes of the Instrument
		/// </summary>
		public virtual string DisplayIsin
		{
			get { return Isin; }
		}

		#endregion //DisplayIsin

		#region Currency

		
		/// <summary>
		/// The currency of the instrument..
		/// </summary>
		public virtual Currency Currency
		{
			get
			{
				return _currency;
			}
			protected set
			{
				_currency = value;
			}
		}

		#endregion //Currency

		#region PartyBaseCurrency

		public string BaseCurrency
		{
			get
			{
				string strValue = GetField(FixTag.L2_BASE_CURRENCY);

				if (string.IsNullOrEmpty(strValue) && Currency != null)
				{
					strValue = Currency.Prefix;
				}

				return strValue;
			}
		}

		#endregion //PartyCountry

		#region PartyCountry

		public virtual string Country
		{
			get
			{
				return GetField(FixTag.COUNTRY);
			}
		}

		#endregion //PartyCountry

		#region nVersion
		/// <summary>
		/// The nVersion of the server object ... used to tell if the instrument must be unshelved
		/// </summary>
		public Int64 nVersion
		{
			get
			{
				Int64 _nVersion;
				try
				{
					// Any parse failure, including a missing tag, gives version 0.
					_nVersion = Convert.ToInt64(GetField(FixTag.L2_VERSION_NUMBER));
				}
				catch (ArgumentNullException e)
				{
					Console.WriteLine(e.Message);
					_nVersion = 0;
				}
				catch (InvalidCastException e)
				{
					Console.WriteLine(e.Message);
					_nVersion = 0;
				}
				catch (Exception e)
				{
					Console.WriteLine(e.Message);
					_nVersion = 0;
				}
				return _nVersion;
			}
		}
		#endregion


		/// <summary>
		/// The tick matrix of the instrument..
		/// </summary>
		public virtual ITickMatrix TickMatrix
		{
			get
			{
				return TickMatrixFactory.GetGeneralMatrix(SymbolSfx, TickMatrixName, Currency);
			}
		}


		/// <summary>
		/// The name of the instrument
		/// </summary>
		public virtual string Name
		{
			get
			{
				return GetField(FixTag.SECURITY_DESC);
			}
		}

        public string SecurityDescription
        {
            get
            {
                const string errorValue = "";
                try
                {
                    return Convert.ToString(GetField(FixTag.SECURITY_DESC));
                }
                catch (Exception ex)
                {
                    _logger.Error(ex);
                }

                return errorValue;
            }
        }

		#region TickDenominator
		/// <summary>
		/// The Tick Denominator...
		/// </summary>
		public string TickDenominator
		{
			get
			{
				string strValue = "0";
				try
				{
					strValue = GetField(FixTag.L2_TICK_PRICE_DENOMINATOR);
					
					// The value is normalised through double into decimal; on a parse failure the
					// raw field is returned, and on a null field the initial "0" is returned only
					// if GetField itself throws.
					var result = ((decimal)(double.Parse(strValue)));

					return result.ToString();
				}
				catch (Exception ex)
				{
					_logger.Error(ex);
				}
				return strValue;
			}
		}
		#endregion
		
		#region SiteType

		public string SiteType
		{
			get { return GetField(FixTag.L2_SECURITY_TYPE); }
		}

		#endregion

		#region IsBetting

		public bool IsBetting
		{
			get {
				var securityType = GetField(FixTag.L2_SECURITY_TYPE);
				if (!String.IsNullOrEmpty(securityType))
					{ return securityType.Contains("B+"); }
				return false; }
		}

		#endregion //IsBetting

		#region IsPhysical
		/// <summary>
		/// Returns true if this is a physical or flexible cfd product
		/// </summary>
		public bool IsPhysical
		{
			get
			{
				var securityType = GetField(FixTag.L2_SECURITY_TYPE);
				if (!String.IsNullOrEmpty(securityType))
					return securityType.Contains("P+");
				return false;
			}
		}
		#endregion //IsPhysical

		#region IsCFD
		public bool IsCFD
		{
			get {
				var securityType = GetField(FixTag.L2_SECURITY_TYPE);
				if (!String.IsNullOrEmpty(securityType))
					return securityType.Contains("C+") 
						|| securityType.Contains("M+"); // M+ = CFD+MarginFX
				return false; }
		}
		#endregion //IsCFD

		#region IsTest
		public static bool IsTest(InstrumentDefinition instrument)
		{
			return instrument != null
				&& !String.IsNullOrEmpty(instrument.SymbolSfx)
				&& instrument.SymbolSfx.Contains("TST");
		}

		#endregion //IsTest

		#region HasEMS
		public bool HasEMS
		{
			get { return EMS == null ? false : EMS.Length > 0; }
		}
		#endregion

		#region EMS
		public string EMS
		{
			get { return GetField(FixTag.L2_EMS); }
		}
		#endregion

		#region GetEmsPercentage
		public virtual double GetEmsPercentage()
		{
			return 100d;
		}
		#endregion //GetEmsPercentage

		public InstrumentDefinition GetPrimaryInstrument()
		{
			// When the instrument has no SOR value, its own symbol is used as the lookup key for
			// the parent.
			var sorValue = SOR_Value ?? Symbol;
			var parentSymbol = SORLookup.Instance.GetParent(sorValue);
			var parentInstr = SORLookup.SymbolObjectToParentInstrument(parentSymbol);
			return parentInstr;
		}

		#region IDSource

		/// <summary>
		/// Security ID Source
		/// </summary>
		/// <returns>string</returns>
		public string IDSource
		{
			get
			{
				string strValue;
				if (!TryGetField(FixTag.SECURITY_ID_SOURCE, out strValue))
					strValue = "4";

				return strValue;
			}
		}
		#endregion //IDSource

		#region SecurityType

		/// <summary>
		/// Security Type
		/// </summary>
		/// <returns>string</returns>
		public string SecurityType
		{
			get
			{
				string strValue;
				if (!TryGetField(FixTag.SECURITY_TYPE, out strValue))
					strValue = string.Empty;

				return strValue;
			}
		}
		#endregion //SecurityType

		#region SecurityExchange

		/// <summary>
		/// Security Exchange
		/// </summary>
		/// <returns>string</returns>
		public string SecurityExchange
		{
			get
			{
				string strValue;
				if (!TryGetField(FixTag.SECURITY_EXCHANGE, out strValue))
					strValue = string.Empty;

				return strValue;
			}
		}
		#endregion //SecurityExchange

		#region StrategyDescription

		/// <summary>
		/// Strategy Description
		/// </summary>
		/// <returns>string</returns>
		public string StrategyDescription
		{
			get
			{
				string strValue;
				if (!TryGetField(FixTag.L2_STRATEGY_NAME, out strValue))
					strValue = string.Empty;

				return strValue;
			}
		}
		#endregion //SecurityExchange


		#region Exchange

		public ExchangeDefinition Exchange
		{
			get
			{
				if (_exchangeSegment != null)
				{
					return _exchangeSegment.Exchange;
				}
				return null;
			}
		}

		#endregion //Exchange

		#region AltInstrument
		
		public InstrumentDefinition AltInstrument
		{
			get
			{
				return InstrumentDefinitionService.Instance.SearchForAltInstrument(Symbol);
			}
		}

		#endregion //AltInstrument

		#region SizeUnitType

		public virtual SizeUnitType SizeUnitType
		{
			get
			{
				return SizeUnitType.Shares;
			}
		}
		#endregion SizeUnitType

		#region Hybrid
		/// <summary>
		/// Returns true if this instrument is the hybrid of one of the other available exchange feeds
		/// </summary>
		public bool Hybrid
		{
			// False when no suffix has been received.
			get { var sfx = SymbolSfx; return sfx != null && sfx.ToUpper().EndsWith(ExchangeDefinition.HybridExchangeSuffix); }
		}

		#endregion //Hybrid

		#region SOR_Value
		public string SOR_Value
		{
			get
			{
				return GetField(FixTag.L2_SOR);
			}
		}
		#endregion SOR_Value

		#region HybridSymbol
		/// <summary>
		/// HybridSymbol
		/// </summary>
		public virtual string HybridSymbol
		{
			get
			{
				return _HybridSymbol;
			}
		}
		#endregion

		#region HybridSymbolSfx
		public virtual string HybridSymbolSfx
		{
			get
			{
				return _HybridSymbolSfx;
			}
		}
		#endregion

		#region TickMatrixName
		public string TickMatrixName
		{
			get
			{
				return _tickMatrixName;
			}
			set
			{
				_tickMatrixName = value;
			}
		}

		#endregion
		#endregion

		#region Methods
		/// <summary>
		/// Returns a string used as a unique key for this instrument (used in caching)
		/// </summary>
		/// <returns></returns>
		public string GetPrimaryKey()
		{
			return Symbol;
		}


		/// <summary>
		/// Processes the updated data and determines if anything changed
		/// </summary>
		/// <param name="message"></param>
		/// <returns></returns>
		public IUpdate Process(FixMessage message)
		{
			//loop through the tags and set the values
			foreach (KeyValuePair<FixTag, FixEntry> updatedTag in message.Entries)
			{
				ProcessTag(updatedTag.Key, updatedTag.Value.Value);//set our new instrument value
			}

			// Reset the flag before generating so a later message that carries no symbol or suffix
			// change does not redo the work.
			if (_generateHybridRequired)
			{
				_generateHybridRequired = false;
				GenerateHybridLinks();
			}

			// The pending update is cloned and then cleared, so each change is reported once;
			// listeners receive the clone, never the live collection that the next message will
			// refill.
			if (_update.Count > 0)
			{
				IUpdate ret = _update.Clone();
				_update.Clear();

				EventHandler<EventArgs<IUpdate>> updateEventDlg;
				// Copy the delegate under the same lock that add and remove use, so the fire below
				// sees a consistent invocation list without holding the lock.
				lock (_updateEventPadlock)
				{
					updateEventDlg = _updateEventDlg;
				}
				EventHelper.FireEventAsync(updateEventDlg, ret);

				return ret;
			}

			return null;
		}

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
		/// Returns the key defining this instrument
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return GetPrimaryKey();
		}


		/// <summary>
		/// Gets a value from the dictionary that is used to hold the building blocks for the object... 
		/// We can extend this by using mid level names in this object to provide easy to understand interfaces...
		/// </summary>
		/// <param name="tag"></param>
		/// <returns></returns>
		public virtual string GetField(FixTag tag)
		{
			string strValue;
			lock (_values)
			{
				_values.TryGetValue(tag, out strValue);
				return strValue;
			}
		}

		#region IsMTFTicket
		/// <summary>
		/// This is a static method to determine whether an instrument is a MTF Ticket
		/// </summary>
		/// <param name="symbolSFX"></param>
		/// <returns></returns>
		public static bool IsBrightPoolExchange(string symbolSFX)
		{
			return !String.IsNullOrEmpty(symbolSFX) && symbolSFX.Equals("MTF_FEEDS", StringComparison.OrdinalIgnoreCase);
		}
		#endregion //IsMTFTicket

		#region On Scaling Factor Changed Event
		/// <summary>
		/// Event fired when the scaling factor for this instrument changes
		/// </summary>
		public event EventHandler<ScalingFactorUpdatedEventArgs> ScalingFactorChanged
		{
			add
			{
				// A handler equal to one already registered is ignored, so each delegate is held
				// at most once. The scan also removes entries whose target has been collected.
				if (value == null)
					return;

				lock (_scalingFactorChangedInvocationList)
				{
					var node = _scalingFactorChangedInvocationList.First;
					while (node != null)
					{
						var target = node.Value.Target as EventHandler<ScalingFactorUpdatedEventArgs>;
						if (target == null)
						{
							var nextNode = node.Next;
							_scalingFactorChangedInvocationList.Remove(node);
							node = nextNode;
							continue;
						}

						if (target == value)
							return;

						node = node.Next;
					}

					_scalingFactorHandlerOwners.GetOrCreateValue(value.Target ?? _scalingFactorChangedInvocationList).Add(value);
					_scalingFactorChangedInvocationList.AddLast(new WeakReference(value));
				}
			}
			remove
			{
				if (value == null)
					return;

				lock (_scalingFactorChangedInvocationList)
				{
					var node = _scalingFactorChangedInvocationList.First;
					while (node != null)
					{
						var target = node.Value.Target as EventHandler<ScalingFactorUpdatedEventArgs>;
						if (target == value)
						{
							_scalingFactorChangedInvocationList.Remove(node);
							List<Delegate> kept;
							if (_scalingFactorHandlerOwners.TryGetValue(value.Target ?? _scalingFactorChangedInvocationList, out kept))
								kept.Remove(value);
							return;
						}

						node = node.Next;
					}
				}
			}
		}

		private void FireScalingFactorChanged(double scalingFactor)
		{
			lock (_scalingFactorChangedInvocationList)
			{
				// Handlers run synchronously while the list lock is held; a handler that
				// subscribes or unsubscribes from another thread will wait until firing finishes.
				foreach (var weakRef in _scalingFactorChangedInvocationList)
				{
					var handler = weakRef.Target as EventHandler<ScalingFactorUpdatedEventArgs>;
					if (handler != null)
					{
						handler(this, new ScalingFactorUpdatedEventArgs(Symbol, scalingFactor));
					}
				}
			}
		}

		#endregion //On Scaling Factor Changed Event

		private void ProcessScalingFactorTag(string oldScalingFactor, string newScalingFactor)
		{
			double oldFactor;
			double newFactor;
			// Fires only when both the stored and the new value parse and differ; the first value
			// received, or an unparsable one, raises no event.
			if (double.TryParse(oldScalingFactor, out oldFactor) && double.TryParse(newScalingFactor, out newFactor))
			{
				if (Math.Abs(oldFactor - newFactor) >= double.Epsilon)
				{
					FireScalingFactorChanged(newFactor);
				}
			}
		}

		private bool TryGetField(FixTag tag, out string value)
		{
			lock (_values)
			{
				return _values.TryGetValue(tag, out value);
			}
		}


		#region ScaleFactorFromFeed

		public virtual decimal ScaleFactorFromFeed
		{
			get
			{
				string value;
				bool found;
				lock (_values)
				{
					found = _values.TryGetValue(FixTag.PRICE_IMPROVEMENT, out value);
				}

				// 1 when no factor has been received; a factor that fails to parse gives 0, since
				// TryParse resets the result.
				var result = 1.0M; // default
				if (found)
				{
					if (!decimal.TryParse(value, out result))
					{
						_logger.Error(
							"Scaling factor '{0}' could not be parsed.", value);
					}
				}
				return result;
			}
		}

		#endregion //ScaleFactorFromFeed

		/// <summary>
		/// Sets a value in the internal list...
		/// </summary>
		/// <param name="tag"></param>
		/// <param name="strValue"></param>
		/// <returns></returns>
		protected bool SetField(FixTag tag, string strValue)
		{
			try
			{
				// The change check must read the old value before the map is overwritten below.
				if (tag == FixTag.PRICE_IMPROVEMENT)
				{
					ProcessScalingFactorTag(GetField(FixTag.PRICE_IMPROVEMENT), strValue);
				}

				lock (_values)
				{
					// Rules: an empty string removes an existing tag, an empty string for an
					// absent tag is ignored, and an equal value is no change. Only a real change
					// returns true, which is what puts the tag into the pending update. A null
					// value throws on Length and is logged, returning false.
					if (_values.ContainsKey(tag))
					{
						if (strValue.Length > 0)
						{
							if (strValue != _values[tag])
							{
								_values[tag] = strValue;
								return true;
							}
						}
						else
						{
							_values.Remove(tag);
							return true;
						}
					}
					else
					{
						if (strValue.Length > 0)
						{
							_values[tag] = strValue;
							return true;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Log(LogLevel.Error, "Error in SetField", ex);
			}
			return false;
		}
		/// <summary>
		/// Here is where the local tag/ data gets updated from another source ...
		/// </summary>
		/// <param name="tag"></param>
		/// <param name="strValue"></param>
		protected virtual bool ProcessTag(string tag, string strValue)
		{
			//Now we will get the data in as FixTag Values so we can reference them easier later...
			FixTag usTag;

			switch (tag)
			{
				case "MsgType":
				case "TargetCompID":
				case "TargetSubID":
					break;

				case "Symbol":
					_generateHybridRequired = true;
					break;

				case "SymbolSfx":
					if (SetField(FixTag.SYMBOL_SUFFIX, strValue))
					{
						UpdateSegment();
						_update.Add(FixTag.SYMBOL_SUFFIX);
						_update.Add(FixTag.SYMBOL);
						_generateHybridRequired = true;
					}
					break;

				case "Currency":
					if (SetField(FixTag.CURRENCY, strValue))
					{
						_update.Add(FixTag.CURRENCY);

						try
						{
							_currency = CurrencyMappingFactory.Instance.GetCurrency(strValue);				
						}
						catch (Exception ex)
						{
							Logger.Log(LogLevel.Error, "Problem Assigning Currency", ex);
						}
					}
					break;

				case "L2_VersionNumber":
					UpdateVersionNumber(ref strValue);
					break;

				case "L2_Deleted":
					if (strValue == FixValues.Misc.Y)
					{
						if (SetField(FixTag.L2_OBJECT_STATUS, strValue))
						{
							_update.Add(FixTag.L2_OBJECT_STATUS);
							_update.MakeFinalObject();
						}
					}
					break;

				case "SOR_Flag":
					if (SetField(FixTag.L2_SOR, strValue))
					{
						_update.Add(FixTag.L2_SOR);
					}

					break;

				default:
					// Tag names not seen before are resolved by enum name or, failing that, as a
					// numeric tag, then cached so later messages skip the parse. If both fail,
					// usTag stays at its default and the tag is dropped unless that default is a
					// real tag.
					if (!StringToFixLookupTable.Instance.TryGetValueSafe(tag, out usTag))
					{
						try
						{
							if (Enum.IsDefined(typeof(FixTag), tag))
							{
								usTag = (FixTag)Enum.Parse(typeof(FixTag), tag, false);
							}
							else
							{
								usTag = (FixTag)Convert.ToInt32(tag);
							}

							StringToFixLookupTable.Instance.AddSafe(tag, usTag);
						}
						catch (Exception ex)
						{
							_logger.Error(ex);
						}
					}

					//If we implement the tag, then we will handle it in a specilaized way...
					if (usTag != FixTag.NULL)
					{
						if (SetField(usTag, strValue))
						{
							_update.Add(usTag);
						}
					}
					break;
			}
			return true;
		}

		protected virtual bool ProcessTag(FixTag tag, string strValue)
		{
			switch (tag)
			{
				case FixTag.SYMBOL_SUFFIX:
					if (SetField(tag, strValue))
					{
						UpdateSegment();
						_update.Add(tag);
						_update.Add(FixTag.SYMBOL);
						_generateHybridRequired = true;
					}
					break;

				case FixTag.CURRENCY:
					if (SetField(tag, strValue))
					{
						_update.Add(tag);

						try
						{
							_currency = CurrencyMappingFactory.Instance.GetCurrency(strValue);
						}
						catch (Exception ex)
						{
							Logger.Log(LogLevel.Error, "Problem Assigning Currency", ex);
						}
					}
					break;

				// The exchange version is updated before the tag is stored, so GetTags, which
				// reads the version from the exchange, sees the new value.
				case FixTag.L2_VERSION_NUMBER:
					UpdateVersionNumber(ref strValue);
					if (SetField(tag, strValue)) _update.Add(tag);
					break;

				// Unlike the string-keyed path, the status value is not stored here; only the
				// final-object marking is queued.
				case FixTag.L2_OBJECT_STATUS:
					if (strValue == FixValues.Misc.Y)
					{
						_update.Add(tag);
						_update.MakeFinalObject();
					}
					break;

				case FixTag.L2_SOR:
					if (SetField(tag, strValue))
						_update.Add(tag);
					break;

				// The segment is looked up again after a tick matrix change as well as after a
				// suffix change.
				case FixTag.L2_TICK_MATRIX:
					if (SetField(tag, strValue))
					{
						UpdateSegment();
						_update.Add(tag);
						TickMatrixName = strValue;
					}
					break;

				//Messge type... who cares, right?
				case FixTag.MSG_TYPE:
				case FixTag.TARGET_COMP_ID:
				case FixTag.TARGET_SUBID:
					break;

				case FixTag.SYMBOL:
					_generateHybridRequired = true;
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

		/// <summary>
		/// Lookup order: the cached segment table first, then the exchange service, which is asked
		/// only when that service instance exists. If neither finds the suffix, the segment stays
		/// null, and Exchange, CanView and ShortSellEnabled fall back to their defaults.
		/// </summary>
		private void UpdateSegment()
		{
			_exchangeSegment = null;
			SegmentLookup.Instance.TryGetValueSafe(SymbolSfx, out _exchangeSegment);

			if (_exchangeSegment == null)
			{
				var instance = ExchangeDefinitionService.Instance(false);
				if (instance != null)
				{
					_exchangeSegment = instance.GetSegment(SymbolSfx);
				}
			}
		}

		#region GenerateHybridLinks
		void GenerateHybridLinks()
		{
			GenerateHybridSymbol();
			GenerateHybridSymbolSfx();
		}

		/// <summary>
		/// Fixes a hybrid symbol to the right format
		/// </summary>
		protected virtual void GenerateHybridSymbol()
		{
			GenerateHybridSymbol(Symbol);
		}


		/// <summary>
		/// Example: symbol "ABC.L" with a SOR value and a non-hybrid suffix gives "ABCl.ALL", with
		/// the part after the last dot lowercased and the dot dropped. A symbol with no dot, or
		/// with a leading dot only, is kept as it is.
		/// </summary>
		protected void GenerateHybridSymbol(string fromSymbol)
		{
			//If we are a hybrid, there is no need to do anything...
			if (String.IsNullOrEmpty(fromSymbol) ||
				Hybrid ||
				String.IsNullOrEmpty(SOR_Value))
			{
				_HybridSymbol = (Symbol);
			}
			else
			{
				//See if we need to just add .ALL onto the core symbol, or from point
				var index = fromSymbol.LastIndexOf(".");
				if (index > 0 && index < fromSymbol.Length)//make sure we are not looking at an ALL and a last index
				{
					var core = fromSymbol.Substring(0, index);
					var isinorspillway = fromSymbol.Substring(index + 1);
					_HybridSymbol = string.Format("{0}{1}.ALL", core, isinorspillway.ToLower());
				}
				else _HybridSymbol = (Symbol);
			}
		}

		/// <summary>
		/// Fixes a hybrid symbol sfx to the right symbol sfx
		/// </summary>
		protected virtual void GenerateHybridSymbolSfx()
		{
			//For efficiency..
			if (Hybrid || String.IsNullOrEmpty(SOR_Value) || SymbolSfx == null)
			{
				_HybridSymbolSfx = SymbolSfx;
			}
			else
				_HybridSymbolSfx = (SymbolSfx.ToUpper() + ".ALL");
		}
		#endregion //GenerateHybridLinks

		/// <summary>
		/// This overload is used for when you are not dealing with fix messages, 
		/// and instead just parsing the stupid definition files
		/// Feel Free to try and factor the two together
		/// </summary>
		/// <param name="instrumentName"></param>
		/// <param name="instrumentFields"></param>
		/// <returns></returns>
		public IUpdate Process(string instrumentName, string instrumentFields)
		{
			var splitFields = instrumentFields.Split(_tagDivider);
			int i = 0; int max = splitFields.Length;
			while (i < max)
			{
				// Serialized form alternates numeric tag and value, so entries are read two at a
				// time; an odd field count makes splitFields[i + 1] run past the end and throw.
				var usTag = (FixTag)uint.Parse(splitFields[i]);
				ProcessTag(usTag, splitFields[i + 1]);
				i += 2;
			}

			// Symbol is processed after the fields so the hybrid links are regenerated even when
			// the field list carries no symbol; SYMBOL itself is never stored in the value map.
			ProcessTag(FixTag.SYMBOL, instrumentName);//seed the symbol for instruments like indicategs

			// Hybrid links are built once per message, after all tags, because they depend on
			// Symbol, SymbolSfx and SOR_Value, which may arrive in any order within the message.
			if (_generateHybridRequired)
			{
				_generateHybridRequired = false;
				GenerateHybridLinks();
			}


			if (_update.Count > 0)
			{
				var ret = _update.Clone();
				_update.Clear();

				EventHandler<EventArgs<IUpdate>> updateEventDlg;
				lock (_updateEventPadlock)
				{
					updateEventDlg = _updateEventDlg;
				}
				EventHelper.FireEventAsync(updateEventDlg, ret);
				return ret;
			}

			return null;
		}

		/// <summary>
		/// Sometimes the feeds come in a factor off...
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public virtual double ConvertPriceToDecimal(double value)
		{
			return value;
		}

		/// <summary>
		/// This is our primary format
		/// </summary>
		/// <param name="price"></param>
		/// <returns></returns>
		public string FormatPriceAsString(double price)
		{
			if (double.IsNaN(price)) return "-";

			return FormatPriceAsString(price, false);
		}

		/// <summary>
		/// Forms the price for display in cart...
		/// </summary>
		/// <param name="Price"></param>
		/// <param name="bOverride"></param>
		/// <returns></returns>
		public string FormatPriceAsStringNoScaling(double Price, bool bOverride)
		{
			string strSpecifier = PriceFormatSpecifier(Price, 10, bOverride);
			return Price.ToString(strSpecifier);
		}

		/// <summary>
		/// Gets the format specifier for the specified price
		/// </summary>
		/// <param name="price"></param>
		/// <param name="maxDecimals"></param>
		/// <returns></returns>
		public string PriceFormatSpecifier(double price, int maxDecimals)
		{
			return PriceFormatSpecifier(price, maxDecimals, false);
		}

		/// <summary>
		/// Gets the format specifier for the specified price
		/// </summary>
		/// <param name="price"></param>
		/// <param name="maxDecimals"></param>
		/// <returns></returns>
		public virtual string PriceFormatSpecifier(double price, int maxDecimals, bool bOverride)
		{
			// Builds a .NET custom format string: one zero per decimal the tick matrix requires,
			// then '#' up to maxDecimals. Example: min 2 and max 10 give "0.00########". Min 0
			// gives "0.##########".
			var strSpecifier = new System.Text.StringBuilder("0");

			var strMinDecimalPlaces = MinDecimalPlaces(price, bOverride); //at least this many decimals
			var dataLen = strMinDecimalPlaces;

			if (dataLen > 0)
			{
				strSpecifier.Append(".");
				if (dataLen > 0)
				{
					strSpecifier.Append('0', dataLen);
				}
			}

			dataLen = maxDecimals - strMinDecimalPlaces;

			if (dataLen > 0)
			{
				if (strMinDecimalPlaces == 0) strSpecifier.Append(".");
				strSpecifier.Append('#', dataLen);
			}

			return strSpecifier.ToString();
		}

		protected virtual string FormatPriceAsString(double price, bool bOverride)
		{
			return price.ToString(PriceFormatSpecifier(price, 10, bOverride));
		}

		public virtual IVolumeFormatter CreateVolumeFormatter()
		{
			return new VolumeFormatter(this);
		}

		/// <summary>
		/// Returns max decimal places
		/// 
		/// </summary>
		/// <returns></returns>
		public virtual int DecimalPlaces(double price)
		{
			// With no tick matrix the decimals come from the price itself, capped at 10; an
			// exception yields 0.
			int rVal = 0;//basically.. do nothing
			try
			{
				ITickMatrix matrix = TickMatrix;//the r-value

				if (matrix == null)
				{
					return CurDecimalPlaces(price, 10);
				}

				rVal = matrix.DecimalPlaces((decimal)(double)price);//get the r-value by running the algorithm
				
			}
			catch (Exception ex)
			{
				Logger.LogError(ex.Message, ex);
			}
			return rVal;
		}


		/// <summary>
		/// Gets the minimum decimal places that should be displayed
		/// </summary>
		/// <param name="price"></param>
		/// <returns></returns>
		protected virtual int MinDecimalPlaces(double price, bool bOverride)
		{
			try
			{
				ITickMatrix matrix = TickMatrix;//the r-value
				if (matrix == null)
				{
					return 0;
				}

				// NaN and infinity cannot be converted to decimal, so they are handled before the
				// conversion.
				if (double.IsNaN(price) || double.IsInfinity(price))
				{
					return 0;
				}

				decimal dPrice = Convert.ToDecimal(price);

				return matrix.DecimalPlaces(dPrice);
			}
			catch (OverflowException ex)
			{
				Logger.LogError("Failed to convert double to decimal.", ex);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex.Message, ex);
			}

			return 0;
		}

		/// <summary>
		/// Counts decimals by multiplying by ten until the value is whole. Example: 1.25 gives 2. A
		/// price that changes when rounded to max places returns max at once.
		/// </summary>
		private int CurDecimalPlaces(double price, int max)
		{
			double rounded = Math.Round(price, max);

			if (Math.Abs(rounded - price) > double.Epsilon)
				return max; //not a "nice looking number pass it back"

			int redPlacesMet = 0; //out and up the loop		    
			while (redPlacesMet < max && rounded != Math.Floor(rounded))//full
			{
				rounded = rounded * 10; //shif the decimal up
				redPlacesMet++;
			}
			return redPlacesMet;
		}

		
		#region GetFactoryKey
		
		internal string GetFactoryKey()
		{
			// Every concrete subclass must declare a public static FactoryKey property; otherwise
			// GetProperty returns null and this throws.
			return GetType().GetProperty("FactoryKey").GetGetMethod().Invoke(null, null) as string;	//invoke the static method "factorykey" at runtime
		}
		
		#endregion //GetFactoryKey
		#endregion //Methods
		#region ISerialze

		#region GetTags
		/// <summary>
		/// Returns the serialized tags for this instrument
		/// </summary>
		/// <returns></returns>
		public string GetTags()
		{
			// The map is read here under its lock, like every other access.
			System.Text.StringBuilder _strTags = new System.Text.StringBuilder();
			//struct the tags and print them...
			lock (_values)
			{
				foreach (KeyValuePair<FixTag, string> entry in _values)
				{
					bool bNotEmpty = !String.IsNullOrEmpty(entry.Value);
					if (bNotEmpty)
					{
						uint iKey = (uint)entry.Key;

						_strTags.Append(iKey);
						_strTags.Append(_tagDivider);

						_strTags.Append(entry.Value);
						_strTags.Append(_tagDivider);
					}
				}
			}
			//we need to send the nVersion as well...
			_strTags.Append((Int32)FixTag.L2_VERSION_NUMBER);
			_strTags.Append(_tagDivider);
			_strTags.Append(GetVersionNumber());
			return _strTags.ToString();
		}
		#endregion //GetTags
		#endregion //ISerializable

		private void UpdateVersionNumber(ref string strValue)
		{
			var exchange = Exchange;
			if (exchange != null)
			{
				exchange.UpdateVersionNumber(strValue);

			}
		}
		
		private string GetVersionNumber()
		{
			var exchange = Exchange;
			if (exchange != null)
			{
				return exchange.VersionNumber.ToString();
			}
			return "0";
		}

		#region IFixObject
		#region PopulateOrder
		public virtual void PopulateOrder(ref FixMessage order)
		{
			order.Set(FixTag.SYMBOL, Symbol);
			order.Set(FixTag.SYMBOL_SUFFIX, SymbolSfx);
			order.Set(FixTag.SECURITY_ID, Isin);
			order.Set(FixTag.CURRENCY, GetField(FixTag.CURRENCY));
			order.Set(FixTag.SECURITY_EXCHANGE, GetField(FixTag.SECURITY_EXCHANGE));
			order.Set(FixTag.SECURITY_TYPE, GetField(FixTag.SECURITY_TYPE));
			order.Set(FixTag.SECURITY_ID_SOURCE, IDSource);
		}
		#endregion PopulateOrder
		#endregion IFixObject

		public static string GetDisplaySymbolFromInstrument(InstrumentDefinition instrument)
		{
			if (instrument != null)
			{
				return instrument.SOR_Value != null ? instrument.SOR_Value : instrument.Symbol;
			}

			return string.Empty;
		}

		#region CalculateEstimatedCRPLevel

		public virtual double CalculateEstimatedCRPLevel(
			double selectedPrice,
			double selectedDistance,
			double crp,
			Direction direction,
			PriceThresholds thresholds)
		{
			return selectedPrice;
		}

		#endregion CalculateEstimatedCRPLevel

		#region LRPremiumFactor

		public double? LRPremiumFactor
		{
			get
			{
				var value = GetField(FixTag.LIMITED_PREMIUM_FACTOR);
				return StringToDouble(value);
			}
			set
			{
				// A null value stores an empty string, which removes the field, so the getter then
				// returns null. The change event fires even when nothing changed.
				SetField(FixTag.LIMITED_PREMIUM_FACTOR, value.ToString());
				OnLimitedRiskPremiumFactorChanged();
			}
		}

		#endregion LRPremiumFactor

		#region LRPremiumFactorUnit

		public LimitedRiskPremiumFactorUnit LRPremiumFactorUnit
		{
			get
			{
				var value = GetField(FixTag.LIMITED_PREMIUM_FACTOR_UNIT);
				var unit = StringToLRPremiumFactorUnit(value);
				return unit;
			}
			set
			{
				SetField(FixTag.LIMITED_PREMIUM_FACTOR_UNIT, value.ToString());
			}
		}

		#endregion LRPremiumFactorUnit

		#region Limited Risk Premium Factor Changed

		public event EventHandler LimitedRiskPremiumFactorChanged;

		private void OnLimitedRiskPremiumFactorChanged()
		{
			if (LimitedRiskPremiumFactorChanged != null)
			{
				LimitedRiskPremiumFactorChanged(this, EventArgs.Empty);
			}
		}

		#endregion Limited Risk Premium Factor Changed

		
		#region Helper methods


		public static LimitedRiskPremiumFactorUnit StringToLRPremiumFactorUnit(string value)
		{
			var unit = LimitedRiskPremiumFactorUnit.None;
			if (!string.IsNullOrEmpty(value))
			{
				switch (value.ToLower())
				{
					case "pts":
						unit = LimitedRiskPremiumFactorUnit.Pts;
						break;
					case "pct":
						unit = LimitedRiskPremiumFactorUnit.Pct;
						break;
				}
			}
			else
			{
				// Only an empty value is logged; an unrecognised non-empty value also returns
				// None, without a log.
				Logger.LogError("Unable to parse LimitedRiskPremiumFactorUnit: " + value);
			}
			return unit;
		}

		public static double? StringToDouble(string value)
		{
			double result;
			if (double.TryParse(value, out result))
			{
				return result;
			}
			return null;
		}

		#endregion //Helper methods

        public void TESTING_processDefinition(FixMessage Message)
        {
            Process(Message);
        }

		#region LinqDelight
		public bool IsKnockout { get {return !String.IsNullOrEmpty(InstrumentType) && InstrumentType.StartsWith("knockouts", StringComparison.OrdinalIgnoreCase); } }

		// look mum, no if statements :)
		public bool IsBearKnockout { get { return IsKnockout && !String.IsNullOrEmpty(Symbol) && Symbol.Contains("BEAR");} }
		public bool IsPutKnockout { get { return IsKnockout && !String.IsNullOrEmpty(Symbol) && Symbol.Contains("PUT"); } }
		#endregion //LinqDelight

        public static bool IsOption(string symbolSfx)
        {
            return symbolSfx != null && symbolSfx.StartsWith("OPT_");
        }
	}
}
