/*
 * Describes a stop-limit order, which needs both a limit price (tag 44) and a stop price (tag 99).
 * ProcessOrder copies both from a BaseOrder, taking the limit from its Price and the stop from its
 * StopPrice. ProcessFixMessage throws if either is NaN, writes both with invariant formatting and
 * then calls OrderType_Order. Validate applies the same two checks, limit first. Recognition is
 * delegated to OrderType.BasicOrderTypeFromOrder.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    [DebuggerDisplay("{DisplayName} : {StopPrice}, {LimitPrice}")]
    public class OrderType_StopLimit : OrderType_Order, IOrderType_LimitPrice, IValidatable, IOrderType_StopPrice
    {
        #region members
        /// <summary>
        /// Both prices start as NaN, meaning not yet given; each must be set before sending.
        /// </summary>
        private double _LimitPrice = double.NaN;
        private double _StopPrice = double.NaN;
        #endregion
        public OrderType_StopLimit(InstrumentDefinitionClass def) : base(def) { }

        #region static members
        internal override string DisplayName { get { return "StopLimit"; } }
        internal override string OrderTypeID { get { return Type; } }
        #endregion

        #region message processing
        internal override void ProcessFixMessage(ref FixMessage Msg, InstrumentDefinitionClass Def)
        {
            // The limit is checked before the stop, so when both are missing the exception says
            // "Limit Price not set".
            if (double.IsNaN(LimitPrice))
            {
                throw new InvalidOperationException("Limit Price not set");
            }
            if (double.IsNaN(StopPrice))
            {
                throw new InvalidOperationException("Stop Price not set");
            }
            // tag 44
            Msg.Set(FixTag.Price, LimitPrice.ToString(CultureInfo.InvariantCulture));
            // tag 99
            Msg.Set(FixTag.StopPrice, StopPrice.ToString(CultureInfo.InvariantCulture));

            base.ProcessFixMessage(ref Msg, Def);
        }
        internal override void ProcessOrder(IOrder orgOrder)
        {
            if (orgOrder is BaseOrder)
            {
                BaseOrder o = (BaseOrder)orgOrder;
                // The stop and limit come from different order fields, StopPrice and Price.
                // Non-BaseOrder sources leave both unchanged.
                StopPrice = (double)o.StopPrice;
                LimitPrice = (double)o.Price;
            }
            base.ProcessOrder(orgOrder);
        }
        #endregion
        public static string Type
        {
            // Also used as OrderTypeID, so the type key and the order type ID are both "4".
            get { return "4"; }
        }
        public static OrderType CreateInstance(object[] o)
        {
            return new OrderType_StopLimit(o[0] as InstrumentDefinitionClass);
        }

        public static OrderType IsOrderType(IOrder orgOrder)
        {
            // Uses the shared OrderType.BasicOrderTypeFromOrder, not a local test.
            return OrderType.BasicOrderTypeFromOrder(orgOrder);
        }

        #region validation
        /// <summary>
        /// Gets or sets the limit price
        /// </summary>
        /// <value>A valid .NET double</value>
        public double LimitPrice
        {
            get
            {
                return _LimitPrice;
            }
            set
            {
                if (_LimitPrice != value)
                {
                    _LimitPrice = value;
                    // A NaN over NaN assignment still fires, since NaN never equals itself.
                    FireValidationChanged();
                }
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


        protected override bool Validate()
        {
            // Same order as sending: a missing limit is reported before a missing stop.
            if (double.IsNaN(LimitPrice))
            {
                _validationError = "Invalid Limit Price";
                return false;
            }
            if (double.IsNaN(StopPrice))
            {
                _validationError = "Invalid Stop Price";
                return false;
            }
            return base.Validate();
        }
        #endregion validation


    }
}
