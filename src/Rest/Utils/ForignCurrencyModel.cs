/*
 * Extends a currency with an exchange rate that raises a change notice when it changes.
 */
namespace CALRIRIX.Business.Rest.Utils
{
    public class ForignCurrencyModel : CurrencyModel
    {
        private decimal _exchangeRate;

        public ForignCurrencyModel()
        {
            
        }

        /// <summary>
        /// The currency argument must not be null, since its members are read to build the base;
        /// the rate is then set through the property.
        /// </summary>
        public ForignCurrencyModel(CurrencyModel currency, decimal exchangeRate) :
            base(currency.ISOCode, currency.Symbol, currency.SymbolLeading, currency.DecimalPlaces)
        {
            ExchangeRate = exchangeRate;
        }

        public decimal ExchangeRate
        {
            get { return _exchangeRate; }
            set
            {
                if (_exchangeRate != value)
                {
                    _exchangeRate = value; 
                    RaisePropertyChanged("ExchangeRate");
                   
                }
            }
        }
        
    }
}
