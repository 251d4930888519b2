using System;
using System.Data;

namespace CALRIRIX.Business.TradeBook
{
    /// <summary>
    /// Typed data set of the trade book: one "Orders" table, one row per order, keyed by
    /// ClientOrderId. Columns starting v_ are display values, inv_ are values for filtering and
    /// sorting (see the Condition classes, whose filters name the columns).
    /// </summary>
    [Serializable]
    public class TradeBookDataSet : DataSet
    {
        private readonly OrdersDataTable _tableOrders;

        public TradeBookDataSet()
        {
            DataSetName = "TradeBookDataSet";
            _tableOrders = new OrdersDataTable();
            Tables.Add(_tableOrders);
        }

        public OrdersDataTable Orders
        {
            get { return _tableOrders; }
        }

        /// <summary>
        /// The orders table. Column names equal the names of EColumns.
        /// </summary>
        [Serializable]
        public class OrdersDataTable : DataTable
        {
            public enum EColumns
            {
                ClientOrderId,
                v_Symbol,
                v_Accounts,
                v_Isin,
                v_Client,
                v_Order_ref,
                v_Order_ID,
                v_Buy_Sell,
                v_Type,
                v_Channel,
                v_Currency,
                v_AccountSiteType,
                v_Expiry_DateTime,
                v_Instrument_Expire_Date,
                v_Order_DateTime,
                v_Last_Update,
                inv_Status,
                inv_FilterSymbolSfx,
                inv_Size,
                inv_Size_filled,
                inv_Size_left,
                inv_Price,
                inv_Avg_Price,
                inv_Stop_Price,
                inv_Ticks_Delta
            }

            public OrdersDataTable() : base("Orders")
            {
                foreach (EColumns column in Enum.GetValues(typeof(EColumns)))
                    Columns.Add(column.ToString(), ColumnType(column));

                PrimaryKey = new[] { Columns[EColumns.ClientOrderId.ToString()] };
            }

            /// <summary>
            /// Dates are DateTime, sizes and prices decimal, the tick delta double (double.MaxValue
            /// when there is no price to compare with); every other column is a string.
            /// </summary>
            private static Type ColumnType(EColumns column)
            {
                switch (column)
                {
                    case EColumns.v_Order_DateTime:
                    case EColumns.v_Last_Update:
                        return typeof(DateTime);
                    case EColumns.inv_Size:
                    case EColumns.inv_Size_filled:
                    case EColumns.inv_Size_left:
                    case EColumns.inv_Price:
                    case EColumns.inv_Avg_Price:
                    case EColumns.inv_Stop_Price:
                        return typeof(decimal);
                    case EColumns.inv_Ticks_Delta:
                        return typeof(double);
                    default:
                        return typeof(string);
                }
            }

            public OrdersRow this[int index]
            {
                get { return (OrdersRow)Rows[index]; }
            }

            public OrdersRow NewOrdersRow()
            {
                return (OrdersRow)NewRow();
            }

            public OrdersRow FindByClientOrderId(string clientOrderId)
            {
                return (OrdersRow)Rows.Find(clientOrderId);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new OrdersRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(OrdersRow);
            }

            protected override DataTable CreateInstance()
            {
                return new OrdersDataTable();
            }
        }

        /// <summary>
        /// A row of the orders table; the indexer takes a column of EColumns.
        /// </summary>
        public class OrdersRow : DataRow
        {
            internal OrdersRow(DataRowBuilder builder) : base(builder)
            {
            }

            public object this[OrdersDataTable.EColumns column]
            {
                get { return this[column.ToString()]; }
                set { this[column.ToString()] = value ?? DBNull.Value; }
            }

            public string ClientOrderId
            {
                get { return (string)this[OrdersDataTable.EColumns.ClientOrderId]; }
            }
        }
    }
}
