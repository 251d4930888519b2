/*
 * Handles OTC symbols whose first dot-separated part is one of eight binary prefixes, such as
 * "BT.X.Y". Create returns null for any other symbol, so the OTC factory builds a plain OTC
 * instrument instead, and all other behaviour is inherited.
 */
using CALRIRIX.Business.InstrumentDefinition.Interfaces;
using CALRIRIX.GeneralFunctionLibrary.Logger;

namespace CALRIRIX.Business
{
	public class InstrumentDefinitionOTCBinary : InstrumentDefinitionOTC
	{
        internal static IInstrumentHandler Create(string strSymbol, string instrumentType)
        {
            if (IsBinary(strSymbol))
            {
                return new InstrumentDefinitionOTCBinary(strSymbol);
            }
            return null;
        }

        public static string FactoryKey
        {
			get
			{
				return "OTCBIN";
			}
        }

        private static bool IsBinary(string strSymbol)
        {
            try
            {
                // Any exception while reading the prefix is logged at debug level and treated as
                // not binary.
                switch (InstrumentDefinitionOTC.GetSymbolProperties(strSymbol)[0])
                {
                    case "BH":
                    case "BT":
                    case "DO":
                    case "OD":
                    case "OP":
                    case "OT":
                    case "PB":
                    case "RB":
						return true;
                }
            }
			catch (System.Exception ex)
			{
                Logger.LogDebug(@"Error parsing OTC symbol", ex);
			}
			return false;
        }

        protected InstrumentDefinitionOTCBinary(string strSymbol)
            : base(strSymbol)
        {
        }
    }
}
