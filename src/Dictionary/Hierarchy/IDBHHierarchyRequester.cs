/*
 * Requests exchange hierarchy deltas from a string-to-long map and a maximum version. Each update
 * arrives as a string with a completion flag.
 */
using System.Collections.Generic;

namespace CALRIRIX.Business.Dictionary.Hierarchy
{
    public delegate void DBHHierarchyUpdate(string update, bool complete);

    public interface IDBHHierarchyRequester
    {
        event DBHHierarchyUpdate HierarchyUpdateReceivedEvent;
        void RequestDBHExchangeDeltas(Dictionary<string, long> dictionary, long maxVersion);
        void Dispose();
    }
}
