using System;
using CALRIRIX.Business.Instruments;

namespace CALRIRIX.Business.InstrumentDefinition.Utilities
{
    /// <summary>
    /// Class with static methods.
    /// </summary>
    public static class InstrumentStaticFunc
    {
        /// <summary>
        /// Static method which reeturn name of an instrument based on an object passed.
        /// </summary>
        /// <param name="searchtElement">Variable <see cref="SymbolSearchResultElementBase"/>.</param>
        /// <returns>String representing the name of an instrument.</returns>
        public static string GetShortName(SymbolSearchResultElementBase searchtElement)
        {
            // Default label "Name (Symbol)"; Forex gives "Symbol (SymSfx)".
            string strName = searchtElement.Name + " (" + searchtElement.Symbol + ")";

            if (searchtElement.IsEquity)
            {
                strName = searchtElement.Name + " (" + searchtElement.DisplaySymbol + ")";
            }
            else
            {
                if (searchtElement.IsOTC)
                {
                    //If a delivery month is any of the following do not display:
                    //Undated - OMX
                    //Dec29 - OSE
                    string strStrategyDescription = string.Empty;

                    if (!string.IsNullOrEmpty(searchtElement.StrategyDescription))
                    {
                        // StrategyDescription is split on '#' and needs at least six fields, with
                        // the maturity in the fourth. For example, "a#b#c#Jun#e#f" gives "[JUN]".
                        string[] strArrayStrategyDescription = searchtElement.StrategyDescription.Split('#');
                        if (strArrayStrategyDescription.Length > 5)
                        {
                            string strMaturityDate = strArrayStrategyDescription[3].ToUpper();

                            // The comparison covers any casing because of ToUpper.
                            if (strMaturityDate != "UNDATED" && strMaturityDate != "DEC29")
                            {
                                strStrategyDescription = "[" + strMaturityDate + "]";
                            }
                        }
                    }

                    // With a maturity the result is "Name[JUN](SymSfx)"; without one it is "Name
                    // (SymSfx)", with a space before the bracket.
                    strName = searchtElement.Name + strStrategyDescription + (string.IsNullOrEmpty(strStrategyDescription) ? " (" : "(") + searchtElement.SymSfx + ")";
                }
                else
                {
                    if (searchtElement.IsFuture)
                    {
                        // Futures show only the symbol, with no name.
                        strName = searchtElement.Symbol;
                    }
                    else
                    {
                        if (searchtElement.IsForex)
                        {
                            strName = searchtElement.Symbol + " (" + searchtElement.SymSfx + ")";
                        }
                        else
                        {
                            strName = searchtElement.Name;
                        }
                    }
                }
            }
            return strName;
        }
    }
}
