/*
 * A row that shows scaled bid and ask together with bid and ask volumes and the quote's update
 * time. It takes its Epic from the instrument name rather than the symbol. Assigning L1Update
 * copies the quote through setters that raise PropertyChanged only on change. Ask is not
 * overridden here, so this row never updates Tick or its colour.
 */
using System.Collections.Generic;
using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.Pricing.L1;
using CALRIRIX.GeneralFunctionLibrary.Extension;

namespace CALRIRIX.Business.Dictionary
{
    public class HSDERowObject : DataModel.ScaledDERowObject
    {
        private PriceUpdateL1 _cachedL1Update;
        private string _time = null;
        /// <summary>
        /// Volumes start at decimal.MinValue rather than zero, so a first quote volume of zero
        /// still differs from the stored value and notifies.
        /// </summary>
        private decimal _bidVol = decimal.MinValue;
        private decimal _askVol = decimal.MinValue;

        public HSDERowObject() : base()
        {
        }


        public override PriceUpdateL1 L1Update
        {
            get
            {
                return _cachedL1Update;
            }
            set
            {
                // A null update, or the same instance re-assigned, is ignored.
                if (ReferenceEquals(_cachedL1Update, value) || value == null)
                    return;

                _cachedL1Update = value;
                Bid = _cachedL1Update.L1.BestBid;
                Ask = _cachedL1Update.L1.BestAsk;
                BidVol = _cachedL1Update.L1.BestBidVolume;
                AskVol = _cachedL1Update.L1.BestAskVolume;
                // A null UpdateTime is stored as null.
                Time = _cachedL1Update.L1.UpdateTime;
            }
        }

        protected override void InitBasedOnInstrument(SymbolSearchResultElement theInstrument)
        {
            base.InitBasedOnInstrument(theInstrument);
            // Unlike the FX and futures rows, Epic here comes from the instrument name.
            Epic = theInstrument.Name;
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
    }

}
