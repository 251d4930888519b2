using System;
using System.Globalization;

namespace CALRIRIX.Business.TradeBook
{
	/// <summary>
	/// Matches orders placed before the end of the given local day.
	/// </summary>
	public sealed class OrderDateCondition : ConditionBase
	{
		readonly	DateTime	_date;

		/// <summary>
		/// The date is the local day which has to be included as well, thus +1 day for the filtering is applied
		/// </summary>
		public	OrderDateCondition(DateTime localDate)
		{	_date = localDate.Date.AddDays(1).Date;		}	
			
		public	override	string		ColumnName	{	get { return global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.v_Order_DateTime.ToString();	}	}
		
		public	override	string	ToSQL()
		{
			// The invariant culture keeps the date literal readable by the DataTable expression
			// parser, whatever the UI culture.
			return string.Format("[{0}]<#{1}#", global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.v_Order_DateTime, _date.ToString(CultureInfo.InvariantCulture));
		}
	
		public	override	string	Value	{	get	{	throw new NotSupportedException();	}	}
	}
}
