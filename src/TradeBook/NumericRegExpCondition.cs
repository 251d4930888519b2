/*
 * Filters numeric order columns (size, filled size, remaining size, price, average price and stop
 * price) by a simple comparison expression. Each sealed subclass only fixes the column, and the
 * shared ToSQL replaces the base's prefix-match rendering with a comparison.
 */
using System;

namespace CALRIRIX.Business.TradeBook
{
	public	abstract	class NumericRegExpCondition	: ConditionForRegExpBase
	{
		protected NumericRegExpCondition(	TradeBookDataSet.OrdersDataTable.EColumns	column, 
											string expression) 
			: base(column, expression)
		{
		}

		/// <summary>
		/// Picks the operator from the text. Any '&gt;' gives greater-than, otherwise any '&lt;'
		/// gives less-than, otherwise the test is equality with '=' stripped; apostrophes are
		/// doubled first. On inv_Size, '&gt;100' gives [inv_Size]&gt;100, '&gt;=5' gives
		/// [inv_Size]&gt;=5 because only '&gt;' is stripped, and '7' gives [inv_Size]=7.
		/// </summary>
		public override string ToSQL()
		{
			string	expression = this.Value.Replace("'", "''");
			if	( expression.Contains( ">" ) )
				return string.Format("[{0}]>{1}", ColumnName, expression.Replace(">", string.Empty));			
			else if ( Value.Contains("<")  )
				return string.Format("[{0}]<{1}", ColumnName, expression.Replace("<", string.Empty));			
			return string.Format("[{0}]={1}", ColumnName, expression.Replace("=", string.Empty));			
		}
	}

	public	sealed	class	SizeCondition	:	NumericRegExpCondition
	{
		public SizeCondition(string expression) 
			: base(global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.inv_Size, expression)
		{
		}
	}	

	public	sealed	class	SizeFilledCondition	:	NumericRegExpCondition
	{
		public SizeFilledCondition(string expression) 
			: base(global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.inv_Size_filled, expression)
		{
		}
	}	

	public	sealed	class	SizeLeftCondition	:	NumericRegExpCondition
	{
		public SizeLeftCondition(string expression) 
			: base(global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.inv_Size_left, expression)
		{
		}
	}	

	public	sealed	class	PriceCondition	:	NumericRegExpCondition
	{
		public PriceCondition(string expression) 
			: base(global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.inv_Price, expression)
		{
		}
	}	

	public	sealed	class	AveragePriceCondition	:	NumericRegExpCondition
	{
		public AveragePriceCondition(string expression) 
			: base(global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.inv_Avg_Price, expression)
		{
		}
	}	

	public	sealed	class	StopPriceCondition	:	NumericRegExpCondition
	{
		public StopPriceCondition(string expression) 
			: base(global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.inv_Stop_Price, expression)
		{
		}
	}	
}
