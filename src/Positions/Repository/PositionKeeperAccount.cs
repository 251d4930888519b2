/*
 * Holds one account's entries split into open positions, working orders and physical holdings, and
 * applies incoming entries by their PosKeeperOperation. A DELETE removes the DealID from all three
 * collections. Other entries are checked and stamped with this account and its base currency, then
 * added or updated in the collection that matches their operation. The base currency comes only
 * from UpdateCurrency, so each entry carries whatever value was set when it was processed.
 */
using CALRIRIX.Business.Positions.XMLBinding;
using CALRIRIX.Business.ScaleFactor;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using static CALRIRIX.Business.Positions.Core.PositionClassFactory;
using PosKeeperConstants = CALRIRIX.Business.Positions.Session.PosKeeperConstants;

namespace CALRIRIX.Business.Positions.Repository { 
public class PositionKeeperAccount {
	public PositionKeeperAccount(string account) {
		_account = account;
		_openPositions = new PosKeeperEntryCollection(account);
		_workingOrders = new PosKeeperEntryCollection(account);
		_physicalHoldings = new PosKeeperEntryCollection(account);
	}
	#region Properties

	private string _account;
	public string Account {
		get {
			return _account;
		}
	}

	private PosKeeperEntryCollection _openPositions;
	public PosKeeperEntryCollection OpenPositions {
		get {
			return _openPositions;
		}
	}

	private PosKeeperEntryCollection _workingOrders;
	public PosKeeperEntryCollection WorkingOrders {
		get {
			return _workingOrders;
		}
	}
	private PosKeeperEntryCollection _physicalHoldings;
	public PosKeeperEntryCollection PhysicalHoldings {
		get {
			return _physicalHoldings;
		}
	}
	private string _baseCurrency;
	public string BaseCurrencyName {
		get {
			return _baseCurrency;
		}
	}

	#endregion


	#region Helpers

	public void ProcessEntry(PosKeeperEntry entry) {
		if (entry.PosKeeperOperation == PosKeeperConstants.DELETE)
			Delete(entry);
		else
			AddUpdate(entry);
	}
	public void ProcessEntries(IEnumerable<PosKeeperEntry> entries)
	{
		foreach (PosKeeperEntry entry in entries)
		{
			if (entry.PosKeeperOperation == PosKeeperConstants.DELETE)
				Delete(entry);
			else
				AddUpdate(entry);
		}
	}
	/// <summary>
	/// A DELETE entry does not say which list holds the deal, so all three are tried, and each list
	/// without that DealID skips it.
	/// </summary>
	private void Delete(PosKeeperEntry entry) {
		_openPositions.RemoveIndexed(entry);
		_workingOrders.RemoveIndexed(entry);
		_physicalHoldings.RemoveIndexed(entry);
	}

	private void AddUpdate(PosKeeperEntry entry) {
		// An entry lacking EPIC or Symbol is logged by DealID and dropped without changing any
		// collection.
		if (string.IsNullOrEmpty(entry.EPIC) || string.IsNullOrEmpty(entry.Symbol))
		{
			Logger.LogError("Received invalid PosKeeperEntry " + entry.DealID + 
				" on account " + _account);
			return;
		}
		entry.BaseCurrencyName = _baseCurrency;
		entry.Account = _account;
		// An operation other than these three falls through, and the entry is ignored without
		// logging.
		if (entry.PosKeeperOperation == PosKeeperConstants.OPENPOSITION) {
			_openPositions.AddIndexed(entry);
		}
		else if (entry.PosKeeperOperation == PosKeeperConstants.WORKINGORDER)
			_workingOrders.AddIndexed(entry);
		else if (entry.PosKeeperOperation == PosKeeperConstants.PHYSICALHOLDING)
			_physicalHoldings.AddIndexed(entry);
	}
	#endregion


	public void Reset() {
		_openPositions.ClearIndexed();
		_workingOrders.ClearIndexed();
		_physicalHoldings.ClearIndexed();
	}

	public void UpdateCurrency(PosKeeperAccountBinding data) {
		// A null BaseCurrency keeps the previous value rather than clearing it.
		if (data.BaseCurrency != null)
			_baseCurrency = data.BaseCurrency;
	}

	public bool IsEmpty {
		get {
			return (_openPositions.Count + _workingOrders.Count + 
				_physicalHoldings.Count) == 0;
		}
	}
}
}
