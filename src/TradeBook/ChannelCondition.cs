/*
 * Filters orders on the v_Channel column by passing the selection type and channel value to the
 * list-condition base.
 */
namespace CALRIRIX.Business.TradeBook
{
	public sealed class ChannelCondition : ConditionForListBase
	{
		public ChannelCondition(SelectionType selectionType, string channel) : base(global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.v_Channel, selectionType, channel)
		{
		}	
	}
}
