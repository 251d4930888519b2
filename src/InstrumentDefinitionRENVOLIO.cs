using CALRIRIX.Business.InstrumentDefinition.Interfaces;
using CALRIRIX.GeneralFunctionLibrary;
using CALRIRIX.GeneralFunctionLibrary.Fix;
using CALRIRIX.Protobuf.Models;

namespace CALRIRIX.Business
{
    public class InstrumentDefinitionRENVOLIO : InstrumentDefinitionDMA
    {
        /// <summary>
        /// Picks the RENVOLIO subclass by instrument type text, matched exactly. Any other type
        /// gets the plain RENVOLIO definition.
        /// </summary>
        internal static IInstrumentHandler Create(string strSymbol, string instrumentType)
        {
            switch (instrumentType)
            {
                case "ConstantLeverageTradeable": //this should be data-driven ideally but supports RENVOLIO simply for now.
                    return new InstrumentDefinitionRENVOLIOConstantLeverage(strSymbol);
                case "CoveredWarrantTradeable":
                    return new InstrumentDefinitionRENVOLIOCoveredWarrants(strSymbol);
                default:
                    return new InstrumentDefinitionRENVOLIO(strSymbol);
            }
        }
        /// <summary>
        /// The key under which this definition is registered.
        /// </summary>
        public static string FactoryKey => "RENVOLIO";
        public InstrumentDefinitionRENVOLIO(string strSymbol) 
            : base(strSymbol)
        {
        }
    }
}
