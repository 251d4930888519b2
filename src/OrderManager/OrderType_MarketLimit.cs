/*
 * Describes an order priced at a fixed limit and sent with execution instruction P, built either
 * from an instrument definition or from an existing order. IsOrderType recognises an incoming
 * BaseOrder by OrdType "P" plus a non-empty price text, builds an instance with no instrument, and
 * copies the price through ProcessOrder. When the order is sent, ProcessFixMessage writes the
 * price and instruction, then passes the message to OrderType_Order to add routing and market
 * prices. Validation and sending both require LimitPrice to be set.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.OrderManager
{
    /// <summary>
    /// "Market Limit" order type.  Should be renamed "Limit (Pegged)" 
    /// </summary>
    [DebuggerDisplay("{DisplayName} : {LimitPrice}")]
    public class OrderType_MarketLimit : OrderType_Order, IOrderType_LimitPrice, IValidatable
    {
        #region ------------------- static members -------------------
        internal override string DisplayName { get { return "Limit(Pegged)"; } }
        internal override string OrderTypeID { get { return "P"; } }
        #endregion ------------------- static members -------------------

        #region ------------------- members -------------------

        /// <summary>
        /// NaN means no limit price has been given. Both sending and validation treat NaN as
        /// missing.
        /// </summary>
        private double _LimitPrice = double.NaN;

        #endregion ------------------- members -------------------

        public OrderType_MarketLimit(InstrumentDefinitionClass def) : base(def) { }

        #region ---------- message processing -----------

        internal override void ProcessFixMessage(ref FixMessage Msg, InstrumentDefinitionClass Def)
        {
            // Sending without a price throws, whereas Validate only reports the problem. Callers
            // are expected to validate before building the message.
            if (double.IsNaN(LimitPrice))
            {
                throw new InvalidOperationException("Limit Price not set");
            }

            // tag 44 Price
            Msg.Set(FixTag.Price, LimitPrice.ToString(CultureInfo.InvariantCulture));

            // tag 18 exec instructions
            Msg.Set(FixTag.ExecInst, "P");

            // Runs after the price and instruction are set, so the base adds TargetCompID and the
            // known bid/offer to the same message.
            base.ProcessFixMessage(ref Msg, Def);
        }
        internal override void ProcessOrder(IOrder orgOrder)
        {
            if (orgOrder is BaseOrder)
            {
                BaseOrder o = (BaseOrder)orgOrder;
                // Only BaseOrder sources carry a price here. Any other IOrder leaves LimitPrice as
                // it was, before the base processing runs.
                LimitPrice = (double)o.Price;
            }
            base.ProcessOrder(orgOrder);
        }

        #endregion ---------- message processing -----------

        public static string Type
        {
            get { return "2P"; }
        }

        public static OrderType CreateInstance(object[] o)
        {
            return new OrderType_MarketLimit(o[0] as InstrumentDefinitionClass);
        }

        public static OrderType IsOrderType(IOrder orgOrder)
        {
            BaseOrder o = orgOrder as BaseOrder;
            if (o != null)
            {
                // Matches on OrdType "P" and a price string that is neither null nor empty.
                // ExecInst and PegScope are not checked. A "P" order with Price text "0" still
                // matches, and LimitPrice becomes 0.
                if ((o.OrderTypeAsString == "P") && (!string.IsNullOrEmpty(o.PriceAsString)))
                {
                    // Exec instruction not used in order type                    
                    OrderType ot = new OrderType_MarketLimit(null);
                    if (ot != null)
                        ot.ProcessOrder(orgOrder);
                    return ot;
                }
            }
            return null;
        }

        #region ------------------- Limit Price -------------------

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
                // NaN never compares equal, so assigning NaN while already NaN still counts as a
                // change and raises FireValidationChanged.
                if (_LimitPrice != value)
                {
                    _LimitPrice = value;
                    FireValidationChanged();
                }
            }
        }
        #endregion ------------------- Limit Price -------------------

        /// <summary>
        /// A NaN limit fails with "Invalid Limit Price" before any base checks run.
        /// </summary>
        protected override bool Validate()
        {
            if (double.IsNaN(LimitPrice))
            {
                _validationError = "Invalid Limit Price";
                return false;
            }
            return base.Validate();
        }

    }
}
