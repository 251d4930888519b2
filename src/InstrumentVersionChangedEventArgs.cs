/*
 * Event data carrying the symbols whose instrument version changed; the list passed in is exposed
 * as is, not copied.
 */
using System;
using System.Collections.Generic;

namespace CALRIRIX.Business
{
    public class InstrumentVersionChangedEventArgs : EventArgs
    {
        private readonly List<string> _changedSymbols;

        public InstrumentVersionChangedEventArgs(List<string> changedSymbols)
        {
            _changedSymbols = changedSymbols;
        }
        public List<string> ChangedSymbols => _changedSymbols;
    }
}
