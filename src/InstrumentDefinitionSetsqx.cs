/*
 * Provides the LSE-based instrument registered under the mixed-case factory key SETSqx. Create
 * builds one from the suffixed symbol and ignores the instrument type, and all other behaviour
 * comes from InstrumentDefinitionLSE.
 */
using CALRIRIX.Business.InstrumentDefinition.Core;
using CALRIRIX.Business.InstrumentDefinition.Core.Misc;
using CALRIRIX.Business.InstrumentDefinition.Interfaces;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business
{
	public class InstrumentDefinitionSetsQX : InstrumentDefinitionLSE
	{
        #region Statics

        internal static IInstrumentHandler Create(string strSymbolSfx, string instrumentType)
        {
            return new InstrumentDefinitionSetsQX(strSymbolSfx);
        }

        public static string FactoryKey
        {
			get
			{
				return "SETSqx";
			}
        }

        #endregion

        protected InstrumentDefinitionSetsQX(string strSymbol)
            : base(strSymbol)
        {
        }
    }
}
