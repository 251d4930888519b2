/*
 * An FX grid row that adds bid and ask volumes to the shared scaled row and drives the tick colour
 * from the ask price. Each L1Update assignment copies the quote's best bid, ask and volumes
 * through the property setters. Those setters scale prices where needed and raise PropertyChanged
 * only for values that changed.
 */
using System.Collections.Generic;
using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.Pricing.L1;
using CALRIRIX.GeneralFunctionLibrary.Extension;

namespace CALRIRIX.Business.Dictionary.DataModel
{
    public class FXDERowObject : ScaledDERowObject
    {
        private PriceUpdateL1 _cachedL1Update;
        private decimal _bidVol;
        private decimal _askVol;
        private double _ask;

        public override PriceUpdateL1 L1Update
        {
            get
            {
                return _cachedL1Update;
            }
            set
            {
                // A null update, or the same object assigned again, is ignored, so a quote changed
                // in place and then re-assigned does not refresh the row.
                if (ReferenceEquals(_cachedL1Update, value) || value == null)
                    return;
            
                _cachedL1Update = value;
                Bid = _cachedL1Update.L1.BestBid;
                Ask = _cachedL1Update.L1.BestAsk;
                BidVol = _cachedL1Update.L1.BestBidVolume;
                AskVol = _cachedL1Update.L1.BestAskVolume;
            }
        }

        public override double Ask
        {
            get { return _ask; }
            protected set
            {
                // The check is made against the scaled price, so a raw ask that scales to the
                // stored value raises no event.
                if (double.IsNaN(_ask) || _ask != Scaler.ScalePrice(Symbol, IsOTC, value, ScaleVal))
                {
                    var theScaledAsk = Scaler.ScalePrice(Symbol, IsOTC, value, ScaleVal);
                    _ask = theScaledAsk;

                    // The scaled ask is compared with the previous tick: a lower ask turns
                    // TickColor red and a higher one turns it blue.
                    Tick = theScaledAsk; //sets the colour
                    NotifyPropertyChanged(nameof(Ask));
                }
            }
        }

        public decimal BidVol
        {
            get => _bidVol;
            private set
            {
                if (_bidVol.IsMinValue() || _bidVol != value)
                {
                    _bidVol = value;
                    NotifyPropertyChanged(nameof(BidVol));
                }
            }
        }

        public decimal AskVol
        {
            get => _askVol;
            private set
            {
                if (_askVol.IsMinValue() || _askVol != value)
                {
                    _askVol = value;
                    NotifyPropertyChanged(nameof(AskVol));
                }
            }
        }

        protected override void InitBasedOnInstrument(SymbolSearchResultElement theInstrument)
        {
            base.InitBasedOnInstrument(theInstrument);
            // FX rows take their Epic from the instrument symbol.
            Epic = theInstrument.Symbol;
        }
    }
}
