// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace CALRIRIX.GeneralFunctionLibrary.Fix
{
    /// <summary>
    /// A FIX message: SOH-separated tag=value fields in the order they were read or set. A
    /// repeating group is written "tag=[count]" SOH, STX, each entry's fields followed by EOT,
    /// then ETX; Parse reads the same form back, so parse and ToString round-trip.
    /// </summary>
    public class FixMessage : IL2Message
    {
        internal const char FieldSeparator = '\u0001';
        internal const char GroupStart = '\u0002';
        internal const char GroupEnd = '\u0003';
        internal const char EntryEnd = '\u0004';

        private readonly OrderedTagDictionary<FixEntry> _entries = new OrderedTagDictionary<FixEntry>();

        public FixMessage()
        {
        }

        public FixMessage(string fixText)
        {
            Parse(fixText);
        }

        /// <summary>
        /// The fields by tag, in message order. Changes made here change the message.
        /// </summary>
        public IDictionary<FixTag, FixEntry> Entries
        {
            get { return _entries; }
        }

        /// <summary>
        /// The value of the field, or null when the message lacks it.
        /// </summary>
        public string this[FixTag tag]
        {
            get { return Get(tag); }
        }

        #region Reading

        public bool TryGet(FixTag tag, out string value)
        {
            FixEntry entry;
            if (_entries.TryGetValue(tag, out entry) && entry != null)
            {
                value = entry.Value;
                return true;
            }
            value = null;
            return false;
        }

        /// <summary>
        /// The value of the field, or null when the message lacks it.
        /// </summary>
        public string Get(FixTag tag)
        {
            string value;
            TryGet(tag, out value);
            return value;
        }

        public bool Exists(FixTag tag)
        {
            return _entries.ContainsKey(tag);
        }

        /// <summary>
        /// The field itself (simple or group), or null.
        /// </summary>
        public FixEntry GetEntry(FixTag tag)
        {
            FixEntry entry;
            _entries.TryGetValue(tag, out entry);
            return entry;
        }

        /// <summary>
        /// The repeating group under the count tag, or null when the tag is absent or not a group.
        /// </summary>
        public FixComplexEntry GetComplexEntry(FixTag tag)
        {
            return GetEntry(tag) as FixComplexEntry;
        }

        public bool TryGetComplexEntry(FixTag tag, ref FixComplexEntry entry)
        {
            FixComplexEntry found = GetComplexEntry(tag);
            if (found == null)
            {
                return false;
            }
            entry = found;
            return true;
        }

        #endregion

        #region Writing

        /// <summary>
        /// Sets or replaces the field, keeping its place; a null value removes it.
        /// </summary>
        public void Set(FixTag tag, string value)
        {
            if (value == null)
            {
                _entries.Remove(tag);
                return;
            }
            _entries[tag] = new FixSimpleEntry(tag, value);
        }

        /// <summary>
        /// Sets or replaces the field under the entry's own tag. A null entry is ignored.
        /// </summary>
        public void Set(FixEntry entry)
        {
            if (entry == null)
            {
                return;
            }
            _entries[entry.Tag] = entry;
        }

        public bool Remove(FixTag tag)
        {
            return _entries.Remove(tag);
        }

        public bool TryRemove(FixTag tag)
        {
            return _entries.Remove(tag);
        }

        #endregion

        #region Parsing

        /// <summary>
        /// Replaces the content with the fields read from FIX text. Empty fields between
        /// separators and a trailing SOH are tolerated; a field whose tag is not a number is skipped.
        /// </summary>
        public void Parse(string fixText)
        {
            _entries.Clear();
            if (string.IsNullOrEmpty(fixText))
            {
                return;
            }

            int pos = 0;
            while (pos < fixText.Length)
            {
                char c = fixText[pos];
                if (c == FieldSeparator || c == GroupEnd || c == EntryEnd || c == GroupStart || c == '\r' || c == '\n')
                {
                    pos++;
                    continue;
                }

                FixEntry entry = ReadField(fixText, ref pos, false);
                if (entry != null)
                {
                    _entries[entry.Tag] = entry;
                }
            }
        }

        /// <summary>
        /// True when the text holds a repeating group in the form ToString writes (a field followed
        /// by STX).
        /// </summary>
        public static bool IsComplex(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            int equals = text.IndexOf('=');
            int start = text.IndexOf(GroupStart);
            return equals > 0 && start > equals;
        }

        /// <summary>
        /// Reads one field at pos (and the group that follows it, if any) and moves pos past it.
        /// Returns null for a field with a tag that is not a number.
        /// </summary>
        private static FixEntry ReadField(string text, ref int pos, bool inGroup)
        {
            int start = pos;
            int end = pos;
            while (end < text.Length && !IsFieldEnd(text[end], inGroup))
            {
                end++;
            }

            string field = text.Substring(start, end - start);
            pos = end;
            if (pos < text.Length && text[pos] == FieldSeparator)
            {
                pos++;
            }

            int equals = field.IndexOf('=');
            int number = 0;
            if (equals <= 0
                || !int.TryParse(field.Substring(0, equals).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                return null;
            }
            FixTag tag = (FixTag)number;
            string value = field.Substring(equals + 1);

            if (pos < text.Length && text[pos] == GroupStart)
            {
                pos++;
                return ReadGroup(text, ref pos, tag, value);
            }
            return new FixSimpleEntry(tag, value);
        }

        private static bool IsFieldEnd(char c, bool inGroup)
        {
            if (c == FieldSeparator)
            {
                return true;
            }
            return inGroup && (c == GroupStart || c == GroupEnd || c == EntryEnd);
        }

        /// <summary>
        /// Reads group entries after the STX up to and including the ETX. Each entry ends with EOT;
        /// an STX opening an entry is also accepted.
        /// </summary>
        private static FixComplexEntry ReadGroup(string text, ref int pos, FixTag tag, string value)
        {
            FixComplexEntry group = new FixComplexEntry(tag, value);
            FixSimpleEntrySortedDictionary current = null;

            while (pos < text.Length)
            {
                char c = text[pos];
                if (c == GroupEnd)
                {
                    pos++;
                    break;
                }
                if (c == EntryEnd)
                {
                    pos++;
                    group.Add(current ?? new FixSimpleEntrySortedDictionary());
                    current = null;
                    continue;
                }
                if (c == GroupStart || c == FieldSeparator || c == '\r' || c == '\n')
                {
                    pos++;
                    continue;
                }

                int fieldStart = pos;
                FixEntry field = ReadField(text, ref pos, true);
                if (field == null)
                {
                    continue;
                }
                if (current == null)
                {
                    current = new FixSimpleEntrySortedDictionary();
                }

                FixSimpleEntry simple = field as FixSimpleEntry;
                if (simple == null)
                {
                    // A group nested in an entry is kept as its text, so it is written back as read.
                    simple = new FixSimpleEntry(field.Tag, field.Value);
                    simple.GroupText = text.Substring(fieldStart, pos - fieldStart);
                }
                current.Dictionary[field.Tag] = simple;
            }

            if (current != null)
            {
                group.Add(current);
            }
            return group;
        }

        #endregion

        #region Text

        /// <summary>
        /// The message as FIX text, each field followed by SOH.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<FixTag, FixEntry> pair in _entries)
            {
                if (pair.Value != null)
                {
                    pair.Value.Write(sb, pair.Key);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The message for logs: "Name(number)=value" fields separated by '|', groups in brackets
        /// with entries separated by ';'.
        /// </summary>
        public string ToStringReadable()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<FixTag, FixEntry> pair in _entries)
            {
                if (sb.Length > 0)
                {
                    sb.Append('|');
                }
                AppendReadable(sb, pair.Key, pair.Value);
            }
            return sb.ToString();
        }

        private static Dictionary<FixTag, string> _tagNames;

        /// <summary>
        /// The first declared name of the tag (its main name rather than an alias), or its number.
        /// </summary>
        private static string TagName(FixTag tag)
        {
            Dictionary<FixTag, string> names = _tagNames;
            if (names == null)
            {
                names = new Dictionary<FixTag, string>();
                foreach (FieldInfo field in typeof(FixTag).GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    FixTag value = (FixTag)field.GetValue(null);
                    if (!names.ContainsKey(value))
                    {
                        names.Add(value, field.Name);
                    }
                }
                _tagNames = names;
            }
            string name;
            return names.TryGetValue(tag, out name) ? name : ((int)tag).ToString(CultureInfo.InvariantCulture);
        }

        private static void AppendReadable(StringBuilder sb, FixTag tag, FixEntry entry)
        {
            sb.Append(TagName(tag));
            sb.Append('(');
            sb.Append(((int)tag).ToString(CultureInfo.InvariantCulture));
            sb.Append(")=");
            sb.Append(entry == null ? string.Empty : entry.Value);

            FixComplexEntry group = entry as FixComplexEntry;
            if (group == null)
            {
                return;
            }
            sb.Append('[');
            for (int i = 0; i < group.Entries.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(';');
                }
                bool first = true;
                foreach (KeyValuePair<FixTag, FixSimpleEntry> field in group.Entries[i].Dictionary)
                {
                    if (!first)
                    {
                        sb.Append('|');
                    }
                    first = false;
                    AppendReadable(sb, field.Key, field.Value);
                }
            }
            sb.Append(']');
        }

        #endregion
    }

    /// <summary>
    /// The out-parameter form of TryGetComplexEntry (the message itself offers the ref form).
    /// </summary>
    public static class FixMessageExtensions
    {
        public static bool TryGetComplexEntry(this FixMessage message, FixTag tag, out FixComplexEntry entry)
        {
            entry = message == null ? null : message.GetComplexEntry(tag);
            return entry != null;
        }
    }
}
