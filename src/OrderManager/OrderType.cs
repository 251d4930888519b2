/*
 * Base class for every order type. It holds an instrument, an optional time-in-force, and writes
 * itself into FIX fields. The constructor asks the instrument's exchange for a default
 * time-in-force for this type's ID and builds it through the time-in-force factory. Setting
 * TimeInForce re-wires validation forwarding and raises both change events. ProcessFixMessage
 * writes OrdType, then lets the time-in-force write its fields, then writes a display-text
 * extension tag. Subclasses supply DisplayName, OrderTypeID and a public static Type code read by
 * reflection, and may tighten Validate.
 */
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Delegates;
using CALRIRIX.GeneralFunctionLibrary.Extension;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using System;
using System.Diagnostics;

namespace CALRIRIX.Business.OrderManager
{
    [DebuggerDisplay("{DisplayName}({OrderTypeID})")]
    public abstract class OrderType : IValidatable, IDisposable
    {
        /// <summary>
        /// Order-type codes compared with BaseOrder.OrderTypeAsString; the iceberg pegged classes
        /// test orders against Pegged.
        /// </summary>
        public static string Market = "1";
        public static string Limit = "2";
        public static string Stop = "3";
        public static string Stop_limit = "4";
        public static string With_or_without = "6";
        public static string Limit_or_better = "7";
        public static string Limit_with_or_without = "8";
        public static string On_basis = "9";
        public static string Previously_quoted = "D";
        public static string Previously_indicated = "E";
        public static string Forex = "G";
        public static string Funari = "I";
        public static string Market_If_Touched = "J";
        public static string Market_with_Leftover_as_Limit = "K";
        public static string Previous_Fund_Valuation_Point_Historic = "L";
        public static string Next_Fund_Valuation_Point_Forward = "M";
        public static string Pegged = "P";
        public static string CAIC_Market_On_Close = "A";
        public static string CAIC_Limit_On_Close = "B";

        #region Fields
        private bool _isInEquitiesForm = false;
        public bool IsInEquitiesForm
        {
            set
            {
                _isInEquitiesForm = value;
            }
            get
            {
                return _isInEquitiesForm;
            }
        }

        /// <summary>
        /// Message from the last Validate run: the base Validate resets it to an empty string, and
        /// subclasses set text when they fail.
        /// </summary>
        protected string _validationError = null;
        #endregion

        #region Access To Reference Data
        private InstrumentDefinitionClass _instrument = null;
        #endregion

        #region Basic Data
        internal abstract string DisplayName { get; }
        internal abstract string OrderTypeID { get; }
        #endregion

        #region Complex Data & Access
        /// <summary>
        /// Backing field for TimeInForce; within this class it is written only through that
        /// property's setter, which keeps event subscriptions balanced.
        /// </summary>
        protected TimeInForce _TIF = null;
        #endregion

        #region Constructors
        /// <summary>
        /// The instrument may be null (IsOrderType and BasicOrderTypeFromOrder pass null), and then
        /// no default time-in-force is looked up. Calling ID here already works because it reflects
        /// on the runtime class's static Type. Nothing can have subscribed yet, so the events
        /// raised by the setter reach no one.
        /// </summary>
        public OrderType(InstrumentDefinitionClass def)
        {
            _instrument = def;
            if (def != null)
            {
                var exch = def.Exchange;
                if (exch != null)
                {
                    var k = exch.DefaultTimeInForceID(this.ID);
                    if (!string.IsNullOrEmpty(k))
                        TimeInForce = CALRIRIX.Business.OrderManager.TimeInForces.ClassFactory.CreateInstance(k) as TimeInForce;
                }
            }
        }
        public InstrumentDefinitionClass Instrument
        {
            get
            {
                return _instrument;
            }
            set
            {
                _instrument = value;
            }
        }
        #endregion

        #region Delegates
        public event SingleParamDelegate<OrderType> TimeInForceChangedEvent;
        protected virtual void OnTimeInForceChanged()
        {
            if (TimeInForceChangedEvent != null)
                TimeInForceChangedEvent(this);
        }
        #endregion

