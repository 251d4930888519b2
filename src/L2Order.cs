using CALRIRIX.Business.OrderManager;
using CALRIRIX.Business.OrderManager.Orders;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.Business.Rest.Session;
using CALRIRIX.Business.SORLookupService;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Protobuf.Models;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CALRIRIX.Business
{
	public abstract class L2Order : IL2Order, IValidatable, IDisposable
	{
		/// <summary>
		/// Static, so one counter is shared by every order in the process; read only through
		/// NexCapCheckID.
		/// </summary>
		private static int _CapCheckId;
		private IInstrumentDefinitionHandler _instrumentDefinitionHandler;
		private IInstrumentDefinitionService _instrumentDefinitionService;
		private ISorLookup _sorLookup;
		/// <summary>
		/// Resolved instrument; replaced only by the PutInstrumentDefinition overloads, Dispose and
		/// TESTING_SetInstrument, never directly by the Instrument setter.
		/// </summary>
		private InstrumentDefinitionClass _inst;

		//the order that is always updated as relevant messages are received from L2OrderManager
		private IOrder _baseOrder;

		private IL2OrderManager _orderManager;
		private string _orderMetaData;
		private bool _parentOrder;
		private bool _overrideCapCheck;

		public abstract string Order
		{
			get;
		}

		internal abstract string Server
		{
			get;
		}

		public abstract void InitialiseOrder();

		public static string CapCheckOrderID
		{
			get { return "CAP"; }
		}

		public event SingleParamDelegate<L2Order> OrderChangedEvent;

		public event SingleParamDelegate<L2Order> BaseOrderUpdateEvent;

		public event MethodInvoker PopulateInstrument;
		public event MethodInvoker PostPlaceOrderEvent;
		public event SingleParamDelegate<FixMessage> OnBusinessEvent;

		public event SideChangedDel SideChanged;

		/// <summary>
		/// Guards _baseOrder and the subscription to its OrderUpdateEvent; _lastOrder is also
		/// written inside it, except in Dispose.
		/// </summary>
		private readonly object _baseOrderSyncRoot = new object();
		private IOrder _lastOrder;

		private string _strSymbol;
		private string _strSymbolSfx;
		protected bool _resetting;

		/// <summary>
		/// A value of 1 means SetOrderPrices leaves the message's prices untouched.
		/// </summary>
		private double _priceMultiplier = 1d;
		private bool _disposed;
		private List<string> _positionOrderIDs = new List<string>();

		private SizeUnitType _sizeUnitType;

		/// <summary>
		/// Starts as a side with no direction; Dispose sets it to null.
		/// </summary>
		private IOrderSide _OrderSide = new OrderSide(TradeDirection.None);
		bool _openOverride;

		/// <summary>
		/// Initializes a new instance of the <see cref="L2Order"/> class.
		/// </summary>
		/// <param name="orderManager">The order manager.</param>
		/// <param name="userManager">The user manager.</param>
		/// <param name="instrumentDefinitionService">The instrument definition service.</param>
		protected L2Order(IL2OrderManager orderManager, IUserManager userManager, IInstrumentDefinitionService instrumentDefinitionService)
		{
			// The passed service only backs the new handler; lookups made by
			// PutInstrumentDefinition use the singleton service and SOR lookup instead.
			Init(orderManager, userManager, new InstrumentDefinition_Handler(instrumentDefinitionService), InstrumentDefinitionService.Instance, SORLookupService.SORLookup.Instance);
		}

		protected L2Order(IL2OrderManager orderManager, IUserManager userManager, IInstrumentDefinitionHandler instrumentDefinitionHandler, IInstrumentDefinitionService instrumentDefinitionService, ISorLookup sorLookup)
		{
			Init(orderManager, userManager, instrumentDefinitionHandler, instrumentDefinitionService, sorLookup);
		}

		/// <summary>
		/// Both subscriptions made here are removed in Dispose(true), so an instance that is not
		/// disposed stays referenced by the handler and the order manager.
		/// </summary>
		private void Init(IL2OrderManager orderMan, IUserManager userManager, IInstrumentDefinitionHandler instrumentDefinitionHandler, IInstrumentDefinitionService instrumentDefinitionService, ISorLookup sorLookup)
		{
			_sorLookup = sorLookup;
			_instrumentDefinitionService = instrumentDefinitionService;
			_instrumentDefinitionHandler = instrumentDefinitionHandler;
			_instrumentDefinitionHandler.InstrumentUpdateEvent += OnInstrumentUpdateEvent;
			UserManager = userManager;
			OrderManager = orderMan;
			OrderManager.OnBusinessEvent += OrderManagerBusinessEvent;
		}


		public virtual double? LimitedRiskPremiumFactor
		{
			// Null when no instrument is resolved; the setter below then discards the value.
			get
			{
				double? lrpFactor = null;
				if (null != _inst)
				{
					lrpFactor = _inst.LRPremiumFactor;
				}
				return lrpFactor;
			}
			set
			{
				if (null != _inst)
				{
					_inst.LRPremiumFactor = value;
				}
			}
		}

		//added for the CRS
		public LimitedRiskPremiumFactorUnit LimitedRiskPremiumFactorUnit
		{
			get
			{
				LimitedRiskPremiumFactorUnit lrpFactorUnit = LimitedRiskPremiumFactorUnit.None;
				if (null != _inst)
				{
					lrpFactorUnit = _inst.LRPremiumFactorUnit;
				}
				return lrpFactorUnit;
			}
		}

		protected virtual string OrderDelete
		{
			get { return string.Empty; }
		}

		public List<string> ListOfPositionOrderIDs
		{
			// Returns the live list, so callers that add to it change what SetPositionList and
			// ListOfPositionOrderIDsPretty see.
			get { return _positionOrderIDs; }
			set { _positionOrderIDs = value; }
		}
		/// <summary>
		/// Gets the instrument symbol.
		/// </summary>
		public virtual string Symbol
		{
			get
			{
				// Prefers the resolved instrument, then the base order, and falls back to an empty
				// string so placeholder replacement never receives null.
				if (Instrument != null)
					return Instrument.Symbol;
				else if (BaseOrder != null)
					return BaseOrder.Symbol;
				else return "";
			}
		}

		#region IL2OrderBase Members

		/// <summary>
		/// Gets or sets the side - L2OrderBase used to inherit this from BettingObject, but now it's here.
		/// </summary>
		public IOrderSide Side
		{
			get
			{
				return _OrderSide;
			}
			set
			{
				// After Dispose the side is null, so the new value is not stored and no
				// SideChanged is raised, but validation is still reported.
				if (_OrderSide != null)
				{
					TradeDirection oldSide = _OrderSide.Direction;
					_OrderSide = value;
					// Raised even when old and new directions are equal; Fire_SideChanged
					// suppresses it while _resetting is set.
					Fire_SideChanged(oldSide, _OrderSide.Direction);
				}
				FireValidationChanged();
			}
		}

		#endregion

		#region IL2Order members

		public virtual string SymbolSfx
		{
			get
			{
				if (Instrument != null)
					return Instrument.SymbolSfx;
				else if (BaseOrder != null)
					return BaseOrder.SymbolSfx;
				else return "";
			}
		}



		public virtual bool IsShare
		{
			get
			{
				// Only over-the-counter definitions carry the share flag; any other instrument
				// type reports false.
				if (Instrument != null && Instrument is InstrumentDefinitionOTC)
				{
					return ((InstrumentDefinitionOTC)Instrument).IsShare;
				}
				else
					return false;
			}
		}
		#endregion

		#region Properties
		protected IUserManager UserManager { get; private set; }

		public IL2OrderManager OrderManager
		{
			get { return _orderManager; }
			set { _orderManager = value; }
		}

		protected int NexCapCheckID
		{
			get
			{
				// Atomic increment, so concurrent callers each get a distinct value; the first
				// value returned is 1.
				return System.Threading.Interlocked.Increment(ref _CapCheckId);
			}
		}

		#endregion

		#region Events

		public event EventHandler<EventArgs<string>> PlaceOrderEvent;

		public event EventHandler<EventArgs<string>> DeleteOrderEvent;

		#endregion

		#region Public functions
		public void FirePlaceOrder(string orderID)
		{
			if (PlaceOrderEvent != null)
			{
				PlaceOrderEvent(this, new EventArgs<string>(orderID));
			}
		}

		public void FireDeleteOrder(string OrderID)
		{
			if (DeleteOrderEvent != null)
			{
				DeleteOrderEvent(this, new EventArgs<string>(OrderID));
			}
		}
		#endregion

		public void Dispose()
		{
			_OrderSide = null;
			SideChanged = null;
			Dispose(true);
		}
		#region IValidatable Members

		public event TwoParamsDelegate<IValidatable, bool> ValidationChanged;

		public event TwoParamsDelegate<IValidatable, bool> TrailingStepChanged;

		#endregion

		#region Public fucntions
		public string ListOfPositionOrderIDsPretty()
		{
			// Passes a copy because OrderPositionIDs removes entries as it recurses; the stored
			// list is left intact.
			return OrderPositionIDs(new List<string>(_positionOrderIDs), _positionOrderIDs.Count);
		}

		public virtual bool Parent
		{
			get { return _parentOrder; }
			set
			{
				// Fires OrderChangedEvent only when the flag actually flips.
				if (value != _parentOrder)
				{
					_parentOrder = value;
					FireOrderChangedEvent();
				}
			}
		}

		/// <summary>
		/// Takes the last entry each step and recurses on the rest, so the ids come out reversed:
		/// ["A","B","C"] with level 3 gives "C," then "B," then "A", i.e. "C,B,A". An empty list
		/// gives "".
		/// </summary>
		private string OrderPositionIDs(List<string> positions, int level)
		{
			string positionsString = string.Empty;
			if (positions.Count <= 0)
			{
				return positionsString;
			}
			else if (positions.Count == 1)
			{
				return string.Format("{0}", positions[0]);
			}
			else
			{
				level--;
				positionsString += string.Format("{0},", positions[level]);
				positions.RemoveAt(level);
				positionsString += OrderPositionIDs(positions, level);
				return positionsString;
			}
		}
		#endregion

		#region IValidatable Members

		public bool IsValid
		{
			get { return Validate(); }
		}

		#endregion

		public double PriceMultiplier
		{
			get
			{
				return _priceMultiplier;
			}

			set
			{
				_priceMultiplier = value;
			}
		}

		public virtual string DeleteOrder()
		{
			// The base OrderDelete is empty, so unless a subclass overrides it the caller gets the
			// text "Not supported" instead of an order id.
			string strOrder = OrderDelete;
			if (strOrder.Length > 0)
			{
				PrivateProcessOrder(ref strOrder);
				// No order id is passed, unlike the protected DeleteOrder overload, and no
				// metadata tag is added.
				string strOrderId = OrderManager.PlaceOrder(strOrder, Server, Parent, null);
				return strOrderId;
			}
			else
				return "Not supported";
		}

		public virtual bool WaveChild
		{
			get { return false; }
		}

		public bool OverrideCapCheck
		{
			get
			{
				return _overrideCapCheck;
			}

			set
			{
				_overrideCapCheck = value;
			}
		}

		public string MetaData
		{
			get { return _orderMetaData; }
			set { _orderMetaData = value; }
		}

		public string BetInputUser
		{
			// Formats as machine_user(account), for example a machine WS1, user jsmith and account
			// trader1 give "WS1_jsmith(trader1)".
			get { return String.Format("{0}_{1}({2})", System.Environment.MachineName, System.Environment.UserName, OrderManager.AccountMan.UserName); }
		}

		public virtual string PlaceOrderWithOptionalOrderId(string orderId = null)
		{
			// The locale is set before reading Order, so any number formatting done while the
			// subclass builds its text uses that culture.
			Pricing.Common.Utils.SetLocaleToGB();

			string strOrder = Order;

			PrivateProcessOrder(ref strOrder);

			string strOrderId = OrderManager.PlaceOrder(strOrder, Server, Parent, orderId);

			if (PostPlaceOrderEvent != null)
			{
				PostPlaceOrderEvent();
			}

			return strOrderId;
		}

		/// <summary>
		/// Replaces the order.
		/// </summary>
		/// <param name="newOrder">The new order.</param>
		/// <returns>True if the last order reference is to be updated otherwise false.</returns>
		protected virtual bool ReplaceLastOrder(IOrder newOrder)
		{
			// Hook consulted by OnBaseOrderUpdated; returning false keeps _lastOrder pointing at
			// the earlier order when the base order is replaced.
			return true;
		}

		protected virtual void PreProcessOrder(string orderID)
		{
		}

		protected virtual void PostProcessOrder()
		{
		}

		/// <summary>
		/// Get the order and place it.
		/// </summary>
		protected void DeleteOrder(string strOrderID)
		{
			// Listeners are told of the delete before the message is built and sent.
			FireDeleteOrder(strOrderID);

			string strOrder = OrderDelete;

			PrivateProcessOrder(ref strOrder);

			FixMessage msg = new FixMessage(strOrder);
			ProcessMetaData(msg);
			strOrder = msg.ToString();

			OrderManager.PlaceOrder(strOrder, Server, Parent, strOrderID);
		}

		protected virtual void SetExposureHedgeOrderId(FixMessage fixMsg, string strOrderId)
		{
		}
		protected virtual void SetCRSOverride(FixMessage msg, double? LRPremiumFactor)
		{
		}
		protected virtual void ProcessTagsForExposureTrades(FixMessage msg)
		{
		}
		protected virtual void ProcessTagsForHedgeTrades(FixMessage msg)
		{
		}

		protected virtual void ProcessTagsForAutoTrade(FixMessage msg)
		{
		}
		protected virtual void PlaceOrder(string strOrderId)
		{
			// Listeners are notified before any hook runs; PreProcessOrder runs before Order is
			// read, so it can influence the text a subclass returns.
			FirePlaceOrder(strOrderId);

			PreProcessOrder(strOrderId);

			string strOrder = Order;

			PrivateProcessOrder(ref strOrder);

			// Placeholders and the optional LDAP tag are applied to the raw text first; every
			// later step edits the parsed message.
			FixMessage msg = new FixMessage(strOrder);
			ProcessMetaData(msg);
			PostProcessOrder();
			// Prices are rescaled before the override hooks, so hooks that set price tags write
			// values that are not divided again.
			SetOrderPrices(msg);

			SetPositionList(msg);

			SetCapOverride(msg);
			SetCommissionOverride(msg);
			SetExposureHedgeOrderId(msg, strOrderId);
			SetCRSOverride(msg, LimitedRiskPremiumFactor);
			SetPhysicalTradeOverride(msg);
			SetOpenOverride(msg);
			ProcessTagsForExposureTrades(msg);
			ProcessTagsForHedgeTrades(msg);
			ProcessTagsForAutoTrade(msg);
			SetClearingAccount(msg);
			Set24hQueue(msg);

			// Serialises the message after every hook has run; all enrichment has to happen above
			// this line to be sent.
			strOrder = msg.ToString();

			OrderManager.PlaceOrder(strOrder, Server, Parent, strOrderId);

			// Raised synchronously on the calling thread after the order manager accepts the text.
			if (PostPlaceOrderEvent != null)
			{
				PostPlaceOrderEvent();
			}
		}

		protected virtual void Set24hQueue(FixMessage msg)
		{
		}

		private void SetOpenOverride(FixMessage msg)
		{
			if (OpenOverride)
			{
				// Sets PositionEffect to "O" only when OpenOverride is on; otherwise the tag is
				// left as the order text had it.
				msg.Set(FixTag.PositionEffect, "O");
			}
		}

		protected virtual void SetClearingAccount(FixMessage msg)
		{
			// An empty or null account leaves any ClearingAccount tag from the order text
			// untouched.
			if (!String.IsNullOrEmpty(ClearingAccount))
			{
				msg.Set(FixTag.ClearingAccount, ClearingAccount);
			}
		}

		public bool OpenOverride
		{
			get
			{
				return _openOverride;
			}

			set
			{
				_openOverride = value;
			}
		}

		protected virtual void SetCommissionOverride(FixMessage msg)
		{
		}

		protected virtual void RemoveCommissionOverrideFromMessage(FixMessage msg)
		{
		}

		public virtual void SetPhysicalTradeOverride(FixMessage msg)
		{
		}

		public void SetOrderPrices(FixMessage msg)
		{
			// Both prices are divided by the multiplier, and only when BidPx and OfferPx are both
			// present; for example a multiplier of 100 turns BidPx "250" into "2.5".
			if (PriceMultiplier != 1.0)
			{
				if ((msg.Exists(FixTag.BidPx) & (msg.Exists(FixTag.OfferPx))))
				{
					string strPrice = msg.Get(FixTag.BidPx);
					string strStopPx = msg.Get(FixTag.OfferPx);

					// Parsing and formatting use the current culture, so the decimal separator
					// follows whatever locale the thread has.
					double dblPrice = Convert.ToDouble(strPrice);
					double dblStopPx = Convert.ToDouble(strStopPx);

					dblPrice /= PriceMultiplier;
					dblStopPx /= PriceMultiplier;

					string strMultipliedPrice = System.Convert.ToString(dblPrice);
					string strMultipliedStopPx = System.Convert.ToString(dblStopPx);

					msg.Set(FixTag.BidPx, strMultipliedPrice);
					msg.Set(FixTag.OfferPx, strMultipliedStopPx);
				}
			}
		}

		public void SetPositionList(FixMessage msg)
		{
			// Joins the ids with commas, skipping empty ids and ids already listed earlier.
			// Trailing commas are stripped afterwards; for example ["A","B","A"] gives "A,B".
			if (ListOfPositionOrderIDs.Count > 0)
			{
				string strListOfPositionOrderIDs = "";
				for (int i = 0; i < ListOfPositionOrderIDs.Count; i++)
				{
					if (string.IsNullOrEmpty(ListOfPositionOrderIDs[i]) || ListOfPositionOrderIDs.IndexOf(ListOfPositionOrderIDs[i]) < i)
						continue;

					strListOfPositionOrderIDs += ListOfPositionOrderIDs[i];
					if (i < ListOfPositionOrderIDs.Count - 1)
						if (String.Compare(strListOfPositionOrderIDs.Substring(strListOfPositionOrderIDs.Length - 1), ",") != 0)
							strListOfPositionOrderIDs += ",";
				}

				while (String.Compare(strListOfPositionOrderIDs.Substring(strListOfPositionOrderIDs.Length - 1), ",") == 0)
					strListOfPositionOrderIDs = strListOfPositionOrderIDs.Substring(0, strListOfPositionOrderIDs.Length - 1);

				if (ListOfPositionOrderIDs.Count > 0)
					msg.Set(FixTag.PosOrderID, strListOfPositionOrderIDs);
			}
		}

		protected virtual void SetCapOverride(FixMessage msg)
		{
		}

		public void PrivateProcessOrder(ref string strOrder)
		{
			// Replaces every occurrence of each placeholder with Symbol and SymbolSfx, which
			// resolve to empty strings when nothing is known.
			strOrder = strOrder.Replace("<SYMBOL>", Symbol);
			strOrder = strOrder.Replace("<SYMBOLSFX>", SymbolSfx);

			// LDAP
			if (MainSessionView.Instance.WasLoginLDAP)
			{
				// Appends a raw tag=value field ending in the SOH character, the FIX field
				// delimiter, after whatever the text already contains.
				strOrder = strOrder + string.Format("{0}={1}\x0001",
					 20207,
					 MainSessionView.Instance.LDAPUsername);
			}
		}

		public void ProcessMetaData(FixMessage msg)
		{
			// Only a null MetaData is skipped; an empty string is still written as the tag.
			if (MetaData != null)
			{
				msg.Set(FixTag.OrderMetaData, MetaData);
			}
		}

		private void OrderManagerBusinessEvent(FixMessage param)
		{
			// Copies the delegate first so a concurrent unsubscribe cannot null it between the
			// check and the loop.
			SingleParamDelegate<FixMessage> eh = OnBusinessEvent;
			if (eh == null) return;
			// Each subscriber is started separately with BeginInvoke, so handlers run on
			// thread-pool threads in no guaranteed order and the business event returns before
			// they finish.
			foreach (SingleParamDelegate<FixMessage> del in eh.GetInvocationList())
				del.BeginInvoke(param, null, null);
		}

		#region Properties

		public string InternalSymbol
		{
			get { return _strSymbol; }
		}

		public InstrumentDefinitionClass Instrument
		{
			get { return _inst; }
			set
			{
				// The value is not stored as given; its symbol, suffix and identifier drive a
				// fresh lookup, so Instrument may end up a different object from the one assigned.
				if (value != null)
				{
					PutInstrumentDefinition(value.Symbol, value.SymbolSfx, value.Identifier);
				}
				else
				{
					// Not able to remove the specific logic from the main object.  Only used for IL.
					if (this is L2Order_BetInput)
					{
						PutInstrumentDefinition(string.Empty, string.Empty, null);
					}
				}
			}
		}

		/// <summary>
		/// Returns Currency as a string. 
		/// Just implementing this so we can have a uniform interface as it's called from the IL/SL forms
		/// In future versions of ICE it should be handled better.
		/// 02 Feb 2012
		/// </summary>
		public virtual string Currency
		{
			get;
			set;
		}

		/// <summary>
		/// Puts the instrument definition.
		/// </summary>
		/// <param name="strSymbol">The symbol.</param>
		protected void PutInstrumentDefinition(string strSymbol)
		{
			// Same-symbol calls return early, so no lookup and no PopulateInstrument is raised
			// when nothing changed.
			if (strSymbol == _strSymbol) return;
			_strSymbol = strSymbol;

			if (!string.IsNullOrEmpty(_strSymbol))
			{
				// Symbol-only lookup; the suffix is neither stored nor checked here, unlike the
				// three-argument overload.
				_instrumentDefinitionService.GetInstrument(_strSymbol, out _inst);
			}
			else
			{
				_inst = null;
			}

			if (PopulateInstrument != null)
				foreach (MethodInvoker handler in PopulateInstrument.GetInvocationList())
					handler.BeginInvoke(null, null);
		}

		protected void PutInstrumentDefinition(string strSymbol, string strSymbolSfx, InstrumentIdentifier identifier = null)
		{
			// Returns early only when both symbol and suffix match; a change in either one
			// triggers a new lookup.
			if (strSymbol == _strSymbol && strSymbolSfx == _strSymbolSfx) return;
			_strSymbol = strSymbol;
			_strSymbolSfx = strSymbolSfx;
			// A symbol without a suffix, or the reverse, clears the instrument instead of looking
			// it up.
			if (!string.IsNullOrEmpty(_strSymbol) && !string.IsNullOrEmpty(_strSymbolSfx))
			{
				if (_inst != null)
				{
					// Detaches the premium-factor handler from the old instrument before replacing
					// it, so it does not keep firing for a symbol this order no longer uses.
					InstrumentDefinitionOTC inst = _inst as InstrumentDefinitionOTC;
					if (inst != null)
						inst.LimitedRiskPremiumFactorChanged -= new EventHandler(OnLimitedRiskPremiumFactorChanged);
				}

				// The SOR lookup is tried first; the definition service is consulted only when it
				// finds nothing, by identifier if one was given, otherwise by symbol.
				_inst = _sorLookup.GetInstrumentDefinitionForNodeWithSymbolSfx(_strSymbol, _strSymbolSfx);
				if (_inst == null)
				{
					if (identifier == null)
						_instrumentDefinitionService.GetInstrument(_strSymbol, out _inst);
					else
						_instrumentDefinitionService.GetInstrument(identifier, out _inst);
				}

				InstrumentDefinitionOTC instOTC = _inst as InstrumentDefinitionOTC;
				if (instOTC != null)
					instOTC.LimitedRiskPremiumFactorChanged += OnLimitedRiskPremiumFactorChanged;
			}
			else
			{
				_inst = null;
			}

			// PopulateInstrument is fired asynchronously, one handler at a time, so subscribers run
			// on a pool thread and may see a later _inst.
			if (PopulateInstrument != null)
				foreach (MethodInvoker handler in PopulateInstrument.GetInvocationList())
					handler.BeginInvoke(null, null);

		}

		protected virtual void OnLimitedRiskPremiumFactorChanged(object sender, EventArgs eventArgs)
		{
		}

		private void OnInstrumentUpdateEvent(IUpdate Update)
		{
			// Without a current symbol no update can apply, so updates are ignored until an
			// instrument has been set.
			if (string.IsNullOrEmpty(_strSymbol)) return;
			InstrumentDefinitionUpdate instUpdate = Update as InstrumentDefinitionUpdate;
			// Only updates for the current symbol are applied; going through the Instrument setter
			// runs a fresh lookup, which the cleared suffix lets run for an unchanged symbol.
			if (instUpdate != null && _strSymbol.Equals(instUpdate.Instrument.Symbol))
			{
				//I dont need to check if there the same they will always have different references 
				_strSymbolSfx = null;
				Instrument = instUpdate.Instrument;
			}
		}

		/// <summary>
		/// Gets the status of this Order.
		/// </summary>
		/// <returns>The Current Status of this Order.</returns>
		public EOrderState GetStatusFromOrder()
		{
			// Without a tracked order of the concrete BaseOrder type the order counts as not yet
			// sent.
			if (BaseOrder == null || !(BaseOrder is BaseOrder))
				return EOrderState.ORDER_NOT_SENT;
			BaseOrder order = (BaseOrder)BaseOrder;
			// The order status decides first; only status "0" looks further at StatusCode. For
			// example status "0" with code "1" gives partial fill, while status "8" gives rejected
			// whatever the code is.
			switch (order.currentOrderStatus)
			{
				case "0":
					switch (order.StatusCode)
					{
						case "0":
						case "D":
						case "5":
						case "B":
							return EOrderState.ORDER_CONFIRMED;
						case "1":
							return EOrderState.ORDER_PARTIAL_FILL;
						case "2":
						case "C":
						case "3":
						case "7":
						case "U2":
						case "U4":
							return EOrderState.ORDER_FILL;
						case "8":
						case "9":
						case "4":
							return EOrderState.ORDER_REJECTED;
						case "6":
						case "A":
						case "E":
							return EOrderState.ORDER_SENT;
						// Any code not listed, including null, maps to not sent.
						default:
							return EOrderState.ORDER_NOT_SENT;
					}
				case "8":
					return EOrderState.ORDER_REJECTED;
				case "6":
				case "A":
				case "E":
					return EOrderState.ORDER_SENT;
				default:
					return EOrderState.ORDER_NOT_SENT;
			}
		}

		public IOrder LastOrder
		{
			get { return _lastOrder; }
		}

		public IOrder BaseOrder
		{
			get
			{
				lock (_baseOrderSyncRoot)
				{
					return _baseOrder;
				}
			}
			protected set
			{
				lock (_baseOrderSyncRoot)
				{
					// Moves the update subscription from the old order to the new one so only the
					// current base order drives OnBaseOrderUpdated.
					if (_baseOrder != null)
					{
						_baseOrder.OrderUpdateEvent -= OnBaseOrderUpdated;
					}
					// The previous order is kept so Restore can switch back to it.
					_lastOrder = _baseOrder;
					_baseOrder = value;
					if (_baseOrder != null)
					{
						// A base order only supplies the instrument when none is resolved yet; an
						// existing instrument wins.
						if (Instrument == null)
						{
							PutInstrumentDefinition(_baseOrder.Symbol, _baseOrder.SymbolSfx);
						}
						_baseOrder.OrderUpdateEvent += OnBaseOrderUpdated;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the size unit type.
		/// </summary>
		/// <value>
		/// The size unit type.
		/// </value>
		public virtual SizeUnitType SizeUnitType
		{
			get { return _sizeUnitType; }
			set { _sizeUnitType = value; }
		}

		/// <summary>
		/// Restores to last order.
		/// </summary>
		public void Restore()
		{
			lock (_baseOrderSyncRoot)
			{
				// Child orders are never rolled back; Restore also leaves _lastOrder unchanged, so
				// calling it twice lands on the same order.
				if (_baseOrder != null && !(_baseOrder is ChildOrder))
				{
					_baseOrder.OrderUpdateEvent -= OnBaseOrderUpdated;
					_baseOrder = _lastOrder;
					if (_baseOrder != null)
					{
						if (Instrument == null)
						{
							// Uses the symbol-only lookup, so the order's suffix plays no part in
							// resolving the instrument here.
							PutInstrumentDefinition(_baseOrder.Symbol);
						}
						_baseOrder.OrderUpdateEvent += OnBaseOrderUpdated;
					}
				}
			}
		}

		/// <summary>
		/// Resets this instance.
		/// </summary>
		public void Reset()
		{
			// Only the current base order is dropped; _lastOrder is kept, and because Restore
			// requires a base order it does nothing after Reset until a new one is set.
			if (_baseOrder != null)
			{
				_baseOrder.OrderUpdateEvent -= OnBaseOrderUpdated;
			}

			_baseOrder = null;
		}
		#endregion

		#region Protected

		/// <summary>
		/// Called when the base order updated.
		/// </summary>
		/// <param name="originalOrder">The original order.</param>
		/// <param name="newOrder">The new order.</param>
		protected void OnBaseOrderUpdated(IOrder originalOrder, IOrder newOrder)
		{
			bool fireBaseOrderUpdateEvent = false;
			lock (_baseOrderSyncRoot)
			{
				// Updates from any order other than the current one are ignored, which also
				// discards late events from an order that has already been replaced.
				if (originalOrder == _baseOrder)
				{
					fireBaseOrderUpdateEvent = true;
					// An update that carries the same object only refreshes listeners; a different
					// object takes over the subscription and becomes the base order.
					if (originalOrder != newOrder)
					{
						if (_baseOrder != null)
						{
							_baseOrder.OrderUpdateEvent -= OnBaseOrderUpdated;
						}

						if (ReplaceLastOrder(newOrder))
						{
							_lastOrder = newOrder;
						}

						_baseOrder = newOrder;

						if (_baseOrder != null)
						{
							_baseOrder.OrderUpdateEvent += OnBaseOrderUpdated;
						}
					}
				}
			}

			// Raised after the lock is released, so listeners run without holding
			// _baseOrderSyncRoot.
			if (fireBaseOrderUpdateEvent)
			{
				FireBaseOrderUpdateEvent();
			}
		}

		protected void FireBaseOrderUpdateEvent()
		{
			if (BaseOrderUpdateEvent != null)
			{
				BaseOrderUpdateEvent(this);
			}
		}

		protected void FireOrderChangedEvent()
		{
			if (OrderChangedEvent != null)
			{
				OrderChangedEvent(this);
			}
		}
		protected void FireValidationChanged()
		{
			TwoParamsDelegate<IValidatable, bool> del = ValidationChanged;
			if (del != null)
			{
				// Each notification calls Validate through IsValid; the base Validate always
				// returns true.
				del(this, IsValid);
			}
		}
		public void FireTrailingStepChanged()
		{
			TwoParamsDelegate<IValidatable, bool> del = TrailingStepChanged;
			if (del != null)
			{
				del(this, IsValid);
			}
		}
		protected virtual bool Validate()
		{
			return true;
		}

		#endregion

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			// The flag makes repeated Dispose calls no-ops, including the second unsubscribe and
			// handler disposal.
			if (_disposed) return;
			if (disposing)
			{
				if (_instrumentDefinitionHandler != null)
				{
					_instrumentDefinitionHandler.InstrumentUpdateEvent -= OnInstrumentUpdateEvent;
					// The handler is disposed here even when it was passed in through the
					// five-argument constructor.
					_instrumentDefinitionHandler.Dispose();
				}
				if (_positionOrderIDs != null)
				{
					_positionOrderIDs.Clear();
				}
				if (OrderManager != null)
				{
					OrderManager.OnBusinessEvent -= OrderManagerBusinessEvent;
					OrderManager = null;
				}
				_inst = null;
				lock (_baseOrderSyncRoot)
				{
					if (_baseOrder != null)
					{
						_baseOrder.OrderUpdateEvent -= OnBaseOrderUpdated;
						_baseOrder = null;
					}
				}
				_lastOrder = null;

				// Clearing the events drops every subscriber so they are not kept alive by this
				// order.
				OrderChangedEvent = null;
				BaseOrderUpdateEvent = null;
				PopulateInstrument = null;
				PostPlaceOrderEvent = null;
				OnBusinessEvent = null;

			}
			_disposed = true;
		}

		public void TESTING_SetInstrument(InstrumentDefinitionClass def)
		{
			// Sets the field directly, skipping the lookup, the premium-factor subscription and
			// PopulateInstrument.
			_inst = def;
		}

		public static string GetSizeUnitType(SizeUnitType sizeUnitType)
		{
			// Maps the unit to the code string written by SetSizeUnitType; None yields an empty
			// string so no tag is written, and any unlisted value throws NotSupportedException.
			switch (sizeUnitType)
			{
				case SizeUnitType.AmountPerPoint:
				case SizeUnitType.AmountPerPointAbbreviation:
					return "0";
				case SizeUnitType.Contracts:
					return "1";
				case SizeUnitType.Shares:
					return "2";
				case SizeUnitType.Size:
					return "9";
				case SizeUnitType.None:
					return string.Empty;
				default:
					throw new NotSupportedException("Size unit not supported: " + sizeUnitType.ToString());
			}
		}

		protected void SetSizeUnitType(FixMessage msg)
		{
			string uomType = GetSizeUnitType(SizeUnitType);
			// An empty code from SizeUnitType.None leaves the message without a size unit tag.
			if (!string.IsNullOrWhiteSpace(uomType))
				msg.Set(FixTag.SizeUnitType, uomType);
		}

		public string ClearingAccount { get; set; }

		public virtual decimal Quantity { get; set; }

		#region CSSO Swooped Orders
		private void Fire_SideChanged(TradeDirection oldSide, TradeDirection newSide)
		{
			// Copied into a local so a concurrent unsubscribe cannot null it after the check.
			SideChangedDel handler = this.SideChanged;
			if (!_resetting && handler != null)
			{
				SideChangedEventArgs e = new SideChangedEventArgs(oldSide, newSide);
				handler(this, e);
			}
		}

		#endregion

	}
}
