/*
 * Display list of order types drawn from a NestedOrders_Table. It re-raises the table's
 * OrderTableUpdated as NestedOrdersUpdated, and UpdateData reloads the items from the table's
 * OrderTypes.
 */
using System;
using CALRIRIX.Business.OrderManager.Internal;

namespace CALRIRIX.Business.OrderManager
{
    public class ListOrderTypes : DisplayList
    {
        private NestedOrders_Table _table;

        internal ListOrderTypes(NestedOrders_Table table)
        {
            _table = table;
            _table.OrderTableUpdated += OnTableOrderTableUpdated;
        }

        private void OnTableOrderTableUpdated(object sender, EventArgs<NestedOrders_Table> e)
        {
            NestedOrders_Table updateTable = e.Value;
            FireNestedOrdersUpdate();
        }

        public override void UpdateData()
        {
            UpdateItems(_table.OrderTypes);
        }

        /// <summary>
        /// Unsubscribes from the table and drops the reference, so UpdateData cannot be used after
        /// this because _table is null.
        /// </summary>
        public override void CleanUp()
        {
            base.CleanUp();

            _table.OrderTableUpdated -= OnTableOrderTableUpdated;
            _table = null;
        }
    }
}