        #region Get Display Names
        /// <summary>
        /// Reads the public static Type property of the runtime class by reflection, so an
        /// OrderType_IcebergPeggedMarketTBBO instance yields "IPP1" rather than its parent's "IPP".
        /// If the runtime class has no such property, GetProperty returns null and the chained call
        /// throws.
        /// </summary>
        public string ID
        {
            get
            {
                return (GetType().GetProperty("Type").GetGetMethod().Invoke(null, null)) as string;
            }
        }
        /// <summary>
        /// Same text as ToString: the exchange-specific type name, plus " - " and the time-in-force
        /// name when one is set.
        /// </summary>
        public string FullName
        {
            get
            {
                if (TimeInForce == null)
                    return this.DisplayNameForExchange;
                else
                    return this.DisplayNameForExchange + " - " + this.TimeInForceDisplayNameForExchange;
            }
        }
        /// <summary>
        /// Falls back to the class's DisplayName when there is no instrument or exchange, or when
        /// the exchange returns null or empty for this ID.
        /// </summary>
        public String DisplayNameForExchange
        {
            get
            {
                string ret = "";
                if (_instrument != null && _instrument.Exchange != null)
                    ret = _instrument.Exchange.GetOrderTypeDisplayName(this.ID);
                if (string.IsNullOrEmpty(ret))
                    ret = this.DisplayName;
                return ret;
            }
        }
        /// <summary>
        /// With an exchange, its name for this type and time-in-force pair is used as given, even
        /// if empty; without one, the time-in-force's own DisplayName is used; with no
        /// time-in-force, the result is an empty string.
        /// </summary>
        String TimeInForceDisplayNameForExchange
        {
            get
            {
                string ret = "";
                if (_instrument != null && _instrument.Exchange != null && this.TimeInForce != null)
                    ret = _instrument.Exchange.GetTimeInForceDisplayName(this.ID, this.TimeInForce.Type);
                else if (this.TimeInForce != null)
                    ret = this.TimeInForce.DisplayName;
                return ret;
            }
        }
        public override string ToString()
        {
            if (TimeInForce == null)
                return this.DisplayNameForExchange;
            else
                return this.DisplayNameForExchange + " - " + this.TimeInForceDisplayNameForExchange;
        }
        #endregion

        #region Process FIX Message
        private string m_orderTypeLiteral = null;
        /// <summary>
        /// Write-only override for the text that SetLiteralValues puts in the extension tag; null
        /// or empty means FullName is used instead.
        /// </summary>
        public string OrderTypeLiteral
        {
            set
            {
                m_orderTypeLiteral = value;
            }
        }
        /// <summary>
        /// The steps run in a fixed order: OrdType first, then the time-in-force's own fields, then
        /// the literal extension.
        /// </summary>
        internal virtual void ProcessFixMessage(ref FixMessage Msg, InstrumentDefinitionClass Def)
        {
            SetOrderTypeId(ref Msg);
            SetTimeInForce(ref Msg, Def);
            SetLiteralValues(ref Msg);
        }

        /// <summary>
        /// With originalOrder null this behaves like the two-argument overload; otherwise the
        /// time-in-force also receives the original order.
        /// </summary>
        internal virtual void ProcessFixMessage(ref FixMessage Msg, InstrumentDefinitionClass Def, Order originalOrder = null)
        {
            SetOrderTypeId(ref Msg);
            SetTimeInForce(ref Msg, Def, originalOrder);
            SetLiteralValues(ref Msg);
        }


        private void SetOrderTypeId(ref FixMessage Msg)
        {
            Msg.Set(FixTag.OrdType, this.OrderTypeID);
        }

        /// <summary>
        /// Writes nothing when no time-in-force is set.
        /// </summary>
        private void SetTimeInForce(ref FixMessage Msg, InstrumentDefinitionClass Def, Order originalOrder = null)
        {
            if (TimeInForce != null)
            {
                if (originalOrder == null)
                {
                    TimeInForce.ProcessFixMessage(ref Msg, Def);
                }
                else
                {
                    TimeInForce.ProcessFixMessage(ref Msg, Def, originalOrder);
                }
            }
        }

            private void SetLiteralValues(ref FixMessage Msg)
        {
            if (string.IsNullOrEmpty(m_orderTypeLiteral))
                Msg.Set(FixTag.OrdType_BIVAS_Extension, this.FullName);
            else
                Msg.Set(FixTag.OrdType_BIVAS_Extension, this.m_orderTypeLiteral);
        }
        #endregion

