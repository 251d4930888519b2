using System;
using System.Globalization;
using CALRIRIX.Business.TradeBook.DataModel;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.OrderManager
{
    /// <summary>
    /// Base for OTC orders. One price is stored, and subclasses give it meaning, such as the stop
    /// price.
    /// </summary>
    public abstract class OrderType_OTC : OrderType_Order
    {
        private double _Price = double.NaN;

        /// <summary>
        /// Initializes a new instance of the <see cref="OrderType_OTC"/> class.
        /// Used when creating an order_ot from a position
        /// </summary>
        /// <param name="pos">The pos.</param>
        protected OrderType_OTC(PositionDefinition pos) : base(null)
        {
            // Calls a virtual method from the constructor, so subclass overrides run before the
            // subclass constructor body.
            this.ProcessOrder(pos);
        }
        protected OrderType_OTC(InstrumentDefinitionOTC def) : base(def) { }

        protected double Price
        {
            get
            {
                return _Price;
            }
            set
            {
                if (_Price != value)
                {
                    _Price = value;
                    FireValidationChanged();
                }
            }
        }
        internal override void ProcessFixMessage(ref FixMessage Msg, InstrumentDefinitionClass Def)
        {
            // The default scale factor is decimal 1.0, which is 10 with a scale of 1. The
            // instrument's factor is used only in equities form. Example: price 250 with factor
            // 100 sends 2.5.
            decimal scaleFactor = new decimal(10, 0, 0, false, 1);
            if (this.IsInEquitiesForm)
            {
                InstrumentDefinitionOTC iDef = this.Instrument as InstrumentDefinitionOTC;
                if (iDef != null)
                {
                    scaleFactor = iDef.ScaleFactor;
                }
            }

            Msg.Set(FixTag.Price, (Price / Convert.ToDouble(scaleFactor)).ToString(CultureInfo.InvariantCulture));
            base.ProcessFixMessage(ref Msg, Def);
            // Set after the base call on purpose, so that it overwrites the exchange ID the base
            // writes to TargetCompID.
            Msg.Set(FixTag.TargetCompID, "XCON_TRADING"); //Export broker check on vanilla form mandates field only for these exchanges.
        }
        internal override void ProcessOrder(IOrder orgOrder)
        {
            if (orgOrder is PositionDefinition)
            {
                try
                {
                    PositionDefinition o = orgOrder as PositionDefinition;
                    // Parses with the invariant culture, matching the invariant formatting used when
                    // sending. A failure is logged and leaves the price unchanged.
                    Price = double.Parse(o.Price, CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {
                    // price was not parseable
                    CALRIRIX.GeneralFunctionLibrary.Logger.Logger.LogDebug("Error parsing price on Position", ex);
                }
            }
            else if (orgOrder is BaseOrder)
            {
                BaseOrder o = orgOrder as BaseOrder;
                Price = (double)o.Price;
            }
            base.ProcessOrder(orgOrder);

            // Time in force is taken from the working order only after the base has processed it.
            ProcessOrderWithTimeInForce(orgOrder);
        }

        private void ProcessOrderWithTimeInForce(IOrder orgOrder)
        {
            if (orgOrder is WorkingOrderDefinition)
            {
                TimeInForce = (orgOrder as WorkingOrderDefinition).GetTimeInForce();
                if (TimeInForce != null)
                    TimeInForce.ProcessOrder(orgOrder);

            }
        }

        protected override void OnTimeInForceChanged()
        {
            base.OnTimeInForceChanged();
        }
    }
}
