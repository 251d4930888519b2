/*
 * An OTC grid row combining several kinds of state. It keeps scaled bid, ask, high and low, plus
 * an unscaled net change that drives the tick colour. It also carries market name, epic,
 * instrument type and a formatted period, all set from the instrument at Init. A deal state is
 * derived from each quote's market status. Every L1Update assignment copies the quote through the
 * property setters, and each setter stores and raises PropertyChanged (via NotifyParent) only when
 * its value changes.
 */
using System.Collections.Generic;
using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.Pricing.L1;
using CALRIRIX.Business.Pricing.Common;
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business.Dictionary.DataModel
{
    public class OTCDERowObject : ScaledDERowObject
    {
        /// <summary>
        /// The deal state shown for the market. Live quotes set it only through
        /// ConvertMarketStatus.
        /// </summary>
        public enum OTCDealState { Closed, Call, Deal, Edit }

        private double _net = double.NaN;
        private double _high = double.NaN;
        private double _low = double.NaN;

        private PriceUpdateL1 _cachedL1Update;
        private string _market;
        private string _period;
        private string _time;
        private string _instrumentType;
        /// <summary>
        /// Starts as Closed, which is also the state any unmapped market status produces.
        /// </summary>
        private OTCDealState _dealState = OTCDealState.Closed;

        public OTCDERowObject() : base()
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
                // A null update, or the same instance again, leaves every field untouched.
                if (ReferenceEquals(_cachedL1Update, value) || value == null)
                    return;

                _cachedL1Update = value;
                Net = _cachedL1Update.L1.LastPriceNetChangeOnDay;
                Bid = _cachedL1Update.L1.BestBid;
                Ask = _cachedL1Update.L1.BestAsk;
                High = _cachedL1Update.L1.TradeHigh;
                Low = _cachedL1Update.L1.TradeLow;
                // Unlike the futures row, a quote with no update time sets Time to null.
                Time = _cachedL1Update.L1.UpdateTime;
                // Recomputed from every quote, so a market status change raises OTCState.
                OTCState = ConvertMarketStatus(_cachedL1Update.L1.MarketStatus);
            }
        }

        public string Market 
        {
          get => _market;
          set
          {
            if (_market != value)
            {
              _market = value;
              NotifyParent(nameof(Market));
            }
          } 
        }

    /// <summary>
    /// Every property event of this row goes through here to the base NotifyPropertyChanged.
    /// </summary>
    private void NotifyParent(string v)
        {
          NotifyPropertyChanged(v);
        }

        public OTCDealState OTCState
        {
            get => _dealState;
            private set
            {
                if (_dealState != value)
                {
                    _dealState = value;
                    NotifyParent(nameof(OTCState));
                }
            }
        }

        public string Period
        {
            get => _period;
            // Private, so only InitBasedOnInstrument sets the period.
            private set
            {
                if (_period != value)
                {
                    _period = value;
                    NotifyParent(nameof(Period));
                }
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
                    // Example: if net goes from 1.5 to 1.2, Tick sees a fall and TickColor turns
                    // red.
                    Tick = _net;
                    NotifyParent(nameof(Net));
                }
            }
        }

        public override double High
        {
            get { return _high; }
            set
            {
                // Compared and stored after scaling with the row's Symbol, IsOTC and ScaleVal.
                if (double.IsNaN(_high) || _high != Scaler.ScalePrice(Symbol, IsOTC, value, ScaleVal))
                {
                    _high = Scaler.ScalePrice(Symbol, IsOTC, value, ScaleVal);
                    NotifyParent(nameof(High));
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
                    NotifyParent(nameof(Low));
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
                    NotifyParent(nameof(Time));
                }
            }
        }

        public string InstrumentType
        {
            get => _instrumentType;
            set
            {
                if (_instrumentType != value)
                {
                    _instrumentType = value;
                    NotifyParent(nameof(InstrumentType));
                }
            }
        }

        /// <summary>
        /// Called through ScaledDERowObject.Init. Each assignment below raises PropertyChanged only
        /// if it differs from the current value, and the period text comes from the instrument's
        /// strategy description via PeriodFormatter.
        /// </summary>
        protected override void InitBasedOnInstrument(SymbolSearchResultElement theInstrument)
        {
            base.InitBasedOnInstrument(theInstrument);
            Market = theInstrument.Name;
            Epic = theInstrument.Symbol;
            InstrumentType = theInstrument.InstrumentType;
            Period = PeriodFormatter.ParseAndFormatPeriod(theInstrument.StrategyDescription);
        }

        /// <summary>
        /// Maps Call to Call, Open to Deal and Edit to Edit. Every other status maps to Closed.
        /// </summary>
        private OTCDealState ConvertMarketStatus(MarketStatus status)
        {
            switch (status)
            {
                case MarketStatus.Call:
                    return OTCDealState.Call;
                case MarketStatus.Open:
                    return OTCDealState.Deal;
                case MarketStatus.Edit:
                    return OTCDealState.Edit;
                default:
                    return OTCDealState.Closed;
            }
        }
    }
}