        #region Process Order
        /// <summary>
        /// Replaces the current time-in-force with one rebuilt from a BaseOrder, or clears it for
        /// other IOrder kinds; the setter raises events only if the reference changes.
        /// </summary>
        internal virtual void ProcessOrder(IOrder orgOrder)
        {
            if (orgOrder is BaseOrder)
                this.TimeInForce = TimeInForces.ClassFactory.GetTimeInForceFromOrder(orgOrder);
            else
                this.TimeInForce = null;
        }
        #endregion

        #region Validation
        public virtual TimeInForce TimeInForceEx
        {
            get
            {
                return this.TimeInForce;
            }
        }

        public virtual TimeInForce TimeInForce
        {
            get
            {
                return _TIF;
            }
            set
            {
                // Assigning the same instance returns early, so no events fire and the handler is
                // not attached twice.
                if (object.ReferenceEquals(_TIF, value))
                    return;

                // Detaching from the old time-in-force stops its validation changes from reaching
                // this order type after it is replaced.
                if (_TIF != null)
                {
                    _TIF.ValidationChanged -= OnTIFValidationChanged;
                }

                _TIF = value;

                if (_TIF != null)
                {
                    _TIF.ValidationChanged += OnTIFValidationChanged;
                }

                // TimeInForceChangedEvent fires before ValidationChanged, which carries the new
                // IsValid.
                OnTimeInForceChanged();
                FireValidationChanged();
            }
        }

        /// <summary>
        /// Re-raises a time-in-force validation change as this order type's own, re-evaluating
        /// IsValid; the incoming flag is ignored.
        /// </summary>
        void OnTIFValidationChanged(IValidatable param1, bool param2)
        {
            FireValidationChanged();
        }

        public event TwoParamsDelegate<IValidatable, bool> ValidationChanged;
        protected void FireValidationChanged()
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // subscriber list. IsValid is computed at fire time, which runs Validate and may
            // update ValidationError.
            TwoParamsDelegate<IValidatable, bool> e = ValidationChanged;
            if (e != null) e(this, IsValid);
        }

        /// <summary>
        /// An invalid time-in-force returns false before Validate runs, so ValidationError keeps
        /// its earlier value in that case.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (this.TimeInForce != null)
                    if (!this.TimeInForce.IsValid) return false;
                return Validate();
            }
        }

        protected virtual bool Validate()
        {
            _validationError = "";
            return true;
        }

        public string ValidationError
        {
            get { return _validationError; }
        }
        #endregion

        #region Static Methods & Clone
        /// <summary>
        /// Builds an instance from the order's OrderTypeAsString with a null instrument, so no
        /// exchange default time-in-force is set, then lets ProcessOrder copy the order details.
        /// Returns null for non-BaseOrder input or when the factory yields no OrderType.
        /// </summary>
        protected static OrderType BasicOrderTypeFromOrder(IOrder order)
        {
            OrderType temp = null;
            var o = order as CALRIRIX.Business.TradeBook.DataModel.BaseOrder;
            if (o != null)
            {
                temp = OrderTypes.ClassFactory.CreateInstance(o.OrderTypeAsString, null) as OrderType;
                if (temp != null)
                    temp.ProcessOrder(order);
            }
            return temp;
        }
        /// <summary>
        /// Creates a new instance of the same type code for the given instrument, whose constructor
        /// may set the exchange default time-in-force. If the source has a time-in-force, a fresh
        /// one with the same TimeInForceID replaces it. Other state, such as a tranche size or
        /// OrderTypeLiteral, is not copied.
        /// </summary>
        protected OrderType Clone(OrderType ot, InstrumentDefinitionClass inst)
        {
            OrderType clone = null;
            if (ot != null)
            {
                clone = OrderTypes.ClassFactory.CreateInstance(ot.ID, inst) as OrderType;
                if (clone != null && ot.TimeInForce != null)
                {
                    clone.TimeInForce = TimeInForces.ClassFactory.CreateInstance(ot.TimeInForce.TimeInForceID) as TimeInForce;
                }
            }
            return clone;
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Drops the instrument reference and all subscribers of both events.
        /// </summary>
        public void Dispose()
        {
            _instrument = null;
            ValidationChanged = null;
            TimeInForceChangedEvent = null;
        }
        #endregion
    }
}
