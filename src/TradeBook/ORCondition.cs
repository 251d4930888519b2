using System;

namespace CALRIRIX.Business.TradeBook
{
	// Container class for logical OR condition
    public sealed class ORCondition : ConditionListBase
	{
		public	override	string	ColumnName	{	get { throw new NotSupportedException(); }	}
		
		public override string ToSQL()
		{
			// Only the first child is checked. The IN list then assumes every child filters that
			// same column.
			if( Conditions.Count > 0 )
			{	// Optimization for predefined conditions:
				// If the OR condition contains list of compatible conditions, possible to optimize the SQL with IN clause  

				ConditionBase	firstCondition = Conditions[0];
				if	(firstCondition.IsOptimizationSupported)
					return ToOptimizedSQL(firstCondition.ColumnName);		
			}

			return ToSQL("OR");
		}	

		/// <summary>
		/// Always uses the IN form, with the column chosen by the caller.
		/// </summary>
		public	string	ToSqlWithCustomColumn(string columnName)
		{
			return ToOptimizedSQL(columnName);
		}
	}
}
