/*
 * Keeps a BindingList of adapter objects in step with one or more PosKeeperEntryCollection
 * sources. Bind subscribes to a collection's add and remove events and replays its current values.
 * Each entry that passes the optional filter is wrapped by the adapter factory and appended. A
 * removal finds the adapter by PrimaryKey, removes it and disposes it. ListChangedTypeMask turns
 * ListChangedType values into bits, and OnListChanged forwards only the notification types allowed
 * by the mask. Dispose sets a flag that turns every handler into a no-op and queues the event
 * detaching on the positions controller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using CALRIRIX.Business.Positions.Repository;
using CALRIRIX.Business.Positions.XMLBinding;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business.Positions.Binding
{
    /// <summary>
    /// Bit n of a mask stands for the ListChangedType whose numeric value is n.
    /// </summary>
    public class ListChangedTypeMask
    {
        /// <summary>
        /// For example, ItemAdded (1) and ItemDeleted (2) give 0b010 | 0b100 = 6. An empty array
        /// gives 0, the same as None.
        /// </summary>
        public static int GetMask(ListChangedType[] types)
        {
            int mask = 0;
            for (int i = 0; i < types.Length; ++i)
            {
                mask |= (1 << (int)types[i]);
            }
            return mask;
        }

        /// <summary>
        /// With mask 6, ItemDeleted tests 6 &amp; 4 = 4 and passes. ItemChanged (4) tests 6 &amp;
        /// 16 = 0 and is blocked.
        /// </summary>
        public static bool Pass(ListChangedType type, int mask)
        {
            return ((mask & (1 << (int)type)) > 0);
        }

        public static int All
        {
            get
            {
                // Sets bits 0 to 30, which covers every ListChangedType value.
                return int.MaxValue;
            }
        }

        public static int None
        {
            get
            {
                return 0;
            }
        }
    }

    public class AdaptedPositionList<T> : BindingList<T>, IDisposable where T  : IPositionAdapter
    {
        public string DEBUGMARKER = "";
        private int _eventMask = -1;
        IPosKeeperFilter _posKeeperFilter = null;

        private IPositionAdapterFactory<T> _adapterFactory;
        /// <summary>
        /// Holds the collections currently bound to this list and also serves as the lock object
        /// for changes to that set.
        /// </summary>
        private List<PosKeeperEntryCollection> _boundAccounts;
        private ReaderWriterLock _syncHandle = new ReaderWriterLock();
        private bool _disposed = false;

        public delegate void AdaptedItemAddedHandler(T item);
        public event AdaptedItemAddedHandler OnAdpatedItemAdded;

        public delegate void AdaptedItemRemovedHandler(T item);
        public event AdaptedItemRemovedHandler OnAdaptedItemRemoved;

        /// <summary>
        /// allowedEvents is a ListChangedTypeMask value. A null entryFilter lets every entry
        /// through, and a non-null filter triggers a full rebuild whenever it raises FilterUpdated.
        /// </summary>
        public AdaptedPositionList(IPositionAdapterFactory<T> adapterFactory, int allowedEvents, IPosKeeperFilter entryFilter)
        {
            _adapterFactory = adapterFactory;
            _eventMask      = allowedEvents;
            _posKeeperFilter = entryFilter;

            _boundAccounts = new List<PosKeeperEntryCollection>(1);

            if (_posKeeperFilter != null)
                _posKeeperFilter.FilterUpdated += FilterUpdated;
        }

        /// <summary>
        /// Returns the collection's account. Binding a collection that is already bound returns
        /// early without subscribing or replaying again, so its items are not added twice. After
        /// Dispose it returns an empty string.
        /// </summary>
        public string Bind(PosKeeperEntryCollection baselist)
        {
            if (_disposed)
                return "";

            DEBUGMARKER = "Start Binding";

            lock (_boundAccounts)
            {
                if (_boundAccounts.Contains(baselist))
                    return baselist.Account;

                _boundAccounts.Add(baselist);
            }

            baselist.OnItemAdded += OnItemAdded;
            baselist.OnItemRemoved += OnItemRemoved;

            // Replays the existing entries through the same handler used for live additions, so
            // the filter applies to them too.
            foreach (var p in baselist.Values)
            {
                OnItemAdded("Add", p);
            }

            DEBUGMARKER = "End Binding";
            return baselist.Account;
        }

        /// <summary>
        /// Disposes and clears every adapter, then detaches from all bound collections and returns
        /// their accounts.
        /// </summary>
        public List<string> Unbind()
        {
            if (_disposed)
            {
                return new List<string>();
            }

            ClearBoundItems();
            return RemoveAllBindings();
        }

        private List<string> RemoveAllBindings()
        {
            List<string> unbindedEntries = new List<string>();

            lock (_boundAccounts)
            {
                if (_boundAccounts != null && _boundAccounts.Count > 0)
                {
                    foreach (var b in _boundAccounts)
                    {
                        b.OnItemAdded -= OnItemAdded;
                        b.OnItemRemoved -= OnItemRemoved;
                        unbindedEntries.Add(b.Account);
                    }

                    _boundAccounts.Clear();
                }
            }

            return unbindedEntries;
        }

        /// <summary>
        /// Disposes each adapter that implements IDisposable before clearing.
        /// BindingList.ClearItems raises a Reset notification, which reaches listeners only if bit
        /// 0 is in the mask.
        /// </summary>
        public void ClearBoundItems()
        {
            foreach (var item in this)
            {
                IDisposable disposable = item as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }

            base.ClearItems();
        }

        /// <summary>
        /// The finalizer disposes any remaining adapters and empties the list.
        /// </summary>
        ~AdaptedPositionList()
        {
            ClearBoundItems();
        }

        public void Dispose()
        {
            // The flag is set at once so that handlers arriving later are ignored; detaching from
            // the bound collections is queued on the positions controller.
            _disposed = true;
            // The filter subscription is dropped at once rather than queued with the collection
            // bindings.
            if (_posKeeperFilter != null)
                _posKeeperFilter.FilterUpdated -= FilterUpdated;
            PositionsController.DispatchCommand(DiposeBindings);
        }

        /// <summary>
        /// Runs on the positions controller. It only detaches from the collections and leaves the
        /// adapters in the list.
        /// </summary>
        private void DiposeBindings()
        {
            RemoveAllBindings();
        }

        /// <summary>
        /// Finds the first adapter with a matching PrimaryKey and does nothing if none matches. The
        /// order of steps matters: Remove raises ItemDeleted first, then OnAdaptedItemRemoved
        /// listeners receive the item while it is still undisposed, and disposal comes last.
        /// </summary>
        private void OnItemRemoved(string type, PosKeeperEntry item)
        {
            if (_disposed)
                return;

            T adaptedListItem = default(T);
            foreach (var listItem in this)
            {
                if (listItem.PrimaryKey == item.PrimaryKey)
                {
                    adaptedListItem = listItem;
                    break;
                }
            }

            if (adaptedListItem != null)
            {
                Remove(adaptedListItem);
                if (OnAdaptedItemRemoved != null)
                    OnAdaptedItemRemoved(adaptedListItem);

                IDisposable disposable = adaptedListItem as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        /// <summary>
        /// The type argument is not used. Entries are added when there is no filter or when the
        /// filter passes them.
        /// </summary>
        private void OnItemAdded(string type, PosKeeperEntry item)
        {
            if (_disposed)
                return;

            if (_posKeeperFilter == null)
            {
                AddEntry(item);
            }
            else 
            {
                if (_posKeeperFilter.Pass(item))
                {
                    AddEntry(item);
                }
            }
        }

        /// <summary>
        /// Add appends the adapter and raises ItemAdded before the OnAdpatedItemAdded event fires.
        /// </summary>
        private void AddEntry(PosKeeperEntry item)
        {
            if (_disposed)
                return;

            var adaptedItem = _adapterFactory.GetAdapter(item);
            Add(adaptedItem);

            if (OnAdpatedItemAdded != null)
                OnAdpatedItemAdded(adaptedItem);
        }

        /// <summary>
        /// Rebuilds instead of diffing, so every adapter is disposed and recreated from all bound
        /// collections. The lock keeps Bind and RemoveAllBindings from changing the set of
        /// collections during enumeration.
        /// </summary>
        private void FilterUpdated()
        {
            ClearBoundItems();

            lock (_boundAccounts)
            {
                foreach (var b in _boundAccounts)
                {
                    foreach (var p in b.Values)
                    {
                        OnItemAdded("Add", p);
                    }
                }
            }
        }

        /// <summary>
        /// Drops all notifications after Dispose and drops any type not in the mask.
        /// ObjectDisposedException and InvalidOperationException thrown by listeners such as a grid
        /// are logged at debug level and swallowed, while other exceptions propagate.
        /// </summary>
        protected override void OnListChanged(ListChangedEventArgs e)
        {
            if (_disposed)
                return;

			if (ListChangedTypeMask.Pass(e.ListChangedType, _eventMask))
			{
                try
                {
                    base.OnListChanged(e);
                }
                catch (ObjectDisposedException ex)
                {
                    Logger.LogDebug("Caught exception when updating grid " + ex.Message);
                }
                catch (System.InvalidOperationException ex)
                {
                    Logger.LogDebug("Caught exception when updating grid " + ex.Message);
                }
			}
        }
    }
}
