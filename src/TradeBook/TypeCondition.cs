/*
 * Filters orders on the v_Type column by passing the selection type and type value to the
 * list-condition base.
 */
namespace CALRIRIX.Business.TradeBook
{
	public sealed class TypeCondition : ConditionForListBase
	{
		public TypeCondition(SelectionType selectionType, string type) : base(global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.v_Type, selectionType, type)
		{
		}	
	}
}
