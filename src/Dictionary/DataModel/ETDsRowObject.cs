/*
 * Holds one row of instrument data as plain strings, all supplied together through the
 * constructor, plus two permission flags that start unset and are assigned afterwards. Every text
 * value except the name can be replaced later through its setter.
 */
namespace CALRIRIX.Business.Dictionary.DataModel
{
    #region Using Directives

    using CALRIRIX.Business.Dictionary.Interfaces;

    #endregion

    public class ETDsRowObject : ISymbolProvider
    {
        #region Properties

        /// <summary>
        /// Kept as text rather than a bool and left null until a caller assigns it; the constructor
        /// does not set it.
        /// </summary>
        public string IsPermissioned { get; set; }

        public bool HasExchangePermission { get; set; }

        #endregion

        private string _symbol;

        private string _name;

        private string _isin;

        private string _currency;

        private string _exchange;

        private string _expiryDate;

        public ETDsRowObject(string symbol, string name, string isin, string currency, string exchange, string expiryDate)
        {
            _symbol = symbol;
            _name = name;
            _isin = isin;
            _currency = currency;
            _exchange = exchange;
            _expiryDate = expiryDate;
        }

        public string Symbol
        {
            get
            {
                return _symbol;
            }
            set
            {
                _symbol = value;
            }
        }

        /// <summary>
        /// Read-only, so the name can only be given through the constructor.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        public string ISIN
        {
            get => _isin;
            set => _isin = value;
        }

        public string Currency
        {
            get => _currency;
            set => _currency = value;
        }

        public string Exchange
        {
            get => _exchange;
            set => _exchange = value;
        }

        /// <summary>
        /// Stored exactly as given, without parsing, so the caller's date format is kept unchanged.
        /// </summary>
        public string ExpiryDate
        {
            get => _expiryDate;
            set => _expiryDate = value;
        }
    }
}
