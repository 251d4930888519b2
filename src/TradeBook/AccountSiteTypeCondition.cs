/*
 * Filters orders on the v_AccountSiteType column by passing the column, selection type and value
 * to the shared list-condition base.
 */
namespace CALRIRIX.Business.TradeBook
{
	public sealed class AccountSiteTypeCondition : ConditionForListBase
	{
		public AccountSiteTypeCondition(SelectionType selectionType, string accountSiteType) : base(global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.v_AccountSiteType, selectionType, accountSiteType)
		{
		}	
	}
}
