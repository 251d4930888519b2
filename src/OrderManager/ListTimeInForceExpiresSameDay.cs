/*
 * Behaves like ListTimeInForce, including its update filtering and Dispose, but fills the list
 * only from the table's TimeInForceExpiresSameDay for the order ID.
 */
using CALRIRIX.Business.OrderManager.Internal;

namespace CALRIRIX.Business.OrderManager
{
    public class ListTimeInForceExpiresSameDay : ListTimeInForce
    {
        internal ListTimeInForceExpiresSameDay(NestedOrders_Table table, string orderID)
            : base(table, orderID)
        { }

        public override void UpdateData()
        {
            UpdateItems(_table.TimeInForceExpiresSameDay(_strOrderID));
        }
    }
}
