/*
 * Keeps an ordered list of Alert objects for one AlertsManager and passes every addition and
 * removal on to that manager. Every member takes the same private lock, which is reentrant, so
 * RemoveAt can call Remove and ToArray can call CopyTo while already holding it. Insert adds the
 * alert to the local list and then registers it with the manager, while Remove and Clear
 * unregister each alert and dispose it. Items can be added or removed but not replaced, since the
 * indexer setter throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALRIRIX.Business.Alerts
{
    public class AlertCollection : IList<Alert>
    {
        private readonly List<Alert> _alerts;
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Manager told about every insert and removal; set once by the internal constructor.
        /// </summary>
        private readonly AlertsManager _parent;

        internal AlertCollection(AlertsManager parent)
        {
            _parent = parent;
            _alerts = new List<Alert>();
        }

        #region IList<Alert> Members

        public int IndexOf(Alert item)
        {
            lock (_syncRoot)
            {
                return _alerts.IndexOf(item);
            }
        }

        public void Insert(int index, Alert item)
        {
            lock (_syncRoot)
            {
                _alerts.Insert(index, item);
                // The manager is told only after the alert is in the local list, and both steps
                // run under one lock.
                _parent.AddAlert(item);
            }
        }

        public void RemoveAt(int index)
        {
            lock (_syncRoot)
            {
                var alert = _alerts[index];
                // Goes through Remove so the manager is updated and the alert disposed; if the
                // manager refuses, the item stays.
                Remove(alert);
            }
        }

        public Alert this[int index]
        {
            get
            {
                lock (_syncRoot)
                {
                    return _alerts[index];
                }
            }
            set
            {
                throw new InvalidOperationException("AlertCollection indexer is read only");
            }
        }

        #endregion

        #region ICollection<Alert> Members

        public void Add(Alert item)
        {
            // Appending is inserting at the current count, so Add also registers with the manager.
            Insert(_alerts.Count, item);
        }

        public void Clear()
        {
            lock (_syncRoot)
            {
                // Each alert is unregistered from the manager and disposed, as Remove does.
                foreach (var a in _alerts)
                {
                    _parent.RemoveAlert(a);
                    a.Dispose();
                }
                _alerts.Clear();
            }
        }

        public bool Contains(Alert item)
        {
            lock (_syncRoot)
            {
                return _alerts.Contains(item);
            }
        }

        public void CopyTo(Alert[] array, int arrayIndex)
        {
            lock (_syncRoot)
            {
                _alerts.CopyTo(array, arrayIndex);
            }
        }

        public Alert[] ToArray()
        {
            lock (_syncRoot)
            {
                Alert[] array = new Alert[_alerts.Count];
                CopyTo(array, 0);
                return array;
            }
        }

        public int Count
        {
            get
            {
                lock (_syncRoot)
                {
                    return _alerts.Count;
                }
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(Alert alert)
        {
            lock (_syncRoot)
            {
                if (!Contains(alert))
                    return false;

                var success = _parent.RemoveAlert(alert);
                // If the manager does not remove the alert, it is neither disposed nor taken out
                // of the list.
                if (!success) return false;

                alert.Dispose();
                return _alerts.Remove(alert);
            }
        }

        #endregion

        #region IEnumerable<Alert> Members

        public IEnumerator<Alert> GetEnumerator()
        {
            lock (_syncRoot)
            {
                // Only getting the enumerator is locked; iteration runs outside the lock, and a
                // List<T> enumerator throws if the list changes meanwhile.
                return _alerts.GetEnumerator();
            }
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            lock (_syncRoot)
            {
                return _alerts.GetEnumerator();
            }
        }

        #endregion
    }
}
