using System;
using System.Collections.Generic;
using System.Data;

namespace CALRIRIX.Business
{
	/// <summary>
	/// Category:CALRIRIX Helper Classes
    /// Provides a filtered, sorted list of the sub-accounts.
    /// Enumerable like the datatable from which it is hewed.
	/// </summary>
	public class SubAccountsDefinitionView : DataView
	{
		private DataTable _subAccounts;
        private bool _bShowViewableOnly = true;
		
		/// <summary>
		/// Holds one Name column from each account, sorted ascending by name.
		/// </summary>
		public SubAccountsDefinitionView(List<AccountDefinition> subAccounts)
		{
			_subAccounts = BuildSubAccountsTable(subAccounts);
			ApplyDefaultSort = true;
			Table = _subAccounts;
			Sort = "Name Asc";
			RowStateFilter = DataViewRowState.CurrentRows;
		}

		private DataTable BuildSubAccountsTable(List<AccountDefinition> subAccounts)
		{
			var table = new DataTable();
			table.TableName = "subs";

			table.Columns.Add("Name");

			//Build the table of sub-accounts
			foreach (AccountDefinition sub in subAccounts)
			{
				table.Rows.Add(new object[] { sub.Account });
			}
			return table;
		}

        /// <summary>
        /// Starts with an empty sub-account table, filtered by strFilter.
        /// </summary>
        public SubAccountsDefinitionView( string strFilter )
		{
			Table = _subAccounts = BuildSubAccountsTable(new List<AccountDefinition>());
			RowStateFilter = DataViewRowState.CurrentRows;
            RowFilter = strFilter;
		}

		/// <summary>
		/// The property RowFilter is re-exposed here.
		/// </summary>
		public override string RowFilter
		{
			get { return base.RowFilter; }
			set
			{
				base.RowFilter = value;
			} 
		}

		///  <summary>
		///  Gets all sub-account names in the view as a Dictionary.
		///  </summary>
		/// <returns></returns>
		public Dictionary<string, string> GetCollection()
		{
			var userSymbols = new Dictionary<string, string> ();

			// Names that occur more than once collapse into one entry, keyed and valued by the
			// name.
			foreach (DataRowView rowView in this)
			{
				DataRow row = rowView.Row;
				if (row != null)
				{
					var symbol = row[0].ToString();
					if (symbol != null)
					{
						string strObj = null;

						if (!userSymbols.TryGetValue(symbol, out strObj))
						{
							userSymbols.Add(symbol, symbol);
						}
					}
				}
			}

			return userSymbols;
		}

		///  <summary>
		///  This is a duplicate of GetCollection with a parameter for the maximum number of rows to retrieve 
		///  </summary>
		/// <returns></returns>
		public Dictionary<string, string> GetCollectionEx(int maxRows)
		{
			int nCount = 0;
			var userSymbols = new Dictionary<string, string> ();

			foreach (DataRowView rowView in this)
			{
				// Non-string cells, including DBNull, are skipped and not counted.
				var symbol = rowView.Row.ItemArray[0] as String;
				if (symbol != null)
				{
					string strObj = null;

					if (!userSymbols.TryGetValue(symbol, out strObj))
					{
						userSymbols.Add(symbol, symbol);
						++nCount;
					}
				}
				if (nCount >= maxRows)
                  break;
			}
			return userSymbols;
		}

		/// <summary>
		/// Returns a table of the distinct values of the given columns.
		/// </summary>
		/// <returns></returns>
		public DataTable GetDistinctValues(params string[] ColumnName)
		{
			// Distinct rows of the view over the named columns, in view order.
			return ToTable(true, ColumnName);
		}

        public bool ShowViewableOnly
        {
            get { return _bShowViewableOnly; }
            set { _bShowViewableOnly = value; }
        }
	}
}
