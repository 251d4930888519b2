//This is a handy collection type for a handle collection, symbols to 
//handles;
using System.Collections.Generic;

namespace CALRIRIX.Business
{
    /// <summary>
    /// Dictionary from symbol to handle. The default string comparer makes symbol lookups
    /// case-sensitive.
    /// </summary>
    public class
        InstrumentDefinitionHandleCollection : Dictionary<string, InstrumentDefinitionHandle>
    {
        public InstrumentDefinitionHandleCollection()
        {
        }

        /// <summary>
        /// Copies the entries into a new dictionary, but both collections share the same handle
        /// objects.
        /// </summary>
        public InstrumentDefinitionHandleCollection(InstrumentDefinitionHandleCollection from)
            : base(from)
        {
        }
    }
}
