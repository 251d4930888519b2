/*
 * Filters on inv_Status by converting the chosen status name to its FIX value through
 * DataModel.Utils before an equality test. None yields false, and IN-list optimization is off
 * because it would use the unconverted name.
 */
namespace CALRIRIX.Business.TradeBook
{
	public sealed class StatusCondition : ConditionForListBase
	{
		public StatusCondition(SelectionType selectionType, string status) : base(global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.inv_Status, selectionType, status)
		{
		}

		public	override	bool	IsOptimizationSupported	{	get{	return false;	}	}
		
		public override string ToSQL()
		{
			if	(SelectionType == SelectionType.None)
				return "false";
			
			string	fixValue = DataModel.Utils.GetFixStatusByStatusName(Value);
			return string.Format("[{0}]='{1}'", ColumnName, fixValue);
		}
	}
}
