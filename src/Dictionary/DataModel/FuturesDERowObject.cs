/*
 * A futures grid row that tracks day net change, high, low and update time on top of the scaled
 * bid and ask. Assigning L1Update copies each quote field through its property. Bid, ask, high and
 * low pass through the shared scaler using the row's Symbol, IsOTC and ScaleVal, so those must be
 * set before prices arrive. Net is stored unscaled and also feeds Tick, so the row's colour
 * follows the direction of the net change rather than the price.
 */
using System.Collections.Generic;
using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.Pricing.L1;

namespace CALRIRIX.Business.Dictionary.DataModel
{
    public class FuturesDERowObject : ScaledDERowObject
    {
        /// <summary>
        /// Because the fields start empty or NaN, the first real value always differs from them and
        /// raises PropertyChanged.
        /// </summary>
        private string _time = string.Empty;
        private double _net = double.NaN;
        private double _high = double.NaN;
        private double _low = double.NaN;
        private PriceUpdateL1 _cachedL1Update;

        public override PriceUpdateL1 L1Update
        {
            get
            {
                return _cachedL1Update;
            }
            set
            {
                // Null updates are skipped, and so are re-sends of the same instance.
                if (ReferenceEquals(_cachedL1Update, value) || value == null)
                    return;

                _cachedL1Update = value;
                Net = _cachedL1Update.L1.LastPriceNetChangeOnDay;
                Bid = _cachedL1Update.L1.BestBid;
                Ask = _cachedL1Update.L1.BestAsk;
                High = _cachedL1Update.L1.TradeHigh;
                Low = _cachedL1Update.L1.TradeLow;
                // A quote with no update time keeps the previous Time instead of clearing it.
                Time = _cachedL1Update.L1.UpdateTime ?? Time;
            }
        }

        public override double Net
        {
            get { return _net; }
            set
            {
                if (double.IsNaN(_net) || _net != value)
                {
                    _net = value;
                    // Example: if the net change moves from -0.5 to 0.25, Tick sees a rise and
                    // sets TickColor blue. A NaN net leaves the last tick and its colour as they
                    // were.
                    Tick = _net;
                    NotifyPropertyChanged(nameof(Net));
                }
            }
        }

        public override double High
        {
            get { return _high; }
            set
            {
                // The value is compared after scaling and stored scaled, so High and Low use the
                // same units as Bid and Ask.
                if (double.IsNaN(_high) || _high != Scaler.ScalePrice(Symbol, IsOTC, value, ScaleVal))
                {
                    _high = Scaler.ScalePrice(Symbol, IsOTC, value, ScaleVal);
                    NotifyPropertyChanged(nameof(High));
                }
            }
        }

        public override double Low
        {
            get { return _low; }
            set
            {
                if (double.IsNaN(_low) || _low != Scaler.ScalePrice(Symbol, IsOTC, value, ScaleVal))
                {
                    _low = Scaler.ScalePrice(Symbol, IsOTC, value, ScaleVal);
                    NotifyPropertyChanged(nameof(Low));
                }
            }
        }

        public string Time
        {
            get => _time;
            private set
            {
                if (_time != value)
                {
                    _time = value;
                    NotifyPropertyChanged(nameof(Time));
                }
            }
        }

        protected override void InitBasedOnInstrument(SymbolSearchResultElement theInstrument)
        {
            base.InitBasedOnInstrument(theInstrument);
            // Futures rows take their Epic from the instrument symbol.
            Epic = theInstrument.Symbol;
        }
    }
}
