/*
 * Collects the FIX tags changed on one instrument, inherited from TagUpdate, together with a
 * deleted flag that also serves as the final-object marker. Once final, an update accepts no
 * further merges. Otherwise Merge takes only instrument updates for the same symbol, merges their
 * tags, and becomes final itself when the incoming update is final. Clone builds a fresh update
 * for the same instrument and merges this one into it, so the tags and the final flag carry over.
 * Clear resets the flag before clearing the tags.
 */
using CALRIRIX.Business.InstrumentDefinition.Core;
using CALRIRIX.Business.InstrumentDefinition.Updates.Interfaces;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business
{
    public class InstrumentDefinitionUpdate : TagUpdate<FixTag>, IInstrumentUpdate
	{
        #region Data Fields
        bool _bDeleted = false;
        private readonly InstrumentDefinitionClass _instrument;
        #endregion

        public InstrumentDefinitionUpdate(InstrumentDefinitionClass instrument)
        {
            _instrument = instrument;
        }

        #region Public Properties

        public bool Deleted
        {
            get
            {
                return _bDeleted;
            }
            set
            {
                _bDeleted = value;
            }
        }

        public InstrumentDefinitionClass Instrument
        {
            get
            {
                return _instrument;
            }
        }

        #endregion

        #region IUpdate Members

        public override UpdateType TypeID()
        {
            return UpdateType.UPDATE_TYPE_INSTRUMENT;
        }

        public override bool Merge(IUpdate update)
        {
            if (FinalObject())
                return false;
            if (update.TypeID() == TypeID())
            {
                InstrumentDefinitionUpdate instrument = update as InstrumentDefinitionUpdate;
                if (instrument != null && instrument.Instrument.Symbol == this.Instrument.Symbol)
                {
                    var baseMerge = base.Merge(update);
                    // Deletion wins: a final incoming update makes this one final and reports
                    // true, whatever the tag merge returned.
                    if (instrument.FinalObject())
                    {
                        MakeFinalObject();
                        return true;

                    }
                    return baseMerge;
                }
            }
            return false;
        }

        public override bool SupportFinalObject()
        {
            return true;
        }

        public override void MakeFinalObject()
        {
            _bDeleted = true;
        }

        public override bool FinalObject()
        {
            return _bDeleted;
        }

        public override IUpdate Clone()
        {
            InstrumentDefinitionUpdate clone = new InstrumentDefinitionUpdate(_instrument);
            clone.Merge(this);
            return clone;
        }

        public override void Clear()
        {
            _bDeleted = false;
            base.Clear();
        }

        #endregion
    }

}
