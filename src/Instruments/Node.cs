/*
 * Character trie node. Add walks an item one character per level, at most min(length, maxDepth)
 * levels deep, and stores id in a sorted, duplicate-free list at the last node reached. GetRootOf
 * steps one character down. GetItems collects the ids of a node and all its descendants into a
 * sorted, duplicate-free list.
 */
using System;
using System.Collections.Generic;

namespace CALRIRIX.Business.Instruments
{
    public class Node
    {
        private List<string> _data;
        Dictionary<char, Node> _nodeDic;
        public Node()
        {
        }

        public void SetData(string data)
        {
            if (_data == null)
                _data = new List<string>();
            var index = _data.BinarySearch(data);
            if (index < 0)
                _data.Insert(~index, data);
        }

        /// <summary>
        /// item[depth] is indexed directly, so length must not exceed item.Length. Add("ABCD", 0,
        /// 4, "id", 2) creates A then B and stores "id" at the B node, so items sharing a prefix
        /// longer than maxDepth share one bucket.
        /// </summary>
        public void Add(string item, int depth, int length, string id, int maxDepth)
        {
            if (_nodeDic == null)
                _nodeDic = new Dictionary<char, Node>();
            char key = item[depth];
            Node node;
            if (!_nodeDic.TryGetValue(key, out node))
            {
                node = new Node();
                _nodeDic.Add(key, node);
            }
            if (depth + 1 < Math.Min(length, maxDepth))
            {
                node.Add(item, depth + 1, length, id, maxDepth);
            }
            else
            {
                node.SetData(id);
            }
        }

        internal Node GetRootOf(char currentChar)
        {
            Node retVal = null;
            if (_nodeDic != null)
                _nodeDic.TryGetValue(currentChar, out retVal);
            return retVal;
        }

        internal void GetItems(List<string> returnString)
        {
            if (_data != null)
            {
                foreach (string s in _data)
                {
                    var idx = returnString.BinarySearch(s);
                    if (idx < 0)
                        returnString.Insert(~idx, s);
                }
            }

            if (_nodeDic != null)
            {
                foreach (Node node in _nodeDic.Values)
                {
                    node.GetItems(returnString);
                }
            }
        }
    }
}
