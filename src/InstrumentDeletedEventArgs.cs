/*
 * Event data carrying the instrument definition that was deleted, fixed at construction and
 * exposed read-only.
 */
using System;

namespace CALRIRIX.Business
{
    public class InstrumentDeletedEventArgs : EventArgs
    {
        private readonly InstrumentDefinitionClass _instrumentDefinition;

        public InstrumentDeletedEventArgs(InstrumentDefinitionClass instrumentDefinition)
        {
            _instrumentDefinition = instrumentDefinition;
        }
        public InstrumentDefinitionClass InstrumentDefinition => _instrumentDefinition;
    }
}
