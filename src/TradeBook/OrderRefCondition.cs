/*
 * Declares two prefix-match filters that render as LIKE 'value*' through the regexp base: order
 * reference on v_Order_ref and order ID on v_Order_ID.
 */
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business.TradeBook
{
	public 	sealed class OrderRefCondition : ConditionForRegExpBase
	{
		public OrderRefCondition(string orderRef) : base(global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.v_Order_ref , orderRef)
		{
		}	
	}
	
	public 	sealed class OrderIDCondition : ConditionForRegExpBase
	{
		public OrderIDCondition(string orderId) : base(global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.v_Order_ID , orderId)
		{ }
	}
}
