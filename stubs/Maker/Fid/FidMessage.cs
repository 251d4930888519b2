// Stand-in for the maker's library (not available here): written from what CALRIRIX.Business calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CALRIRIX.GeneralFunctionLibrary.Fid
{
    /// <summary>
    /// A price feed message: an ordered list of field/value pairs. The text form is the field key,
    /// '\x02', the value, '\x01', repeated. A key is the field's four-character code when it has
    /// one, otherwise its number in decimal. Parsing accepts the separators
    /// GeneralFunctions.CreateFIDMessageDictionary splits on but '\x1e' and pairs the tokens as key and value;
    /// a repeated field keeps its first place and takes the later value.
    /// </summary>
    public class FidMessage : IL2Message, IEnumerable<KeyValuePair<FidTag, string>>
    {
        private const char ValueSeparator = '\x02';
        private const char FieldSeparator = '\x01';
        // Not '\x1e': it separates the tiers inside a LiquidityLadder value (PriceInSizeConsts).
        private static readonly char[] Separators = { '\x01', '\x02', '\x03', '\x04', '\x1f', '\x00', '\n' };

        private readonly List<FidTag> _order = new List<FidTag>();
        private readonly Dictionary<FidTag, string> _values = new Dictionary<FidTag, string>();

        public FidMessage()
        {
        }

        public FidMessage(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;

            string[] tokens = text.Split(Separators);
            for (int i = 0; i + 1 < tokens.Length; i += 2)
            {
                if (TryParseField(tokens[i], out FidTag tag))
                    Set(tag, tokens[i + 1]);
            }
        }

        public string this[FidTag tag]
        {
            get { return Get(tag); }
            set { Set(tag, value); }
        }

        /// <summary>
        /// The value of the field, or null when the message does not carry it.
        /// </summary>
        public string Get(FidTag tag)
        {
            string value;
            return _values.TryGetValue(tag, out value) ? value : null;
        }

        public bool TryGet(FidTag tag, out string value)
        {
            return _values.TryGetValue(tag, out value);
        }

        public void Set(FidTag tag, string value)
        {
            if (!_values.ContainsKey(tag))
                _order.Add(tag);
            _values[tag] = value ?? string.Empty;
        }

        /// <summary>
        /// The field for a key as it appears in the text: a code of up to four characters is packed
        /// little-endian ("fref" gives 'f' | 'r' &lt;&lt; 8 | 'e' &lt;&lt; 16 | 'f' &lt;&lt; 24), a
        /// decimal number is the field number, and a longer name is looked up among the FidTag names.
        /// </summary>
        public static FidTag StringToField(string code)
        {
            FidTag tag;
            if (!TryParseField(code, out tag))
                throw new ArgumentException("Not a FID field code: '" + code + "'", nameof(code));
            return tag;
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            foreach (FidTag tag in _order)
            {
                builder.Append(FieldToString(tag)).Append(ValueSeparator).Append(_values[tag]).Append(FieldSeparator);
            }
            return builder.ToString();
        }

        public IEnumerator<KeyValuePair<FidTag, string>> GetEnumerator()
        {
            // Enumerates a copy, so a handler may Set fields while walking the message.
            var pairs = new List<KeyValuePair<FidTag, string>>(_order.Count);
            foreach (FidTag tag in _order)
                pairs.Add(new KeyValuePair<FidTag, string>(tag, _values[tag]));
            return pairs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private static bool TryParseField(string key, out FidTag tag)
        {
            tag = default(FidTag);
            if (string.IsNullOrEmpty(key))
                return false;

            int number;
            if (IsDigits(key) && int.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out number))
            {
                tag = (FidTag)number;
                return true;
            }

            if (key.Length <= 4)
            {
                int packed = 0;
                for (int i = 0; i < key.Length; i++)
                {
                    char c = key[i];
                    if (c > 0x7f)
                        return false;
                    packed |= c << (8 * i);
                }
                tag = (FidTag)packed;
                return true;
            }

            return Enum.TryParse(key, false, out tag);
        }

        private static string FieldToString(FidTag tag)
        {
            int value = (int)tag;
            var chars = new char[4];
            bool printable = true;
            for (int i = 0; i < 4; i++)
            {
                chars[i] = (char)((value >> (8 * i)) & 0xff);
                if (chars[i] <= ' ' || chars[i] > '~')
                    printable = false;
            }

            string code = new string(chars);
            // An all-digit code would read back as a number, so it is written as its number.
            if (printable && !IsDigits(code))
                return code;
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static bool IsDigits(string text)
        {
            foreach (char c in text)
            {
                if (c < '0' || c > '9')
                    return false;
            }
            return text.Length > 0;
        }
    }
}
