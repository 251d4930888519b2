/*
 * Holds the settings of one hedge order as strings given to the constructor: symbol, direction,
 * size, price, account, exposure id, currency, order type and time in force. None of these can
 * change after construction, and no value is checked or parsed here, so callers get back exactly
 * the text they passed in. Only the instrument definition can be set later, and it stays null
 * until something assigns it.
 */
namespace CALRIRIX.Business.Hedging
{
	public class ExposureHedgeDefinition
	{
		readonly string _account;
		readonly string _exposureId;
		readonly string _currency;
		readonly string _direction;
		readonly string _price;
		readonly string _size;
		readonly string _symbol;
		readonly string _orderType;
		readonly string _timeInForce;
		InstrumentDefinitionClass _instrumentDefinition;

		public ExposureHedgeDefinition(
			string symbol,
			string direction,
			string size,
			string price,
			string account,
			string exposureId,
			string currency,
			string orderType,
			string timeInForce
			)
		{
			_symbol = symbol;
			_direction = direction;
			_size = size;
			_price = price;
			_account = account;
			_exposureId = exposureId;
			_currency = currency;
			_orderType = orderType;
			_timeInForce = timeInForce;
		}

		public string Currency
		{
			get
			{
				return _currency;
			}
		}

		public string Symbol
		{
			get
			{
				return _symbol;
			}
		}

		public string Direction
		{
			get
			{
				return _direction;
			}
		}

		public string Size
		{
			get
			{
				return this._size;
			}
		}

		public string Price
		{
			get
			{
				return _price;
			}
		}

		public string Account
		{
			get
			{
				return _account;
			}
		}

		public string ExposureId
		{
			get
			{
				return _exposureId;
			}
		}

        public string OrderType
        {
            get
            {
                return _orderType;
            }
        }

        public string TimeInForce
        {
            get
            {
                return _timeInForce;
            }
        }

        /// <summary>
        /// The only member that can change; the getter returns whatever was last assigned, or null
        /// if nothing was, and never loads a value itself.
        /// </summary>
        public InstrumentDefinitionClass InstrumentDefinition
		{
			get
			{
				return _instrumentDefinition;
			}
			set
			{
				_instrumentDefinition = value;
			}
		}

		/// <summary>
		/// Returns the assembly-qualified name, which Type.GetType can resolve back to this class
		/// from another assembly.
		/// </summary>
		public static string MyType()
		{
			return typeof(ExposureHedgeDefinition).AssemblyQualifiedName;
		}
	}
}
