using System;
using System.Collections;
using System.Collections.Generic;
using CALRIRIX.Business.TickMatricies.Core;

namespace CALRIRIX.Business.Instruments
{
    /// <summary>
    /// A search row as the screens and the format-string helpers use it: the stored fields plus
    /// the tick matrix and display scaling worked out from them.
    /// </summary>
    public class SymbolSearchResultElement : SymbolSearchResultElementBase
    {
        /// <summary>
        /// The dictionary entry the row was found for, when it was found through one.
        /// </summary>
        public SymbolEntryDescriptor SymbolEntryDescriptor { get; set; }

        /// <summary>
        /// The tick matrix of the symbol's segment for the instrument's currency; null while the
        /// segment is unknown.
        /// </summary>
        public ITickMatrix TickMatrix
        {
            get
            {
                return TickMatrixFactory.GetGeneralMatrix(SymSfx, null, CurrencyMappingFactory.Instance.GetCurrency(Currency));
            }
        }

        /// <summary>
        /// The multiplier from the quoted price to the displayed price: 1 / scaling factor for
        /// OTC instruments that are not betting and are shares or currency CFDs, otherwise 1. A
        /// factor that is missing, 0 or not a number counts as 1.
        /// </summary>
        public double AdjustedScalingFactor
        {
            get
            {
                double scalingFactor;
                if (!double.TryParse(ScalingFactor, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out scalingFactor) || scalingFactor == 0d)
                    return 1d;

                if (IsOTC && !IsBetting && (IsShare || IsCurrency && IsCFD))
                    return 1d / scalingFactor;

                return 1d;
            }
        }

        /// <summary>
        /// Orders rows by symbol, then by exchange suffix (ordinal, ignoring case); nulls first.
        /// </summary>
        public class SymbolSearchResultElementComparer : IComparer<SymbolSearchResultElement>, IComparer
        {
            public int Compare(SymbolSearchResultElement x, SymbolSearchResultElement y)
            {
                if (ReferenceEquals(x, y)) return 0;
                if (x == null) return -1;
                if (y == null) return 1;

                int result = StringComparer.OrdinalIgnoreCase.Compare(x.Symbol, y.Symbol);
                if (result == 0)
                    result = StringComparer.OrdinalIgnoreCase.Compare(x.SymSfx, y.SymSfx);
                return result;
            }

            public int Compare(object x, object y)
            {
                return Compare(x as SymbolSearchResultElement, y as SymbolSearchResultElement);
            }
        }
    }
}
