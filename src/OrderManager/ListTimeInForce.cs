/*
 * Display list of time-in-force choices for one order ID in a NestedOrders_Table. The table's
 * OrderItemUpdated is filtered to that order ID and re-raised as NestedOrdersUpdated. UpdateData
 * reloads the items from the table's TimeInForce for that ID, and Dispose removes the
 * subscription.
 */
using System;
using CALRIRIX.Business.OrderManager.Internal;

namespace CALRIRIX.Business.OrderManager
{
    public class ListTimeInForce : DisplayList
    {
        protected readonly NestedOrders_Table _table;
        protected string _strOrderID;

        internal ListTimeInForce(NestedOrders_Table table, string orderID)
        {
            _strOrderID = orderID;
            _table = table;

            _table.OrderItemUpdated += OnTableOrderItemUpdated;
        }

        private void OnTableOrderItemUpdated(object sender, EventArgs<string> e)
        {
            string updatedOrderID = e.Value;

            // Updates for other order IDs are ignored; the string comparison is ordinal and
            // case-sensitive.
            if (updatedOrderID == _strOrderID)
            {
                FireNestedOrdersUpdate();
            }
        }

        public override void UpdateData()
        {
            UpdateItems(_table.TimeInForce(_strOrderID));
        }

        protected override void Dispose(bool disposing)
        {
            if (_table != null) _table.OrderItemUpdated -= OnTableOrderItemUpdated;
            base.Dispose(disposing);
        }
    }
}
