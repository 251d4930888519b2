/*
 * Matches orders whose v_Last_Update falls on the given calendar day. The constructor truncates
 * the date to midnight, and ToSQL emits a half-open range from that day up to, but not including,
 * the next day. Both bounds use invariant-culture # date literals.
 */
using System;
using System.Globalization;

namespace CALRIRIX.Business.TradeBook
{
	public sealed class LastUpdateCondition : ConditionBase
		{
		readonly	DateTime	_date;
		
		public	LastUpdateCondition(DateTime localDate)
		{	_date = localDate.Date;			}	
			
		public	override	string		ColumnName	{	get { return global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.v_Last_Update.ToString();	}	}

		public	override	string	ToSQL()
		{
			return string.Format("[{0}]>=#{1}# AND [{0}]<#{2}#", global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.v_Last_Update, _date.ToString(CultureInfo.InvariantCulture), _date.AddDays(1).ToString(CultureInfo.InvariantCulture));
		}
	
		public	override	string	Value	{	get	{	throw new NotSupportedException();	}	}
	}	
}
