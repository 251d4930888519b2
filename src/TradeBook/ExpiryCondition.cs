/*
 * Declares two list-based date filters: ExpiryCondition on v_Expiry_DateTime and
 * InstrumentExpiryDateCondition on v_Instrument_Expire_Date, both rendered through the shared
 * base.
 */
namespace CALRIRIX.Business.TradeBook
{
	public sealed class ExpiryCondition : ConditionForListBase
	{
		public ExpiryCondition(SelectionType selectionType, string expiry) : base(global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.v_Expiry_DateTime, selectionType, expiry)
		{
		}	
	}
	
	public sealed class InstrumentExpiryDateCondition : ConditionForListBase
	{
		public InstrumentExpiryDateCondition(SelectionType selectionType, string instrumentExpiredDate) : base(global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.v_Instrument_Expire_Date, selectionType, instrumentExpiredDate)
		{
		}	
	}	
}
