/*
 * Shared base for pegged orders whose tag 18 instruction comes from the subclass's ExecInstance.
 * The order carries a peg offset, plus an optional limit price. ProcessOrder copies the offset and
 * any non-zero price from a BaseOrder. ProcessFixMessage writes the price if set, then tag 211 and
 * tag 18, and then calls OrderType_Order. All subclasses share order type ID "P" unless they
 * override it.
 */
using System;
using System.Globalization;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    public abstract class OrderType_Pegged : OrderType_Order, IOrderType_PegDifference, IOrderType_LimitPrice, IValidatable
    {
        #region ---------- static members ----------

        /// <summary>
        /// Each subclass supplies its own tag 18 value here: P (market), M (mid), R (primary).
        /// </summary>
        public abstract string ExecInstance { get; }

        internal override string OrderTypeID { get { return "P"; } }

        #endregion ---------- static members ----------

        #region ---------- members ----------

        /// <summary>
        /// Starts at 0 rather than NaN, so an order that never sets a peg difference passes
        /// validation and sends an offset of 0.
        /// </summary>
        private double _pegdifference = (double)0;
        /// <summary>
        /// Optional: NaN means no cap, and tag 44 is then omitted.
        /// </summary>
        private double _LimitPrice = double.NaN;

        #endregion ---------- members ----------

        #region ---------- constructor ----------

        public OrderType_Pegged(InstrumentDefinitionClass def)
            : base(def)
        {
        }

        #endregion ---------- constructor ----------

        #region ---------- message processing ----------

        internal override void ProcessFixMessage(ref FixMessage Msg, InstrumentDefinitionClass Def)
        {
            // Fires only if PegDifference was explicitly set to NaN, since the default is 0.
            if (double.IsNaN(PegDifference))
            {
                throw new InvalidOperationException("Difference not set");
            }

            // tag 44 Price
            if (!double.IsNaN(LimitPrice))
            {
                // Omitted when NaN, so a pegged order may go out with no price tag.
                Msg.Set(FixTag.Price, LimitPrice.ToString(CultureInfo.InvariantCulture));
            }

            // tag 211 Peg Difference
            Msg.Set(FixTag.PegOffsetValue, PegDifference.ToString(CultureInfo.InvariantCulture));

            // tag 18 exec instructions
            Msg.Set(FixTag.ExecInst, ExecInstance);

            // Called last so the base can add TargetCompID and market prices after the pegged
            // tags.
            base.ProcessFixMessage(ref Msg, Def);
        }
        internal override void ProcessOrder(IOrder orgOrder)
        {
            if (orgOrder is BaseOrder)
            {
                BaseOrder o = (BaseOrder)orgOrder;
                // A price of 0 is treated as "no limit" and leaves LimitPrice unchanged, NaN by
                // default. The peg difference is copied unconditionally, including 0.
                if (o.Price != 0)
                {
                    LimitPrice = (double)o.Price;
                }
                PegDifference = (double)o.PegDifference;
            }
            base.ProcessOrder(orgOrder);
        }

        #endregion ---------- message processing ----------

        #region ------------------- Peg/Limit Price -------------------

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
                // NaN is never equal to itself, so setting NaN over NaN still raises a validation
                // change.
                if (_LimitPrice != value)
                {
                    _LimitPrice = value;
                    FireValidationChanged();
                }
            }
        }
        #endregion ------------------- Peg/Limit Price -------------------


        #region ------------------- Peg Difference -------------------
        /// <summary>
        /// checks if the Peg Difference is valid.
        /// </summary>
        /// <returns></returns>
        protected override bool Validate()
        {
            // Only the peg difference is checked. A NaN LimitPrice is valid for pegged orders.
            if (double.IsNaN(PegDifference))
            {
                _validationError = "Invalid Peg Difference";
                return false;
            }
            return base.Validate();
        }

        public double PegDifference
        {
            get
            {
                return _pegdifference;
            }
            // Unlike LimitPrice, this assignment does not call FireValidationChanged.
            set
            {
                _pegdifference = value;
            }
        }

        #endregion ------------------- Peg Difference -------------------

    }
}
