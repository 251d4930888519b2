/*
 * Describes a stop order: a required stop price, plus an optional stop basis given as a
 * TradeDirection side. ProcessOrder copies both from a BaseOrder. ProcessFixMessage throws if the
 * stop price is missing and writes tag 99. When a side is set, it also writes the trigger type and
 * the instrument's SymbolSfx as ExecBroker, then hands off to OrderType_Order. Validation needs a
 * stop price, and needs a side as well when ForceValidation is on.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.EnumTypes;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    [DebuggerDisplay("{DisplayName} : {StopPrice}")]
    public class OrderType_Stop : OrderType_Order, IOrderType_StopPrice, IValidatable, IOrderType_StopBasis
    {
        #region members
        /// <summary>
        /// Backs ForceValidation. When true, a missing stop basis (side Ignore) fails validation.
        /// </summary>
        private bool _bForceStopBasis;
        private double _StopPrice = double.NaN;
        /// <summary>
        /// Ignore means no stop basis chosen; no trigger type or ExecBroker is sent.
        /// </summary>
        private TradeDirection _direction = TradeDirection.Ignore;
        #endregion

        public OrderType_Stop(InstrumentDefinitionClass def) : base(def) { }

        #region static members
        internal override string DisplayName { get { return "Stop"; } }
        internal override string OrderTypeID { get { return Type; } }
        #endregion

        #region message processing
        internal override void ProcessFixMessage(ref FixMessage Msg, InstrumentDefinitionClass Def)
        {
            // A missing stop price throws here, while Validate only reports it.
            if (double.IsNaN(StopPrice))
            {
                throw new InvalidOperationException("Stop Price not set");
            }
            Msg.Set(FixTag.StopPrice, StopPrice.ToString(CultureInfo.InvariantCulture));

            // Stop basis tags are written only when a side is chosen. The trigger type is the
            // enum's integer value as invariant text.
            if (Side != TradeDirection.Ignore)
            {
                // Send stop basis if set
                Msg.Set(FixTag.StopTriggerType, ((int)Side).ToString(CultureInfo.InvariantCulture));
                // Reads Def.SymbolSfx, so Def must be non-null whenever a side is set.
                Msg.Set(FixTag.ExecBroker, Def.SymbolSfx);
            }
            base.ProcessFixMessage(ref Msg, Def);
        }
        internal override void ProcessOrder(IOrder orgOrder)
        {
            if (orgOrder is BaseOrder)
            {
                BaseOrder o = (BaseOrder)orgOrder;
                // Both values are overwritten from the order, including the side being reset to
                // whatever the order carries.
                StopPrice = (double)o.StopPrice;
                Side = o.StopSide;
            }
            base.ProcessOrder(orgOrder);
        }
        #endregion

        public static string Type
        {
            get { return "3"; }
        }

        public static OrderType CreateInstance(object[] o)
        {
            return new OrderType_Stop(o[0] as InstrumentDefinitionClass);
        }

        public static OrderType IsOrderType(IOrder orgOrder)
        {
            // Recognition is delegated to the shared OrderType.BasicOrderTypeFromOrder rather than
            // tested here.
            return OrderType.BasicOrderTypeFromOrder(orgOrder);
        }

        #region validation
        public TradeDirection Side
        {
            get
            {
                return _direction;
            }
            set
            {
                if (_direction != value)
                {
                    _direction = value;
                    FireValidationChanged();
                }
            }
        }
        /// <summary>
        /// The setter does not raise FireValidationChanged, so a toggle takes effect on the next
        /// validation pass.
        /// </summary>
        public bool ForceValidation
        {
            get
            {
                return _bForceStopBasis;
            }
            set
            {
                _bForceStopBasis = value;
            }
        }

        public double StopPrice
        {
            get
            {
                return _StopPrice;
            }
            set
            {
                if (_StopPrice != value)
                {
                    _StopPrice = value;
                    FireValidationChanged();
                }
            }
        }


        /// <summary>
        /// The stop price is checked first. With ForceValidation on, side Ignore then fails with
        /// "Stop basis not selected". Otherwise the base checks decide.
        /// </summary>
        protected override bool Validate()
        {
            if (double.IsNaN(StopPrice))
            {
                _validationError = "Invalid Stop Price";
                return false;
            }
            if (ForceValidation)
            {
                _validationError = "Stop basis not selected";
                if (_direction == TradeDirection.Ignore)
                {
                    return false;
                }
            }
            return base.Validate();
        }
        #endregion validation
    }
}
