using System.Collections.Generic;

namespace CALRIRIX.Business.Dictionary.DataModel
{
    /// <summary>
    /// One node of the instrument hierarchy: a root, a branch or an instrument. Path is the
    /// '#'-separated path from the root and Name its last chunk, so a node's children are told
    /// apart by Name.
    /// </summary>
    public class SymbolEntry
    {
        /// <summary>
        /// Children by Name, beside the ordered Children list.
        /// </summary>
        private Dictionary<string, SymbolEntry> _childrenByName;

        public SymbolEntry(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; private set; }
        public string Path { get; private set; }
        /// <summary>
        /// Root the node hangs under, the key of its tree; empty for a root itself.
        /// </summary>
        public string ParentRoot { get; set; }
        /// <summary>
        /// The instrument symbol; a root or branch built from a path carries its path here.
        /// </summary>
        public string Symbol { get; set; }
        public string SymbolSfx { get; set; }
        public long VersionNumber { get; set; }
        public bool Deleted { get; set; }
        /// <summary>
        /// True for a UK or Irish instrument.
        /// </summary>
        public bool IsEuropean { get; set; }
        /// <summary>
        /// True for a node received from the server in this session, false for one read back from
        /// the hierarchy file.
        /// </summary>
        public bool IsNew { get; set; }

        /// <summary>
        /// Null until the first child is added.
        /// </summary>
        public List<SymbolEntry> Children { get; private set; }

        public SymbolEntry FindChild(string name)
        {
            SymbolEntry child = null;
            if (_childrenByName != null && name != null)
            {
                _childrenByName.TryGetValue(name, out child);
            }
            return child;
        }

        /// <summary>
        /// A child with the same Name is replaced, as UpdateChild does.
        /// </summary>
        public void AddChild(SymbolEntry child)
        {
            if (child == null) return;
            if (FindChild(child.Name) != null)
            {
                UpdateChild(child);
                return;
            }

            if (Children == null)
            {
                Children = new List<SymbolEntry>();
                _childrenByName = new Dictionary<string, SymbolEntry>();
            }
            Children.Add(child);
            _childrenByName.Add(child.Name, child);
        }

        /// <summary>
        /// Puts the given node in the place of the child with the same Name. The new node takes
        /// over the old one's children when it has none of its own. An unknown Name is added.
        /// </summary>
        public void UpdateChild(SymbolEntry child)
        {
            if (child == null) return;
            var old = FindChild(child.Name);
            if (old == null)
            {
                AddChild(child);
                return;
            }
            if (ReferenceEquals(old, child)) return;

            if (child.Children == null && old.Children != null)
            {
                child.Children = old.Children;
                child._childrenByName = old._childrenByName;
            }
            Children[Children.IndexOf(old)] = child;
            _childrenByName[child.Name] = child;
        }

        /// <summary>
        /// Removes the child with the same Name, if there is one.
        /// </summary>
        public void DeleteChild(SymbolEntry child)
        {
            if (child == null) return;
            var old = FindChild(child.Name);
            if (old == null) return;

            Children.Remove(old);
            _childrenByName.Remove(child.Name);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
