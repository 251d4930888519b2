/*
 * Indexes strings by their upper-cased first character into a dictionary of Node roots, so lookups
 * are case-insensitive.
 */
using System;
using System.Collections.Generic;

namespace CALRIRIX.Business.Instruments
{
    public class SearchLookup
    {
        /// <summary>
        /// Caps how many characters Add passes on and how many Lookup walks; a longer query uses
        /// only its first 20 characters.
        /// </summary>
        private readonly int DEPTH = 20;
        private Dictionary<char, Node> _nodeDic = new Dictionary<char, Node>();

        public void Add(string item, string id)
        {
            if (string.IsNullOrEmpty(item))
                return;

            item = item.ToUpper();
            char c = item[0];
            Node n;
            if (!_nodeDic.TryGetValue(c, out n))
            {
                n = new Node();
                _nodeDic.Add(c, n);
            }
            if (1 < item.Length)
            {
                n.Add(item, 1, item.Length, id, DEPTH);
            }
            else
            {
                // A one-character item stores its id directly on the root node for that character.
                n.SetData(id);
            }

        }

        internal List<string> Lookup(string item, List<string> returnString)
        {
            if (string.IsNullOrEmpty(item))
                return returnString;

            item = item.ToUpper();
            char c = item[0];
            Node n;
            if (_nodeDic.TryGetValue(c, out n))
            {
                // For "ABC", 'A' selects the root, then 'B' and 'C' are followed via GetRootOf; a
                // missing step returns the list unchanged.
                for (int i = 1; i < Math.Min(item.Length, DEPTH); i++)
                {
                    c = item[i];
                    n = n.GetRootOf(c);
                    if (n == null)
                        return returnString;
                }
                // Results are appended to the caller's list, which is also the return value.
                n.GetItems(returnString);
            }
            return returnString;
        }
    }
}
