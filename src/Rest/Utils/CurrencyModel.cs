using System.Globalization;

namespace CALRIRIX.Business.Rest.Utils
{
    /// <summary>
    /// A currency as the REST models show amounts in it: ISO code, symbol, whether the symbol goes
    /// before the amount, and the number of decimal places.
    /// </summary>
    public class CurrencyModel : PropertyChangedBase
    {
        private string _isoCode;
        private string _symbol;
        private bool _symbolLeading;
        private int _decimalPlaces;

        public CurrencyModel()
        {
        }

        public CurrencyModel(string isoCode, string symbol, bool symbolLeading, int decimalPlaces)
        {
            _isoCode = isoCode;
            _symbol = symbol;
            _symbolLeading = symbolLeading;
            _decimalPlaces = decimalPlaces;
        }

        public string ISOCode
        {
            get { return _isoCode; }
            set
            {
                if (_isoCode != value)
                {
                    _isoCode = value;
                    RaisePropertyChanged("ISOCode");
                }
            }
        }

        public string Symbol
        {
            get { return _symbol; }
            set
            {
                if (_symbol != value)
                {
                    _symbol = value;
                    RaisePropertyChanged("Symbol");
                }
            }
        }

        public bool SymbolLeading
        {
            get { return _symbolLeading; }
            set
            {
                if (_symbolLeading != value)
                {
                    _symbolLeading = value;
                    RaisePropertyChanged("SymbolLeading");
                }
            }
        }

        public int DecimalPlaces
        {
            get { return _decimalPlaces; }
            set
            {
                if (_decimalPlaces != value)
                {
                    _decimalPlaces = value;
                    RaisePropertyChanged("DecimalPlaces");
                }
            }
        }

        /// <summary>
        /// The amount with thousands separators and the symbol on its side, the sign first: for
        /// example "-£1,234.50", or "-£1,235" without decimals. No amount gives an empty text.
        /// </summary>
        public string FormatValue(decimal? value, bool showDecimals)
        {
            if (!value.HasValue) return string.Empty;

            var places = showDecimals ? _decimalPlaces : 0;
            var amount = System.Math.Abs(value.Value).ToString("N" + places, CultureInfo.CurrentCulture);
            var sign = decimal.Round(value.Value, places) < 0 ? "-" : string.Empty;
            var symbol = _symbol ?? string.Empty;

            return _symbolLeading ? sign + symbol + amount : sign + amount + symbol;
        }
    }
}
