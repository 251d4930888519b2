using System;
using System.Collections.Generic;

namespace CALRIRIX.Business.Dictionary.DataModel
{
    /// <summary>
    /// Event arguments for an event that concerns many <b>SymbolEntry</b> nodes at once, such as
    /// <b>InstrumentsExpiredEvent</b>.
    /// </summary>
    public class SymbolEntryMassUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// Create new instance of the class.
        /// </summary>
        /// <param name="symbolEntries">The nodes concerned; may be empty.</param>
        public SymbolEntryMassUpdateEventArgs(List<SymbolEntry> symbolEntries)
        {
            _symbolEntries = symbolEntries;
        }

        /// <summary>
        /// Symbol entries corresponding to received update.
        /// </summary>
        public List<SymbolEntry> SymbolEntries
        {
            get { return _symbolEntries; }
        }

        private readonly List<SymbolEntry> _symbolEntries;
    }
}
