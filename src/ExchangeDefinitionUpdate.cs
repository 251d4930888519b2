/*
 * Carries the set of change tags for one exchange plus a final flag that marks the exchange as
 * deleted. Once final it refuses further merges, and merging a final update into a live one makes
 * the live one final too.
 */
using CALRIRIX.GeneralFunctionLibrary;

namespace CALRIRIX.Business
{
    public class ExchangeDefinitionUpdate : TagUpdate<ExchangeUpdate>
    {
        #region Public interface

        public bool Deleted
        {
            get { return m_bDeleted; }
        }

        public ExchangeDefinition Exchange
        {
            get { return m_Exchange; }
        }

        #endregion

        #region Constructor

        public ExchangeDefinitionUpdate(ExchangeDefinition Exchange)
        {
            m_Exchange = Exchange;
        }


        #endregion

        #region IUpdate Members

        public override UpdateType TypeID()
        {
            return UpdateType.DefinitionExch;
        }

        /// <summary>
        /// Merges only updates of the same type for the same exchange ID. It returns the base merge
        /// result, or true when the incoming update is final.
        /// </summary>
        public override bool Merge(IUpdate update)
        {
            if (FinalObject())
                return false;

            if (update.TypeID() == TypeID())
            {
                ExchangeDefinitionUpdate del = update as ExchangeDefinitionUpdate;
                if (del != null && del.Exchange.ExchangeID == this.Exchange.ExchangeID)
                {
                    bool bBaseResult = base.Merge(update);
                    if (del.FinalObject())
                    {
                        MakeFinalObject();
                        return true;
                    }
                    return bBaseResult;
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
            m_bDeleted = true;
        }

        public override bool FinalObject()
        {
            return m_bDeleted;
        }

        public override IUpdate Clone()
        {
            // The copy is made by merging this update into a fresh one, so both the tags and the
            // final flag carry over through Merge.
            ExchangeDefinitionUpdate copy = new ExchangeDefinitionUpdate(m_Exchange);
            copy.Merge(this);
            return copy;
        }

        /// <summary>
        /// Resets the final flag as well as the tags, so the same object can collect updates again
        /// after a deletion was reported.
        /// </summary>
        public override void Clear()
        {
            m_bDeleted = false;
            base.Clear();
        }

        #endregion

        #region Private member variables

        private bool m_bDeleted = false;
        private ExchangeDefinition m_Exchange = null;       

        #endregion
    }
}
