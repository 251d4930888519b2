using System;

namespace CALRIRIX.Business
{
    /// <summary>
    /// This class encapsulates all data necessary for the retrieval of a stock-price from its dictionary
    /// </summary>
    public class DictionaryEntryRetrieverEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the instrument definition for a stock-price dictionary lookup; the setter lets
        /// handlers replace it.
        /// </summary>
        private InstrumentDefinitionClass data = null;

        public DictionaryEntryRetrieverEventArgs(InstrumentDefinitionClass dataIn)
        {
            data = dataIn;
        }

        public InstrumentDefinitionClass Data
        {
            get { return data; }
            set { data = value; }
        }
    }
}
