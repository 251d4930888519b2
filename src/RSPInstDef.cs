/*
 * Wraps a single instrument definition supplied at construction and exposes it through a
 * read-write property.
 */
using CALRIRIX.Business.Instruments;

namespace CALRIRIX.Business
{
    public class RSPInstDef
    {
        #region Properties

        public InstrumentDefinitionClass InstrumentDef
        {
            get { return instrumentDef; }
            set { instrumentDef = value; }
        }

        #endregion Properties

        #region Fields

        /// <summary>
        /// Holds whatever the constructor receives, including null.
        /// </summary>
        private InstrumentDefinitionClass instrumentDef = null;

        #endregion Fields

        #region Constructors

        public RSPInstDef(InstrumentDefinitionClass instrumentDefIN)
        {
            instrumentDef = instrumentDefIN;
        }

        #endregion Constructors
    }
}
