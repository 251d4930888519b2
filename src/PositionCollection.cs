/*
 * Position dictionary with a reference count that starts at 1 for its creator; AddRef and Release
 * return the new count, and Release never takes it below zero.
 */
using System.Collections.Generic;
using System.Xml.XPath;
using CALRIRIX.Messaging;
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business
{
    public class PositionCollection : Dictionary<string, PositionDefinition>
    {
        private int _RefCount;

        public PositionCollection()
        {
            _RefCount = 1;
        }

        internal int AddRef()
        {
            ++_RefCount;
            return _RefCount;
        }

        internal int Release()
        {
            if (_RefCount > 0)
            {
                --_RefCount;
            }
            return _RefCount;
        }
    }
}
