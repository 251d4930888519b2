namespace CALRIRIX.Business
{
    using CALRIRIX.Business.Instruments;

    /// <summary>
    /// Category:CALRIRIX Helper Classes
    /// A Factory to create an instance of an IFormatString based on the 
    /// relevant properties of an instrument.
    /// </summary>
    public class FormatStringFactory
    {
        /// <summary>
        /// Gets an IFormatString.
        /// </summary>
        public static IFormatString GetFormatString( SymbolSearchResultElement instrument, SymbolSearchResultElement altInstrument)
        {
            // An over-the-counter share is formatted as its alternative instrument when one is
            // given; instrument must not be null.
            var inst = (altInstrument != null && instrument.IsOTC && instrument.IsShare) ? altInstrument : instrument;
            // The order of checks decides the winner when several kind flags are set: OTC, then
            // forex, future, equity, else general.
            if (inst.IsOTC)
            {
                return new FormatStringOTC(inst.TickMatrix, inst.AdjustedScalingFactor);
            }
            if (inst.IsForex)
            {
                return new FormatStringFX(inst.TickMatrix);
            }
            if (inst.IsFuture)
            {
                return new FormatStringFuture(inst.TickMatrix, inst.DenominatorAsString);
            }
            if (inst.IsEquity)
            {
                return new FormatStringEquity();
            }
            return new FormatStringGeneral(inst.TickMatrix);
        }
    }
}
