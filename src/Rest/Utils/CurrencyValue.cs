/*
 * Holds an optional decimal amount with an optional currency and keeps two formatted strings in
 * step with them, raising change notices through the inherited RaisePropertyChanged. Setting
 * Currency or Value first announces that property and then calls FormatDisplay, which rebuilds
 * Display from ToString and, when a currency is present, DisplayWhole from the currency's
 * formatter. Display and DisplayWhole can only be written from inside this class and announce a
 * change only when the text differs.
 */
namespace CALRIRIX.Business.Rest.Utils
{
    public class CurrencyValue : PropertyChangedBase
    {
        private CurrencyModel _currency;
        private decimal? _value;
        private string _display;
        private string _displayWhole;

        public CurrencyModel Currency
        {
            get { return _currency; }
            set
            {
                if (_currency != value)
                {
                    _currency = value;
                    RaisePropertyChanged("Currency");
                    FormatDisplay();
                }
            }
        }

        public decimal? Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    RaisePropertyChanged("Value");
                    FormatDisplay();
                }
            }
        }

        void FormatDisplay()
        {
            Display = ToString();
            
            if (Currency != null)
            {
                // The false flag is the only difference from the Display text, which ToString
                // builds with true.
                DisplayWhole = Currency.FormatValue(_value, false);
            }
        }

        /// <summary>
        /// Passing null leaves Display unset, because the Currency setter sees no change and skips
        /// FormatDisplay.
        /// </summary>
        public CurrencyValue(CurrencyModel currency)
        {
            Currency = currency;
        }

        public CurrencyValue()
        {
            
        }

        public override string ToString()
        {
            // With no currency the raw decimal is printed, and a null value with no currency gives
            // an empty string.
            return Currency != null ? Currency.FormatValue(_value, true) : (_value.HasValue ? _value.Value.ToString() : string.Empty);
        }

        public string Display
        {
            get { return _display; }
            private set
            {
                if (_display != value)
                {
                    _display = value;
                    RaisePropertyChanged("Display");
                }
            }
        }

        public string DisplayWhole
        {
            get { return _displayWhole; }
            private set
            {
                if (_displayWhole != value)
                {
                    _displayWhole = value;
                    RaisePropertyChanged("DisplayWhole");
                }
            }
        }
    }
}
