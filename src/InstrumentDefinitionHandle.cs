//Simple handle to hold a reference count, a pointer to an idef and a status.


namespace CALRIRIX.Business
{
    /// <summary>
    /// Handle for instrument definitions, contains status and refcount.
    /// </summary>
    public class InstrumentDefinitionHandle
    {

        private
            InstrumentDefinitionStatus _status = InstrumentDefinitionStatus.NotFound;

        public InstrumentDefinitionStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }

        private InstrumentDefinitionClass _instrument = null;
        public InstrumentDefinitionClass Instrument
        {
            get { return _instrument; }
            set { _instrument = value; }
        }

        private int _referenceCount = 1;

        public int ReferenceCount
        {
            get { return _referenceCount; }
            set { _referenceCount = value; }
        }
    }
}
