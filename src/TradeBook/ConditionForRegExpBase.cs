using System;

namespace CALRIRIX.Business.TradeBook
{
	/// <summary>
	/// Simplified regular expression condition:
	/// - only the whole value supported with '*' at the end, or string with '*' at the end or empty string to list everything
	/// - Comma separation is not supported, the expression is considered as whole.
	/// </summary>
	public 	abstract class ConditionForRegExpBase : ConditionBase, IConditionForRegExp	
	{
		readonly	TradeBookDataSet.OrdersDataTable.EColumns	_column;
		readonly	string	_value;
		/// <summary>
		/// The value is stored as given. ToSQL calls Replace on it, so a null value throws there.
		/// </summary>
		protected	ConditionForRegExpBase(TradeBookDataSet.OrdersDataTable.EColumns column, string value)
		{
			_column = column;
			_value = value;		}

		public	override	string	Value	{	get	{	return _value;	}	}
		public	override	string	ColumnName	{	get { return _column.ToString();	}	}
		
		/// <summary>
		/// Brackets and stars in the value are escaped so they match literally, and only the
		/// appended '*' acts as a wildcard. For example "AB*" becomes LIKE 'AB[*]*'.
		/// </summary>
		public	override	string 	ToSQL()
		{
			// '*' means anything between 0-n characters
			return string.Format("[{0}] LIKE '{1}*'", _column, _value.Replace("'", "''").Replace("[", "[[]").Replace("*", "[*]"));	
		}
	}
}
