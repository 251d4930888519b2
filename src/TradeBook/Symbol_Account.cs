/*
 * Declares four list-based filters that differ only in column: symbol on v_Symbol, account on
 * v_Accounts, ISIN on v_Isin and client on v_Client. Each passes the selection type and value to
 * the shared base.
 */
namespace CALRIRIX.Business.TradeBook
{
	public 	sealed class SymbolCondition : ConditionForListBase
	{
		public SymbolCondition(SelectionType selectionType, string symbol) : base(global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.v_Symbol, selectionType, symbol)
		{
		}	
	}
	
	public sealed class AccountCondition : ConditionForListBase
	{
		public AccountCondition(SelectionType selectionType, string account) : base(global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.v_Accounts, selectionType, account)
		{
		}
	}
	
	public sealed class IsinCondition : ConditionForListBase
	{
		/// <summary>
		/// The account argument is the value matched against v_Isin.
		/// </summary>
		public IsinCondition(SelectionType selectionType, string account) : base(global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.v_Isin, selectionType, account)
		{
		}
	}

	public sealed class ClientCondition : ConditionForListBase
	{
		public ClientCondition(SelectionType selectionType, string client) : base(global::CALRIRIX.Business.TradeBook.TradeBookDataSet.OrdersDataTable.EColumns.v_Client, selectionType, client)
		{
		}
	}
}
