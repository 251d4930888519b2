/*
 * Filters orders by a tick-delta bucket label, turning the label into a numeric range on
 * inv_Ticks_Delta.
 */
namespace CALRIRIX.Business.TradeBook
{
	public sealed class TickDeltaCondition : ConditionForListBase
	{
		public const	string	TICKS_0	= "Touch Price";
		public const	string	TICKS_1	= "0-1%";
		public const	string	TICKS_2	= "1-2%";
		public const	string	TICKS_3	= "2-3%";
		public const	string	TICKS_4	= "3-4%";
		public const	string	TICKS_5PLUS	= "> 4%";
		public const	string	TICKS_NA	= "N/A";
		
		public TickDeltaCondition(SelectionType selectionType, string value) : base(global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.inv_Ticks_Delta, selectionType, value)
		{
		}	

		/// <summary>
		/// This is off because an IN list would compare the bucket label itself rather than the
		/// range the label maps to.
		/// </summary>
		public	override	bool	IsOptimizationSupported	{	get{	return false;	}	}
		
		/// <summary>
		/// None or an unknown label gives false. Otherwise the label picks a suffix, so 1-2% gives
		/// ([inv_Ticks_Delta]&gt;1 AND [inv_Ticks_Delta]&lt;=2), Touch Price tests =0 and &gt; 4%
		/// caps at 100. N/A tests equality with double.MaxValue, written in R format so the literal
		/// parses back to the same double.
		/// </summary>
		public override string ToSQL()
		{
			if	(SelectionType == SelectionType.None)
				return "false";

			string	newValue = null;
            switch (Value)
			{
				case	TICKS_0: 	newValue = @"=0"; 						                break;
				case	TICKS_1: 	newValue = $">0 AND [{ColumnName}]<=1";			break;
				case	TICKS_2: 	newValue = $">1 AND [{ColumnName}]<=2";			break;
				case	TICKS_3: 	newValue = $">2 AND [{ColumnName}]<=3"; 			break;
				case	TICKS_4: 	newValue = $">3 AND [{ColumnName}]<=4"; 			break;
				case	TICKS_5PLUS:newValue = $">4 AND [{ColumnName}]<=100"; 			break;
				case	TICKS_NA: 	newValue = "="+double.MaxValue.ToString("R", System.Globalization.CultureInfo.InvariantCulture); break;
			}
			
			if	(newValue == null)
				return "false";
			
			return	string.Format("([{0}]{1})", ColumnName, newValue);
		}
	}
}
