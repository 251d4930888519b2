using System;

namespace CALRIRIX.Business.Instruments
{
    /// <summary>
    /// One row of an instrument search: the symbol, its exchange suffix, names, kind flags and
    /// the raw display fields taken from the stored instrument record.
    /// </summary>
    public class SymbolSearchResultElementBase
    {
        public string Symbol { get; set; }

        /// <summary>
        /// The exchange suffix (segment) of the symbol.
        /// </summary>
        public string SymSfx { get; set; }

        public string Name { get; set; }

        public string ShortName { get; set; }

        /// <summary>
        /// The symbol shown to the user: the name for OTC instruments, otherwise the symbol.
        /// </summary>
        public string DisplaySymbol { get; set; }

        public string InstrumentType { get; set; }

        public string StrategyDescription { get; set; }

        public string SiteType { get; set; }

        /// <summary>
        /// The scaling factor as the record holds it (text; empty when the record has none).
        /// </summary>
        public string ScalingFactor { get; set; }

        public decimal Denominator { get; set; }

        public string DenominatorAsString { get; set; }

        /// <summary>
        /// The smart-order-routing value: the symbol of the parent (primary) instrument.
        /// </summary>
        public string SOR { get; set; }

        /// <summary>
        /// The alternate code (SecurityID) of the instrument.
        /// </summary>
        public string AltInstrument { get; set; }

        /// <summary>
        /// The ISIN to display; null for OTC, futures and forex.
        /// </summary>
        public string DisplayIsin { get; set; }

        /// <summary>
        /// The instrument's currency code as the record holds it.
        /// </summary>
        public string Currency { get; set; }

        public string CurrencyISOCode { get; set; }

        public DateTime? ExpiryDate { get; set; }

        /// <summary>
        /// Whether the user may view instruments of the symbol's exchange.
        /// </summary>
        public bool CanView { get; set; }

        public bool IsCurrency { get; set; }
        public bool IsForex { get; set; }
        public bool IsFuture { get; set; }
        public bool IsHS { get; set; }
        public bool IsEquity { get; set; }
        public bool IsRSP { get; set; }
        public bool IsRENVOLIO { get; set; }
        public bool IsOTC { get; set; }
        public bool IsCFD { get; set; }
        public bool IsBetting { get; set; }
        public bool IsPhysical { get; set; }
        public bool IsShare { get; set; }

        public override string ToString()
        {
            return Symbol;
        }
    }
}
