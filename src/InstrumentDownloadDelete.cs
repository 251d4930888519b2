using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business
{
    /// <summary>
    /// Inherits suffix-based Merge, so a delete can merge with a plain download update for the same
    /// suffix; the inherited Clone copies the delete with its Instrument.
    /// </summary>
    public class InstrumentDownloadDelete : InstrumentDownloadUpdate, IUpdate
    {
        bool _isDeleted;
        InstrumentDefinitionClass _instrument;
        /// <summary>
        /// Starts with IsDeleted set to true, so a new delete message always reports the instrument
        /// as removed until a caller changes it.
        /// </summary>
        public InstrumentDownloadDelete(string strSymbolSfx, InstrumentDefinitionClass instrument)
            : base(strSymbolSfx)
        {
            _isDeleted = true;
            _instrument = instrument;
        }

        public bool IsDeleted
        {
            get { return _isDeleted; }
            set { _isDeleted = value; }
        }

        public InstrumentDefinitionClass Instrument
        {
            get { return _instrument; }
            set { _instrument = value; }
        }
    }
}
