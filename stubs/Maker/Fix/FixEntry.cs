// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CALRIRIX.GeneralFunctionLibrary.Fix
{
    /// <summary>
    /// One field of a FIX message: a tag and its text value. A repeating group is a FixComplexEntry.
    /// </summary>
    public abstract class FixEntry
    {
        protected FixEntry(FixTag tag, string value)
        {
            Tag = tag;
            Value = value ?? string.Empty;
        }

        public FixTag Tag { get; }

        /// <summary>
        /// The field text. A repeating group written without a count has an empty value.
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// Writes the field in wire form, "tag=value" and SOH for a simple field.
        /// </summary>
        internal abstract void Write(StringBuilder sb, FixTag tag);

        internal static void WriteTagValue(StringBuilder sb, FixTag tag, string value)
        {
            sb.Append(((int)tag).ToString(CultureInfo.InvariantCulture));
            sb.Append('=');
            sb.Append(value);
            sb.Append(FixMessage.FieldSeparator);
        }
    }

    /// <summary>
    /// A plain tag=value field. ToString gives the value.
    /// </summary>
    public class FixSimpleEntry : FixEntry
    {
        public FixSimpleEntry(FixTag tag, string value)
            : base(tag, value)
        {
        }

        /// <summary>
        /// Set when the field was parsed from a group nested inside a group entry: the group's text
        /// is kept as read so that it is written back unchanged.
        /// </summary>
        internal string GroupText { get; set; }

        internal override void Write(StringBuilder sb, FixTag tag)
        {
            if (GroupText != null)
            {
                sb.Append(GroupText);
            }
            else
            {
                WriteTagValue(sb, tag, Value);
            }
        }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// A repeating group: the count tag, then the entries. On the wire the group is written as
    /// "tag=[count]" SOH, STX, each entry's fields followed by EOT, then ETX.
    /// </summary>
    public class FixComplexEntry : FixEntry
    {
        private readonly List<FixSimpleEntrySortedDictionary> _entries = new List<FixSimpleEntrySortedDictionary>();

        public FixComplexEntry(FixTag tag)
            : base(tag, string.Empty)
        {
        }

        /// <summary>
        /// The value is written after the count tag, e.g. the number of entries.
        /// </summary>
        public FixComplexEntry(FixTag tag, string value)
            : base(tag, value)
        {
        }

        public List<FixSimpleEntrySortedDictionary> Entries
        {
            get { return _entries; }
        }

        public void Add(FixSimpleEntrySortedDictionary entry)
        {
            if (entry != null)
            {
                _entries.Add(entry);
            }
        }

        /// <summary>
        /// Appends the whole group in wire form.
        /// </summary>
        public void ToStringBuilder(StringBuilder sb)
        {
            Write(sb, Tag);
        }

        internal override void Write(StringBuilder sb, FixTag tag)
        {
            WriteTagValue(sb, tag, Value);
            sb.Append(FixMessage.GroupStart);
            foreach (FixSimpleEntrySortedDictionary entry in _entries)
            {
                entry.Write(sb);
                sb.Append(FixMessage.EntryEnd);
            }
            sb.Append(FixMessage.GroupEnd);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            ToStringBuilder(sb);
            return sb.ToString();
        }
    }

    /// <summary>
    /// Writing side of one repeating-group entry.
    /// </summary>
    public interface IFixSimpleEntrySortedDictionary
    {
        void Set(FixTag tag, string value);
    }

    /// <summary>
    /// The fields of one repeating-group entry, kept in the order they were added (the first field
    /// opens the entry).
    /// </summary>
    public class FixSimpleEntrySortedDictionary : IFixSimpleEntrySortedDictionary
    {
        private readonly OrderedTagDictionary<FixSimpleEntry> _dictionary = new OrderedTagDictionary<FixSimpleEntry>();

        public IDictionary<FixTag, FixSimpleEntry> Dictionary
        {
            get { return _dictionary; }
        }

        /// <summary>
        /// Sets or replaces the field; a null value removes it.
        /// </summary>
        public void Set(FixTag tag, string value)
        {
            if (value == null)
            {
                _dictionary.Remove(tag);
                return;
            }
            _dictionary[tag] = new FixSimpleEntry(tag, value);
        }

        public bool TryGet(FixTag tag, out string value)
        {
            FixSimpleEntry entry;
            if (_dictionary.TryGetValue(tag, out entry) && entry != null)
            {
                value = entry.Value;
                return true;
            }
            value = null;
            return false;
        }

        /// <summary>
        /// The field value, or null when the entry lacks the tag.
        /// </summary>
        public string Get(FixTag tag)
        {
            string value;
            TryGet(tag, out value);
            return value;
        }

        public bool Exists(FixTag tag)
        {
            return _dictionary.ContainsKey(tag);
        }

        internal void Write(StringBuilder sb)
        {
            foreach (KeyValuePair<FixTag, FixSimpleEntry> pair in _dictionary)
            {
                if (pair.Value != null)
                {
                    pair.Value.Write(sb, pair.Key);
                }
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }
    }

    /// <summary>
    /// Dictionary keyed by tag that enumerates in insertion order, so a parsed message is written
    /// back with its fields where they were. Replacing a value keeps its place.
    /// </summary>
    internal sealed class OrderedTagDictionary<TValue> : IDictionary<FixTag, TValue>
    {
        private readonly Dictionary<FixTag, TValue> _values = new Dictionary<FixTag, TValue>();
        private readonly List<FixTag> _order = new List<FixTag>();

        public TValue this[FixTag key]
        {
            get { return _values[key]; }
            set
            {
                if (!_values.ContainsKey(key))
                {
                    _order.Add(key);
                }
                _values[key] = value;
            }
        }

        public ICollection<FixTag> Keys
        {
            get { return _order.ToArray(); }
        }

        public ICollection<TValue> Values
        {
            get
            {
                List<TValue> values = new List<TValue>(_order.Count);
                foreach (FixTag key in _order)
                {
                    values.Add(_values[key]);
                }
                return values;
            }
        }

        public int Count
        {
            get { return _order.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(FixTag key, TValue value)
        {
            _values.Add(key, value);
            _order.Add(key);
        }

        public void Add(KeyValuePair<FixTag, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public void Clear()
        {
            _values.Clear();
            _order.Clear();
        }

        public bool Contains(KeyValuePair<FixTag, TValue> item)
        {
            TValue value;
            return _values.TryGetValue(item.Key, out value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);
        }

        public bool ContainsKey(FixTag key)
        {
            return _values.ContainsKey(key);
        }

        public void CopyTo(KeyValuePair<FixTag, TValue>[] array, int arrayIndex)
        {
            foreach (KeyValuePair<FixTag, TValue> pair in this)
            {
                array[arrayIndex++] = pair;
            }
        }

        public bool Remove(FixTag key)
        {
            if (_values.Remove(key))
            {
                _order.Remove(key);
                return true;
            }
            return false;
        }

        public bool Remove(KeyValuePair<FixTag, TValue> item)
        {
            return Contains(item) && Remove(item.Key);
        }

        public bool TryGetValue(FixTag key, out TValue value)
        {
            return _values.TryGetValue(key, out value);
        }

        public IEnumerator<KeyValuePair<FixTag, TValue>> GetEnumerator()
        {
            // A snapshot, so a caller may remove entries while enumerating.
            FixTag[] keys = _order.ToArray();
            foreach (FixTag key in keys)
            {
                TValue value;
                if (_values.TryGetValue(key, out value))
                {
                    yield return new KeyValuePair<FixTag, TValue>(key, value);
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
