/*
 * Describes one change to an available identifier list: the action plus the identifiers added or
 * removed. Added and Removed are never null, so handlers can enumerate both without checks.
 */
using System;
using System.Collections.Generic;

namespace CALRIRIX.Business.AccountManagement.Coordination
{
    public class AvailableIdentifiersChangedEventArgs<T> : EventArgs where T : IAbstractIdentifier
    {
        private readonly IdentifiersChangedAction _action;
        private readonly IEnumerable<T> _added;
        private readonly IEnumerable<T> _removed;

        public AvailableIdentifiersChangedEventArgs(IdentifiersChangedAction action)
            : this(action, new List<T>())
        { }

        public AvailableIdentifiersChangedEventArgs(IdentifiersChangedAction action, IEnumerable<T> identifiers)
        {
            _action = action;

            // Copies the input into a new list, so later changes to the caller's list don't show
            // here; the input must be non-null for Added or Removed. For example, Removed with [X]
            // yields Added empty and Removed [X]. Any other action, such as Cleared, ignores the
            // input and leaves both empty.
            if (_action == IdentifiersChangedAction.Added)
            {
                _added = new List<T>(identifiers);
                _removed = new List<T>();
            }
            else if (_action == IdentifiersChangedAction.Removed)
            {
                _added = new List<T>();
                _removed = new List<T>(identifiers);
            }
            else
            {
                _added = new List<T>();
                _removed = new List<T>();
            }
        }

        public IdentifiersChangedAction Action
        {
            get { return _action; }
        }

        public IEnumerable<T> Added
        {
            get { return _added; }
        }

        public IEnumerable<T> Removed
        {
            get { return _removed; }
        }
    }
}
