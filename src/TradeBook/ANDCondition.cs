using System;

namespace CALRIRIX.Business.TradeBook
{
	// Container class for logical AND condition
    public sealed class ANDCondition : ConditionListBase
	{
		/// <summary>
		/// An AND of several columns has no single column name.
		/// </summary>
		public	override	string	ColumnName	{	get { throw new NotSupportedException(); }	}

		/// <summary>
		/// Children are joined with AND, each wrapped in parentheses.
		/// </summary>
		public override string ToSQL()
		{
			return ToSQL("AND");
		}	
	}
}
