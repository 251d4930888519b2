/*
 * Keeps a thread-guarded, bindable list of key/label display items that derived lists refresh from
 * some source. A derived class implements UpdateData by passing fresh items to UpdateItems.
 * UpdateItems reconciles the bound list in place rather than replacing it. When the source
 * changes, the derived class calls FireNestedOrdersUpdate to raise NestedOrdersUpdated, so a
 * listener can then call UpdateData. Dispose and CleanUp are empty hooks that derived classes
 * override to release their subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace CALRIRIX.Business.OrderManager
{
    public abstract class DisplayList : IDisposable
    {
        readonly BindingList<DisplayItem<string, string>> _data = new BindingList<DisplayItem<string, string>>();

        protected DisplayList()
        {}

        public BindingList<DisplayItem<string, string>> Data
        {
            get { return _data; }
        }

        public int Count { get { lock (_data) { return _data.Count; } } }

        public virtual void CleanUp()
        {
        }

        public event EventHandler<EventArgs<DisplayList>> NestedOrdersUpdated;

        protected void FireNestedOrdersUpdate()
        {
            GeneralFunctionLibrary.EventHelper.FireEvent(NestedOrdersUpdated, this);
        }

        /// <summary>
        /// Diffs by the Data key. An old item stays only when the new set holds an equal item under
        /// the same key; otherwise the old item is removed and the new one appended. Example: old
        /// {A,B} and new {B,C} with an equal B gives A removed, B kept and C added. Duplicate keys
        /// in the input make Dictionary.Add throw before the list is touched. A null input clears
        /// the list.
        /// </summary>
        protected void UpdateItems(IEnumerable<DisplayItem<string, string>> iList)
        {
            IList<DisplayItem<string, string>> toRemove = new List<DisplayItem<string, string>>();
            IDictionary<string, DisplayItem<string, string>> toAdd = new Dictionary<string, DisplayItem<string, string>>();

            if (iList != null)
            {
                foreach (DisplayItem<string, string> newItem in iList)
                {
                    toAdd.Add(newItem.Data, newItem);
                }
            }

            lock (_data)
            {
                // Removals are collected first because changing _data while enumerating it would
                // throw.
                foreach (DisplayItem<string, string> oldItem in _data)
                {
                    if (!toAdd.ContainsKey(oldItem.Data) || !toAdd[oldItem.Data].Equals(oldItem))
                    {
                        toRemove.Add(oldItem);
                    }
                    else
                    {
                        toAdd.Remove(oldItem.Data);
                    }
                }

                foreach (DisplayItem<string, string> remove in toRemove)
                {
                    _data.Remove(remove);
                }

                // Kept items hold their places and new items are appended after them.
                foreach (DisplayItem<string, string> add in toAdd.Values)
                {
                    _data.Add(add);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {}

        public abstract void UpdateData();
    }
}
