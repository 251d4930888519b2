/*
 * Filters orders on the v_Buy_Sell column by passing the selection type and direction value to the
 * list-condition base.
 */
namespace CALRIRIX.Business.TradeBook
{
	public sealed class DirectionCondition : ConditionForListBase
	{
		public DirectionCondition(SelectionType selectionType, string direction) : base(global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.v_Buy_Sell, selectionType, direction)
		{
		}	
	}
}
