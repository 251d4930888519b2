/*
 * Holds one account's entries keyed by DealID and raises events when an entry is first added or
 * removed. A new DealID gets a factory-built entry, initialised before insertion, and a known
 * DealID updates the stored object in place.
 */
using System.Collections.Generic;
using CALRIRIX.Business.Positions.XMLBinding;
using CALRIRIX.Business.ScaleFactor;
using CALRIRIX.GeneralFunctionLibrary.Logger;
using System.Threading;
using CALRIRIX.Business.Positions.Core;

namespace CALRIRIX.Business.Positions.Repository {
// Indexed Collection
	public class PosKeeperEntryCollection : Dictionary<string, PosKeeperEntry> {
		private ReaderWriterLock _mutex = new ReaderWriterLock();
		public delegate void PositionListItemEvent(string type, PosKeeperEntry item);
		public event PositionListItemEvent OnItemAdded;
		public event PositionListItemEvent OnItemRemoved;
		private string _account = "";
		public PosKeeperEntryCollection(string account) {
			_account = account;
		}

		public string Account {
			get {
				return _account;
			}
		}

		 
		public void AddIndexed(PosKeeperEntry entry) {

			// If it is already in the collection, Update it, otherwise, add it.
			PosKeeperEntry po = null;
			this.TryGetValue(entry.DealID, out po);
			if (po == null)
			{
				// Create a new PosKeeperEntry and pass in the current entry as an 'override'
				PosKeeperEntry PKE = PositionClassFactory.GetPosition(entry, UserManager.Instance, ScaleFactorService.Instance);
				PKE.Initialise();
				
				// OnItemAdded fires only here, after the entry is in the dictionary, and updates
				// through po.Update raise no event.
				this.Add(entry.DealID, PKE);
				if (OnItemAdded != null)
					OnItemAdded("Add", PKE);
			}
			else
			{
				po.Update(entry);
			}
		}


		public void RemoveIndexed(PosKeeperEntry entry)
		{
			// Remove the entry
			PosKeeperEntry po = null;
			this.TryGetValue(entry.DealID, out po);
			if (po != null)
			{
				// The stored entry is closed before removal and is the object passed to
				// OnItemRemoved, while an unknown DealID is ignored.
				po.Close();
				this.Remove(entry.DealID);
				if (OnItemRemoved != null)
					OnItemRemoved("Remove", po);
			}
		}
		
		public void ClearIndexed() {
			// Keys are copied first because RemoveIndexed changes the dictionary, which would
			// break an enumeration over Keys.
			List<string> temp = new List<string>(Keys);
			foreach (string key in temp) {
				RemoveIndexed(this[key]);
			}
		}
	}
}
