/*
 * Provides the LSE-based instrument registered under the factory key SETS. Create builds one from
 * the suffixed symbol and ignores the instrument type, and all other behaviour comes from
 * InstrumentDefinitionLSE.
 */
using CALRIRIX.Business.InstrumentDefinition.Core;
using CALRIRIX.Business.InstrumentDefinition.Interfaces;
using CALRIRIX.Business.InstrumentDefinition.Core.Misc;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;

namespace CALRIRIX.Business
{
	public class InstrumentDefinitionSets : InstrumentDefinitionLSE
	{
        internal static IInstrumentHandler Create(string strSymbolSfx, string instrumentType)
        {
            return new InstrumentDefinitionSets(strSymbolSfx);
        }

        public static string FactoryKey
        {
			get
			{
				return "SETS";
			}
        }

        protected InstrumentDefinitionSets(string strSymbol)
            : base(strSymbol)
        {
        }
    }
}
