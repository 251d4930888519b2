/*
 * Keeps one PositionKeeperAccount per account name and hands incoming position entries to it. Each
 * method looks up or creates the account under syncRoot and then does the per-account work after
 * releasing that lock, so the lock guards only the dictionary. Adding and fetching create a
 * missing account, while removing and resetting leave an unknown account absent.
 */
using System.Collections.Generic;
using System.Linq;
using CALRIRIX.Business.Positions.XMLBinding;
using System.Timers;
using CALRIRIX.GeneralFunctionLibrary.Logger;


namespace CALRIRIX.Business.Positions.Repository { 
public class AccountCollection : Dictionary<string, PositionKeeperAccount> {
	/// <summary>
	/// Guards only the lookup-or-insert of accounts, because concurrent writes to the base
	/// Dictionary are not thread-safe.
	/// </summary>
	private object syncRoot = new object();

	#region Helpers

	public void AddToAccount(string account, PosKeeperEntry entry) {
		PositionKeeperAccount acc = null;
		lock (syncRoot)
		{
			if (!ContainsKey(account))
			{
				acc = new PositionKeeperAccount(account);
				this[account] = acc;
			}
			else
			{
				acc = this[account];
			}
		}
		acc.ProcessEntry(entry);
	}
	public void AddToAccount(string account, IEnumerable<PosKeeperEntry> entries)
	{
		PositionKeeperAccount acc = null;
		lock (syncRoot)
		{
			if (!ContainsKey(account))
			{
				acc = new PositionKeeperAccount(account);
				this[account] = acc;
			}
			else
			{
				acc = this[account];
			}
		}
		// preload the Instruments in one hit
		InstrumentDefinitionService.Instance.PreGetInstrumentsWithALT(
			entries.Select(s => s.EPIC).ToList());
		acc.ProcessEntries(entries);
	}

	/// <summary>
	/// ProcessEntry picks the action from each entry's PosKeeperOperation, so the method name alone
	/// does not make an entry a removal.
	/// </summary>
	public void RemoveFromAccount(string account, PosKeeperEntry entry) {
		PositionKeeperAccount acc = null;
		lock (syncRoot)
		{
			if (!ContainsKey(account))
				return;
			acc = this[account];
		}
		acc.ProcessEntry(entry);
	}
	public void RemoveFromAccount(string account, IEnumerable<PosKeeperEntry> entries)
	{
		PositionKeeperAccount acc = null;
		lock (syncRoot)
		{
			if (!ContainsKey(account))
				return;
			acc = this[account];
		}
		acc.ProcessEntries(entries);
	}

	public PositionKeeperAccount GetPositions(string account) {
		PositionKeeperAccount acc = null;
		lock (syncRoot)
		{

			if (!ContainsKey(account))
			{
				acc = new PositionKeeperAccount(account);
				this[account] = acc;
			}
			else
			{
				acc = this[account];
			}
		}
		return acc;
	}
	public void ResetAccount(string account) {
		PositionKeeperAccount acc = null;
		lock (syncRoot)
		{

			if (ContainsKey(account))
			{
				acc = this[account];
			}
		}
		if (acc != null)
			acc.Reset();
	}
	public void UpdateAccount(string account, PosKeeperAccountBinding accupdate) {
		// GetPositions creates the account if it is absent, so a currency update can arrive before
		// any positions for that account.
		PositionKeeperAccount acc = GetPositions(account);
		acc.UpdateCurrency(accupdate);
	}
	#endregion
}
}
