/*
 * Filters orders on the v_Currency column by passing the selection type and currency value to the
 * list-condition base.
 */
namespace CALRIRIX.Business.TradeBook
{
	public 	sealed class CurrencyCondition : ConditionForListBase
	{
		public CurrencyCondition(SelectionType selectionType, string currency) : base(global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.v_Currency, selectionType, currency)
		{
		}	
	}
}
