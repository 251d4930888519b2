/*
 * Represents a queued instrument-download update identified by a symbol suffix, which is the only
 * thing Merge compares, so any two such updates, including subclasses, with the same suffix merge
 * into one; the final-object members do nothing.
 */
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business
{
    public class InstrumentDownloadUpdate : IUpdate
    {
        readonly string _strSymbolSfx = "";

        public InstrumentDownloadUpdate(string strSymbolSfx)
        {
            _strSymbolSfx = strSymbolSfx;
        }

        public string SymbolSfx
        {
            get { return _strSymbolSfx; }
        }

        public bool Merge(IUpdate update)
        {
            InstrumentDownloadUpdate iu = update as InstrumentDownloadUpdate;
            if (iu != null)
            {
                // Ordinal string comparison: the suffix "A" merges with "A" but not with "a".
                if (_strSymbolSfx == iu._strSymbolSfx)
                { return true;}
            }
            return false;
        }

        public IUpdate Clone()
        {
            // Shallow copy: reference fields of subclasses point to the same objects as the
            // original.
            return (IUpdate)MemberwiseClone();
        }

        public UpdateType TypeID()
        {
            return UpdateType.InstrumentDownload;
        }

        #region IUpdate Members


        public void MakeFinalObject()
        {
        }

        public bool SupportFinalObject()
        {
            return false;
        }

        public bool FinalObject()
        {
            return false;
        }

        #endregion
    }
}
