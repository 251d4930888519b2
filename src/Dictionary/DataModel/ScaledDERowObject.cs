/*
 * Base grid row for an instrument price. It holds the symbol and scaling settings and stores bid
 * and ask after passing them through one static PriceScaler shared by all rows, raising
 * PropertyChanged only for values that changed. Subclasses override L1Update to copy a quote into
 * these setters, and may override Net, High and Low, which here read NaN and ignore writes. Tick
 * keeps the last non-NaN tick and sets TickColor by direction. The grid reads colours through
 * GetBackColor and GetTextColor, with flashing timed by an injected FlashTimer.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using CALRIRIX.Business.Dictionary.Interfaces;
using CALRIRIX.Business.Instruments;
using CALRIRIX.Business.Pricing.L1;

namespace CALRIRIX.Business.Dictionary.DataModel
{
    public class ScaledDERowObject : IInstrumentPricingRow, ISymbolProvider, INotifyPropertyChanged
    {
        private double _bid = double.NaN;
        private double _ask = double.NaN;
        /// <summary>
        /// The default scale of 1 is passed to the scaler with every price.
        /// </summary>
        private double _scale = 1;
        private string _symbol = string.Empty;
        private string _epic;
        /// <summary>
        /// One scaler instance serves every row of every subclass.
        /// </summary>
        public static readonly IPriceScaler Scaler = new PriceScaler();
        private IFormatString _formatString;
        private string _symbolSfx;
        private bool _isOTC;
        private bool _isShare;
        private double _lastTick;
        private Color _tickColor;
        private FlashTimer _flashTimer;

        public string Symbol
        {
            get { return _symbol; }
            set { _symbol = value; }
        }

        public double ScaleVal
        {
            get { return _scale; }
            set { _scale = value; }
        }

        public IFormatString FormatString
        {
            get => _formatString;
            set { _formatString = value; }
        }

        /// <summary>
        /// Public entry point that dispatches to the subclass's InitBasedOnInstrument; the base
        /// version does nothing.
        /// </summary>
        public void Init(SymbolSearchResultElement data)
        {
            InitBasedOnInstrument(data);
        }

        /// <summary>
        /// A plain auto-property here with no fan-out. Subclasses replace it to push quote fields
        /// into the price setters.
        /// </summary>
        public virtual PriceUpdateL1 L1Update { get; set; }

        public double Bid
        {
            get { return _bid; }
            protected set
            {
                // Scaled with the Symbol, IsOTC and ScaleVal current at that moment, so changing
                // those later does not rescale prices already stored. The event is raised only
                // when the scaled value differs.
                if (double.IsNaN(_bid) || _bid != Scaler.ScalePrice(Symbol, IsOTC, value, ScaleVal))
                {
                    var scaledBid = Scaler.ScalePrice(Symbol, IsOTC, value, ScaleVal); 
                    _bid = scaledBid;
                    NotifyPropertyChanged(nameof(Bid));
                }
            }

            
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName = "")
        {
            // Does nothing when no listener is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string SymbolSfx
        {
            get => _symbolSfx;
            set { _symbolSfx = value; }
        }

        public bool IsOTC
        {
            get => _isOTC;
            set { _isOTC = value; }
        }

        public bool IsShare
        {
            get => _isShare;
            set { _isShare = value; }
        }

        public virtual double Ask
        {
            get { return _ask; }
            protected set
            {
                if (double.IsNaN(_ask) || _ask != Scaler.ScalePrice(Symbol, IsOTC, value, ScaleVal))
                {
                    var scaledAsk = Scaler.ScalePrice(Symbol, IsOTC, value, ScaleVal);
                    _ask = scaledAsk;
                    NotifyPropertyChanged(nameof(Ask));
                }
            }
        }

        public string Epic
        {
            get => _epic;
            protected set
            {
                if (_epic != value)
                {
                    _epic = value;
                    NotifyPropertyChanged(nameof(Epic));
                }
            }
        }
        /// <summary>
        /// Base rows have no net change, high or low: reads give NaN and writes are dropped.
        /// </summary>
        public virtual double Net {
            get => double.NaN;
            set { }
        }
        
        public virtual double High {
            get => double.NaN;
            set { }
        }
        
        public virtual double Low
        {
            get => double.NaN;
            set { }
        }

        protected virtual void InitBasedOnInstrument(SymbolSearchResultElement theInstrument)
        {
            
        }

        public bool Flash { get; set; }
        public double Tick
        {
            get
            {
                return _lastTick;
            }
            set
            {
                // The colour is compared against the previous tick before _lastTick is replaced. A
                // NaN value changes neither the colour nor the stored tick.
                SetTickColour(value);
                if(!double.IsNaN(value))
                    _lastTick = value;
            }
        }

        public Color TickColor { get => _tickColor;
            set => _tickColor = value;
        }

        public string IsPermissioned { get; set; }

        /// <summary>
        /// The grid's shared flash clock; a row without one never shows a flash.
        /// </summary>
        public FlashTimer FlashTimer
        {
            set { _flashTimer = value; }
        }

        /// <summary>
        /// Tells the view to redraw the tick cell and its colour from the row's current state.
        /// </summary>
        public void SetTickCells()
        {
            NotifyPropertyChanged(nameof(Tick));
            NotifyPropertyChanged(nameof(TickColor));
        }

        /// <summary>
        /// A flashing row shows its tick colour as background while the flash clock is in its on
        /// phase; otherwise Color.Empty leaves the grid's own colour.
        /// </summary>
        public Color GetBackColor(string cellName)
        {
            // cellName is ignored, so every cell of a flashing row takes the same background. With
            // Flash off, or the timer in its off phase, the grid's colour stays.
            return Flash && _flashTimer != null && _flashTimer.FlashOn ? TickColor : Color.Empty;
        }

        /// <summary>
        /// The tick cell is written in the tick colour; other cells keep the grid's colour.
        /// </summary>
        public Color GetTextColor(string cellName)
        {
            return cellName == nameof(Tick) ? TickColor : Color.Empty;
        }

        /// <summary>
        /// Example: last tick 1.2500 and new tick 1.2480 gives Red; 1.2500 to 1.2520 gives Blue. An
        /// equal value, a NaN value or a NaN last tick leaves TickColor unchanged. _lastTick starts
        /// at 0, so the first real tick is compared against zero.
        /// </summary>
        private void SetTickColour(double tickVal)
        {
            if (!double.IsNaN(tickVal) && (!double.IsNaN(_lastTick) && _lastTick != tickVal))
            {
                if (_lastTick > tickVal)
                {
                    TickColor = Color.Red;
                }
                else if (_lastTick < tickVal)
                {
                    TickColor = Color.Blue;
                }
                else
                {
                    TickColor = Color.Green;
                }
            }
        }
    }
}
