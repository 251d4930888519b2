// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System.Collections.Generic;

namespace CALRIRIX.GeneralFunctionLibrary
{
    /// <summary>
    /// An update made of the set of tags (fields) that changed. Merging adds the other update's
    /// tags. Subclasses give the kind and the copy; final-object support is off by default.
    /// </summary>
    public abstract class TagUpdate<T> : IUpdate
    {
        private readonly HashSet<T> _tags = new HashSet<T>();
        private readonly object _sync = new object();

        public int Count
        {
            get { lock (_sync) return _tags.Count; }
        }

        /// <summary>Marks a tag as changed; adding it twice keeps one entry.</summary>
        public void Add(T tag)
        {
            lock (_sync) _tags.Add(tag);
        }

        public bool Contains(T tag)
        {
            lock (_sync) return _tags.Contains(tag);
        }

        public virtual void Clear()
        {
            lock (_sync) _tags.Clear();
        }

        /// <summary>
        /// Adds the tags of an update of the same kind. Returns false, leaving this one unchanged,
        /// when this update is final or the other one is of another kind.
        /// </summary>
        public virtual bool Merge(IUpdate update)
        {
            if (update == null || FinalObject() || update.TypeID() != TypeID())
                return false;
            var other = update as TagUpdate<T>;
            if (other == null)
                return false;
            if (ReferenceEquals(other, this))
                return true;

            T[] tags;
            lock (other._sync)
            {
                tags = new T[other._tags.Count];
                other._tags.CopyTo(tags);
            }
            lock (_sync)
            {
                foreach (T tag in tags)
                    _tags.Add(tag);
            }
            return true;
        }

        public abstract IUpdate Clone();

        public abstract UpdateType TypeID();

        public virtual void MakeFinalObject()
        {
        }

        public virtual bool SupportFinalObject()
        {
            return false;
        }

        public virtual bool FinalObject()
        {
            return false;
        }
    }
}
