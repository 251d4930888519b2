/*
 * Lets callers bind adapted lists to each account's working orders, open positions and physical
 * holdings, and feeds add, remove, reset and currency messages into a shared AccountCollection.
 * Message handlers pass the AccountCollection method and its arguments to
 * PositionsController.DispatchCommand instead of calling it directly, and only an immediate reset
 * runs on the calling thread.
 */
using CALRIRIX.Business.Positions.Binding;
using CALRIRIX.Business.Positions.Session;
using CALRIRIX.Business.Positions.XMLBinding;
using System.Collections.Generic;

namespace CALRIRIX.Business.Positions.Repository { 
public class PagedPositionStore {
	private object _syncroot;
	private AccountCollection _pages;

	public PagedPositionStore() {
		_pages = new AccountCollection();
		_syncroot = new object();
	}
	#region Bind Start

	/// <summary>
	/// The collection passed in is the account's own instance, the same object that later messages
	/// add to and remove from.
	/// </summary>
	private void BindToPositionList<T>(AdaptedPositionList<T> adaptedList,
		PosKeeperEntryCollection baseList) where T: IPositionAdapter
	{
			adaptedList.Bind(baseList);
	}

	public void BindToWorkingOrders<T>(AdaptedPositionList<T> adaptedList, string account) where T: IPositionAdapter {
		// GetPositions creates an empty account when none exists, so a list can be bound before
		// the first data for that account arrives.
		PosKeeperEntryCollection baseList = 
			_pages.GetPositions(account).WorkingOrders;
		BindToPositionList<T>(adaptedList, baseList);
	}

	public void BindToOpenPositions<T>(AdaptedPositionList<T> adaptedList, string account) where T: IPositionAdapter {
		PosKeeperEntryCollection baseList =
			_pages.GetPositions(account).OpenPositions;
		BindToPositionList<T>(adaptedList, baseList);
	}

	public void BindToPhysicalHoldings<T>(AdaptedPositionList<T> adaptedList, string account) where T: IPositionAdapter {
		PosKeeperEntryCollection baseList =
			_pages.GetPositions(account).PhysicalHoldings;
		BindToPositionList<T>(adaptedList, baseList);
	}
    #endregion


    #region Message Handlers

    public void PositionsAdded(string account, IEnumerable<PosKeeperEntry> data) {
		PositionsController.DispatchCommand<string, IEnumerable<PosKeeperEntry>>
			(_pages.AddToAccount, account, data);
	}

	public void PositionsRemoved(string account, IEnumerable<PosKeeperEntry> data) {
		PositionsController.DispatchCommand<string, IEnumerable<PosKeeperEntry>>
			(_pages.RemoveFromAccount, account, data);
	}

	public void ResetAccount(string account, bool immediately)
	{
		// When true, the lists are cleared before this method returns; otherwise the reset is
		// handed to PositionsController.DispatchCommand.
		if (immediately)
			_pages.ResetAccount(account);
		else
			PositionsController.DispatchCommand<string>(_pages.ResetAccount, account);
	}
	public void UpdateAccount(string account, PosKeeperAccountBinding acc) {
		PositionsController.DispatchCommand<string, PosKeeperAccountBinding>
			(_pages.UpdateAccount, account, acc);
	}
	#endregion
}
}
