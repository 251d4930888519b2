/*
 * Holds one set of bid, ask, last, net change and relative change prices plus a scale factor.
 * Update overwrites all five prices and passes the scale factor through the ScaleFactor setter,
 * which normalizes it; Clear resets only the prices.
 */
using CALRIRIX.GeneralFunctionLibrary.Extension;

namespace CALRIRIX.Business.Alerts
{
    public class SimplePrices
    {
        private double _bid;
        private double _ask;
        private double _last;
        private double _netChange;
        private double _relChange;
        private decimal _scaleFactor;

        public double Bid
        {
            get
            {
                return this._bid;
            }
        }

        public double Ask
        {
            get
            {
                return this._ask;
            }
        }

        public double Last
        {
            get
            {
                return this._last;
            }
        }

        public double NetChange
        {
            get
            {
                return this._netChange;
            }
        }

        public double RelChange
        {
            get
            {
                return this._relChange;
            }
        }

        /// <summary>
        /// Example: assigning 0 or -2.5 stores 1, while assigning 0.01 stores 0.01.
        /// </summary>
        public decimal ScaleFactor
        {
            get
            {
                return _scaleFactor;
            }

            set
            {
                // Zero, the decimal minimum (the feed's "not set" marker) and any negative value
                // are replaced by 1; any other value is stored as given.
                if (!(!value.IsZero() && !value.IsMinValue()) || value < (decimal)0.0)
                    _scaleFactor = (decimal)1.0;
                else _scaleFactor = value;
            }
        }

        /// <summary>
        /// Leaves every field at its default, so ScaleFactor reads 0 until Update or the setter
        /// runs.
        /// </summary>
        public SimplePrices()
        {
        }

        public SimplePrices(double bid, double ask, double last, double net, double rel, decimal scalefactor)
        {
            // Every price starts at zero and the scale factor at 1 before Update runs.
            _bid = _ask = _last = _netChange = _relChange = 0;
            _scaleFactor = (decimal)1.0;
            this.Update(bid, ask, last, net, rel, scalefactor);
        }

        public SimplePrices Update(double bid, double ask, double last, double net, double rel, decimal scalefactor)
        {
            _bid = bid;
            _ask = ask;
            _last = last;
            _netChange = net;
            _relChange = rel;
            // Assigned through the property so the value is normalized rather than stored raw.
            this.ScaleFactor = scalefactor;

            // Returns the same instance so calls can be chained.
            return this;
        }

        public void Clear()
        {
            // The scale factor keeps its value; only the five prices go back to zero.
            _bid = _ask = _last = _netChange = _relChange = 0;
        }
    }
}
